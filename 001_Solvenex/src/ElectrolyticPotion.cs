/*
 * Shows its effect when drunk. Each TakeEffect tick picks a random point near the owner and, half
 * a second later, drops a thunder effect there. The thunder's damage comes from the owner's max HP
 * and defence and is tagged with the owner's team. The tick interval and both offsets come from
 * Sync_Seed, and only the owning client advances that seed.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class ElectrolyticPotion : Potion
    {//电解药水

        //落雷吐司作用半径
        public float radio = 2f;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }


        protected override void DrinkPotion(int seed)
        {
            base.DrinkPotion(seed);
            ShowEffect();
        }

        [DoNotRename]
        protected override void TakeEffect()
        {
            base.TakeEffect();
            Random.State oldState = Random.state;
            Random.InitState(Sync_Seed);
            // The next interval falls between 1.2 and 2 seconds.
            float nextInterval = Random.Range(1.2f, 2f);
            // The offsets are drawn before the owner's seed update, so every client draws them
            // alike.
            float offsetX = Random.Range(-radio, radio);
            float offsetY = Random.Range(-radio, radio);
            if (IsOwner)
            {
                // Only the owner replaces the seed, after all three values have been drawn from
                // the old one.
                Sync_Seed = Random.Range(-2147483647, 2147483646);
            }
            Random.state = oldState;
            takeEffect_interval = nextInterval;
            Vector3 pos = Owner.transform.position + new Vector3(offsetX, offsetY, 0);
            StartCoroutine(Thunder(pos));
        }

        IEnumerator Thunder(Vector3 pos)
        {
            yield return new WaitForSeconds(0.5f);
            GameObject thunder = ddSystem.effectsMgr.getEffectByName("thunder");
            Transform damageObject = thunder.transform.Find("noumenon/damageObject");
            // Without that child object, the damage and position of the spawned thunder are left
            // unchanged.
            if (damageObject != null)
            {
                DamageInfo damageInfo = damageObject.GetComponent<DamageInfo>();
                // With maxHp 500 and defence 20: 500 × 0.1 + 20 × 0.8 = 66, truncated to int.
                damageInfo.damage = (int)(Owner.propertiesInspector.maxHp * 0.1f + Owner.propertiesInspector.defence * 0.8f);
                damageInfo.hard_value = 1;//只造成0伤害硬直
                damageInfo.attacker_team_type = Owner.MyTeamType;
                thunder.transform.position = pos;
            }
        }

    }
}
