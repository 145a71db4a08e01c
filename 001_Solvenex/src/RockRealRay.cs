/*
 * On init, shifts the ray by offset mirrored to the owner hero's facing and sets up its damage
 * collider with half the hero's attack, a hard value of 10 and the hero's team. It then steps the
 * animator from its opening into a loop clip and an end clip on fixed delays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class RockRealRay : ExtraObjInNet
    {
        public Vector3 offset;
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // Scaling x by getDir() flips the horizontal offset when the hero faces the other way,
            // and z is zeroed.
            transform.position = transform.position + Vector3.Scale(offset, new Vector3(OwnerHero.getDir(), 1, 0));
            Transform damageObj = transform.Find("noumenon/damageObject");
            damageObj.tag = "mDamage_collider";
            DamageInfo damageInfo = damageObj.GetComponent<DamageInfo>();
            damageInfo.damage = (int)(OwnerHero.propertiesInspector.attack * 0.5f);
            damageInfo.hard_value = 10;
            damageInfo.attacker_team_type = OwnerHero.MyTeamType;
            damageInfo.creature = OwnerHero.transform;
            StartCoroutine(DelayEndCastRay());
        }

        IEnumerator DelayEndCastRay()
        {
            Animator anim = GetComponent<Animator>();
            // The loop clip plays 0.25 s after init and the end clip 1.25 s later, 1.5 s in total.
            yield return new WaitForSeconds(0.25f);
            anim.Play("rockReal_ImpactLightEffect_loop");
            yield return new WaitForSeconds(1.25f);
            anim.Play("rockReal_ImpactLightEffect_end");
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}
