/*
 * A timed buff on the owner hero. InitExtraObj halves its damage_factor, multiplies
 * beAttacked_hardValue_factor by 20, recomputes hard value from armor and parents an effect under
 * the hero's noumenon. DestroyObj reverses the factors by dividing by the same constants and
 * removes the effect. Both sides must use matching constants, or the hero keeps a changed factor
 * after the buff ends.
 */
using JoyBravers.Connect;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
    public class Skill_PigKing_Shield : ExtraObjInNet
    {
        /// <summary>
        /// Length of the buff in seconds; destroy_timer is set to this plus 0.1, for 5.9 s.
        /// </summary>
        private float duration = 5.8f;

        public GameObject pigking_effect_prefab;

        private GameObject effect_obj;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            HeroBase component = owner_net.GetComponent<HeroBase>();
            // The change is multiplicative, so overlapping shields compose. For example, 1.0
            // becomes 0.5, then 0.25, and each DestroyObj divides one step back out.
            component.damage_factor *= 0.5f;
            component.beAttacked_hardValue_factor *= 20f;
            // The factor change has no effect on hard value until it is recomputed here.
            component.ResetHardValueByArmor();
            effect_obj = Instantiate(pigking_effect_prefab);
            effect_obj.transform.parent = component.transform.Find("noumenon");
            effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
            destroy_timer = duration + 0.1f;
        }

        protected override void DestroyObj()
        {
            base.DestroyObj();
            // If the owner is already gone, there is nothing to undo and only the effect is
            // removed.
            if (owner_net != null)
            {
                HeroBase component = owner_net.GetComponent<HeroBase>();
                component.damage_factor /= 0.5f;
                component.beAttacked_hardValue_factor /= 20f;
                component.ResetHardValueByArmor();
            }

            if (effect_obj != null)
            {
                Destroy(effect_obj);
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("duration", duration);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
        }
    }
}
