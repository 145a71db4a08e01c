/*
 * For duration seconds, keeps re-imbuing the owner hero's weapon whenever no element is imbued and
 * either hand has an imbue slot. It alternates between ice and fire. The starting element comes
 * from the parity of step, which is seeded from m_seed. There is no master-client check, so this
 * runs on every client. Timer, flag and step are saved and restored.
 */
using UnityEngine;
using DrareRix;
using UnityEngine.Scripting;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_FreezingBlazing : ExtraObjInNet
    {
        public float duration;

        HeroBase hero;

        bool isOver;

        float duration_timer;

        int step;
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj ()
        {
            base.InitExtraObj();
            // Takes the last decimal digit; for example, seed 47 gives step 7, which is odd, so
            // fire comes first. A negative seed gives a negative remainder, and an odd one of
            // those also fails the even test.
            step = m_seed%10;

            hero = owner_net.GetComponent<HeroBase>();
        }

        protected override void Update()
        {
            base.Update();


            if (!IsInitOver) { return; }

            if (isOver)
            {
                return;
            }

            duration_timer += Time.deltaTime;
            if (duration_timer > duration)
            {
                // The imbue check below still runs in the same frame that ends the skill.
                isOver = true;
                destroy_timer = 1f;
            }

            if (!hero.IsImbueElement)
            {
                // Either hand being set is enough.
                if (hero.weaponImbue_lHand != null || hero.weaponImbue_rHand != null)
                {
                    WeaponImbue.WeaponImbueType w_type = WeaponImbue.WeaponImbueType.fire;
                    // An even step gives ice and an odd step gives fire. The increment after each
                    // imbue flips the choice for the next one.
                    if (step%2 == 0)
                    {
                        w_type = WeaponImbue.WeaponImbueType.ice;
                    }
                    hero.imbueWeapon(w_type);
                    step++;
                }

            }

        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute ("duration", duration);
            saveDict.SetAttribute ("isOver", isOver);
            saveDict.SetAttribute ("duration_timer", duration_timer);
            saveDict.SetAttribute ("step", step);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("step", out step);
        }

    }
}
