/*
 * Fires bullet_count ice bullets through the hero's Extra_DamageObject, one every bullet_interval.
 * It does this by setting that component's extra_damageObject to ice_bullet and spawning as a
 * Player creature. The running coroutine is kept so save state can record whether the volley is
 * still in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_IceRain : Solvenex.ExtraObjInNet
    {
        public GameObject ice_bullet;
        public int bullet_count;
        public float bullet_interval;

        Extra_DamageObject extra_damage_obj;
        Coroutine castIceRainCoroutine;
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            extra_damage_obj = OwnerHero.GetComponent<Extra_DamageObject>();
            castIceRainCoroutine = StartCoroutine(CastIceRain_Process());
        }

        IEnumerator CastIceRain_Process()
        {
            // A single wait object is reused for every bullet, and the first bullet spawns
            // immediately.
            var temp_wait = new WaitForSeconds(bullet_interval);
            extra_damage_obj.extra_damageObject = ice_bullet;
            for (int i = 0; i < bullet_count; i++)
            {
                extra_damage_obj.bornExtraDamageObj(Creature.CreatureType.Player);
                yield return temp_wait;
            }
            castIceRainCoroutine = null;
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("castIceRainCoroutine", castIceRainCoroutine!=null);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            bool castValue;
            saveDict.TryGetAttribute("castIceRainCoroutine", out castValue);
            // Restoring a state saved after the volley had ended stops any volley running now.
            if (!castValue && castIceRainCoroutine != null)
                StopCoroutine(castIceRainCoroutine);
        }
    }
}
