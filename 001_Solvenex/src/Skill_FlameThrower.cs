/*
 * On init, puts a burn or freeze debuff on the owner's damage object, scaled from that object's
 * damage, and caches the owner's Animator. After that, LateUpdate runs each frame while the
 * owner's animator is in the skill state and the owner has moved since the last sample. It samples
 * moveInSkill_clip onto the owner at a looping timer, replacing the pose the Animator produced.
 * The debuff type, last position and clip timer go through save and restore.
 */
using UnityEngine;
using com.ootii.Actors.AnimationControllers;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_FlameThrower : ExtraObjInNet
    {
        public AnimationClip moveInSkill_clip;

        /// <summary>
        /// InitExtraObj acts only on Burned and Freezing. Any other value leaves debuff_obj as it
        /// was.
        /// </summary>
        public Debuff.DebuffType debuff_type = Debuff.DebuffType.Burned;

        Vector3 lastFrame_hero_pos;

        Animator hero_animator;

        float moveInSkill_timer;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            // This requires the owner to have a "noumenon/damageObject" child that carries a
            // DamageInfo.
            DamageInfo temp = owner_net.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            if (debuff_type == Debuff.DebuffType.Burned)
            {
                // Integer division: a damage of 30 gives a burn strength of 30/6+2 = 7, and the
                // freeze branch gives 30/5+3 = 9.
                Debuff.DebuffInfo debuff_info = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Burned,
                    temp.damage / 6 + 2);

                temp.debuff_obj = debuff_info;
            }
            else if (debuff_type == Debuff.DebuffType.Freezing)
            {
                Debuff.DebuffInfo debuff_info = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Freezing,
                    temp.damage / 5 + 3);

                temp.debuff_obj = debuff_info;
            }

            hero_animator = owner_net.GetComponent<Animator>();

            // Seeded here so that the first LateUpdate compares against the real position rather
            // than Vector3.zero.
            lastFrame_hero_pos = owner_net.transform.position; // trggle Animator for update Root Motion.

            destroy_timer = 5f;
        }

        protected override void Update()
        {
            base.Update();

        }

        /// <summary>
        /// Unity runs LateUpdate after the Animator has evaluated, so SampleAnimation here
        /// overrides the pose written this frame.
        /// </summary>
        private void LateUpdate()
        {

            if (hero_animator == null) { return; }

            // Returning here also skips the update at the end of the method. On re-entering the
            // skill state, the first comparison therefore uses the position from before the state
            // was left.
            if (hero_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.skill.skill"))
            {
                return;
            }

            // Only movement advances and applies the clip. While the hero stands still the timer
            // pauses and the Animator's own pose stays.
            if (lastFrame_hero_pos != hero_animator.transform.position) // trggle Animator for update Root Motion.
            {
                moveInSkill_timer += Time.deltaTime;
                if (moveInSkill_timer > moveInSkill_clip.length)
                {
                    // Wraps the timer to loop the clip; for example, with a 0.5 s clip, 0.53
                    // becomes 0.03.
                    moveInSkill_timer -= moveInSkill_clip.length;
                }

                moveInSkill_clip.SampleAnimation(hero_animator.gameObject, moveInSkill_timer);
            }

            lastFrame_hero_pos = hero_animator.transform.position;
        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute ("debuff_type", (int)debuff_type);
            saveDict.SetAttribute ("lastFrame_hero_pos", lastFrame_hero_pos);
            saveDict.SetAttribute ("moveInSkill_timer", moveInSkill_timer);

        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int debuff_type_int = 0;

            saveDict.TryGetAttribute("debuff_type", out debuff_type_int);
            // The enum is stored as an int by SetSaveState and cast back here.
            debuff_type = (Debuff.DebuffType)debuff_type_int;

            saveDict.TryGetAttribute("lastFrame_hero_pos", ref lastFrame_hero_pos);
            saveDict.TryGetAttribute("moveInSkill_timer", out moveInSkill_timer);
        }

    }
}
