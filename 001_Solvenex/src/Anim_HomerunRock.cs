/*
 * Holds a rock in place until its owner's skill animation reaches a release point, then rolls it
 * straight ahead until it reaches fly_Dist or a side wall, ending in hit. Start caches the owner's
 * animator and weapon category, so the owner must carry a Hero component. Update polls the owner's
 * state every frame until isRolling is set. isRolling is saved, so a restored rock does not wait
 * again.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{

    public class Anim_HomerunRock : FlyingObj
    {
        Animator owner_anim;
        Equipment.EquipCategory weapon_type;
        bool isRolling;
        protected override void Start()
        {
            base.Start();
            animator.Play("born", 0, 0);
            owner_anim = owner.GetComponent<Animator>();
            weapon_type = owner.GetComponent<Hero>().Weapon.category;
        }


        protected override void Update()
        {
            base.Update();
            if (!isRolling)
            {
                if (null != owner_anim)
                {
                    // No decision is made while either animator is blending or the owner is paused
                    // at speed 0.
                    if (animator.IsInTransition(0) || owner_anim.IsInTransition(0) || owner_anim.speed == 0)
                    {

                    }
                    else
                    {
                        AnimatorStateInfo owner_state = owner_anim.GetCurrentAnimatorStateInfo(0);
                        if (owner_state.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
                        {
                            // Elapsed clip time of the owner's skill. The release threshold
                            // shrinks as owner speed rises, so a two-handed weapon at speed 1.5
                            // releases after 0.5.
                            float pass_time = owner_state.length * owner_state.normalizedTime;

                            // Only the two melee categories have a release point; any other
                            // category leaves the rock waiting.
                            if (weapon_type == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
                            {
                                if (pass_time > 0.9f / owner_anim.speed)
                                {
                                    animator.CrossFade("flying", normaltransitfade);
                                    isRolling = true;
                                }
                            }
                            else if (weapon_type == Equipment.EquipCategory.TWO_HANDED_MELEE)
                            {
                                if (pass_time > 0.75f / owner_anim.speed)
                                {
                                    animator.CrossFade("flying", normaltransitfade);
                                    isRolling = true;
                                }
                            }
                        }
                    }
                }
            }

            AnimatorStateInfo rock_state = animator.GetCurrentAnimatorStateInfo(0);
            if (rock_state.fullPathHash == Animator.StringToHash("Base Layer.flying"))
            {
                Vector3 newpos = transform.position;
                // Moves in world x by speed along the facing direction, while the range test below
                // uses local positions.
                newpos.x += (speed * m_ent.getDir() * Time.deltaTime);
                transform.position = newpos;
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !isHit)
                {
                    animator.Play("hit", 0, 0);
                }
            }
        }
        /// <summary>
        /// Only side walls end the roll; ceiling and floor contacts get no extra handling here.
        /// </summary>
        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT)
            {
                animator.Play("hit");
            }
        }
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isRolling", isRolling);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isRolling", out isRolling);
        }
    }


}
