/*
 * Heals heroes by a share of their maximum HP and shows heal visuals. In PvP mode only the owner
 * hero is healed; otherwise every hero in ddSystem.heros is healed. Each living hero gets a
 * temporary ground effect, a supply effect, a sound and a number popup. The skill's destroy_timer
 * is set to 5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Solvenex
{

    /// <summary>
    /// 领域类子技能
    /// </summary>
    public class Skill_Growing : ExtraObjInNet
    {
        public float recover_percent;
        public GameObject effect_prefab;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
       
            // A restored skill has already healed the heroes.
            if (owner_net != null && !isRestored)
            {
                // In PvP mode the heal is limited to the owner hero, so opponents are not healed.
                if (ddSystem.pvpMgr.getIsPVPMode)
                {
                    BuffHero(OwnerHero);
                }
                else
                {
                    foreach (Hero hero1 in ddSystem.heros)
                    {
                        BuffHero(hero1);
                    }
                }
            }
            destroy_timer = 5f;
        }
        private void BuffHero(Hero hero)
        {
            if (hero != null && hero.IsAlive)
            {
                // The ground effect is placed 0.02 above the hero's position and removed 3 seconds
                // later by DelayDestroyEffect.
                CreateEffect(hero.transform.position + new Vector3(0,0.02f,0));
                Creature creature = hero.GetComponent<Creature>();
                // Truncated to an integer: maxHp 250 with recover_percent 0.15 gives 37.5, stored
                // as 37.
                int recover_value = (int)(creature.propertiesInspector.maxHp * recover_percent);
                //buff
                GameObject supply_eff = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                supply_eff.transform.parent = creature.transform;
                supply_eff.transform.localPosition = Vector3.zero;
                ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString());
                creature.DamageValueShow(recover_value);

                // The visuals and popup appear for every healed hero, but HP changes only when
                // IsOwner is true.
                if (creature.IsOwner)
                {
                    //恢复血量
                    creature.propertiesInspector.CurrentHp += recover_value;
                }
            }
        }

        private void CreateEffect(Vector3 pos)
        {
            StartCoroutine(DelayDestroyEffect(pos));
        }

        private IEnumerator DelayDestroyEffect(Vector3 pos)
        {
            // The instance is detached from temp_objs_layer before Destroy, 3 seconds after it was
            // created.
            GameObject tmpObj = Instantiate(effect_prefab);//创建对象
            tmpObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            tmpObj.transform.position = pos;
            yield return new WaitForSeconds(3f);
            tmpObj.transform.parent = null;
            Destroy(tmpObj);
        }

        /********save**********/
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("recover_percent", recover_percent);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("recover_percent", out recover_percent);
        }
    }

}
