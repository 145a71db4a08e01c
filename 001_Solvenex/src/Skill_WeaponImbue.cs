/*
 * Keeps the owner hero's weapon imbued with imbue_type for duration seconds. Each frame, if the
 * hero has no element imbued but holds a weapon in either hand, the imbue is applied again. Once
 * the timer passes duration, the object marks itself over and is destroyed after 1 s.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Skill_WeaponImbue : ExtraObjInNet
    {
        public WeaponImbue.WeaponImbueType imbue_type;
        public float duration;
        /// <summary>
        /// Counts up from 0 toward duration.
        /// </summary>
        float duration_timer;
        HeroBase hero;
        bool isOver = false;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            hero = owner_net.GetComponent<HeroBase>();
        }
        protected override void Update()
        {
            base.Update();
            if (!IsInitOver) return;
            if (isOver) return;

            duration_timer += Time.deltaTime;
            // The check comes before the reapply, so the imbue can still be renewed on the frame
            // the skill ends.
            if(duration_timer > duration)
            {
                isOver = true;
                destroy_timer = 1.0f;
            }
            if (!hero.IsImbueElement)
            {
                if (hero.weaponImbue_lHand != null || hero.weaponImbue_rHand != null)
                {
                    hero.imbueWeapon(imbue_type);
                }
            }
        }

        /// <summary>
        /// imbue_type is stored as an int and cast back to the enum in RestoreState.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("imbue_type", (int)imbue_type);
            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("duration_timer", duration_timer);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            int typeInt;
            saveDict.TryGetAttribute("imbue_type", out typeInt);
            imbue_type = (WeaponImbue.WeaponImbueType)typeInt;
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
        }
    }
}
