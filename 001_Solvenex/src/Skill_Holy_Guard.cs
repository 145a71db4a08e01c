/*
 * A companion guard that follows the owner hero, matches its facing, and replays the hero's attack
 * states on its own Animator. Each new swing gets a damage profile derived from the hero's damage
 * object. Its "noumenon" child is hidden in Awake and shown again at the end of the frame in which
 * InitExtraObj starts the "skill" clip. Once duration has passed, the guard cross-fades to "die"
 * when it is idle or near the end of its current state. Timer, flag and tuning values are saved
 * and restored, but the cached component references are not.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Actors.AnimationControllers;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_Holy_Guard : ExtraObjInNet
    {
        public float duration;

        public float damage_factor;

        HeroBase hero;

        Animator hero_animator;

        Animator m_animator;

        bool isOver;

        float duration_timer;

        protected override void Awake()
        {
            base.Awake();
            // Hidden until showDelay turns it back on, after Play("skill") has been issued.
            transform.Find("noumenon").gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            m_animator = GetComponent<Animator>();

            hero = owner_net.GetComponent<HeroBase>();
            // Only owners that are FallenHunter get this tag on the guard's damage object.
            if (hero is FallenHunter)
            {
                transform.Find("noumenon/damageObject").tag = "eDamage_collider";
            }

            hero_animator = owner_net.GetComponent<Animator>();

            // Starts the skill state at 1% of its normalized time.
            m_animator.Play("skill", 0, 0.01f);
            StartCoroutine(showDelay());

        }

        IEnumerator showDelay()
        {
            yield return new WaitForEndOfFrame();
            transform.Find("noumenon").gameObject.SetActive(true);
        }

        protected override void Update()
        {
            base.Update();

            if (!IsInitOver) { return; }

            // Following and facing run before the isOver check, so the guard keeps tracking the
            // hero while it plays "die".
            changeDir(hero.getDir());

            Vector3 temp_pos = hero.transform.position;
            // Offsets against the facing; for example, if getDir() returns 1, x ends up 0.1 less
            // than the hero's.
            temp_pos.x -= (0.1f * getDir());
            temp_pos.y += 0.02f;
            transform.position = temp_pos;

            if (isOver)
            {
                return;
            }

            AnimatorStateInfo hero_ani_info = hero_animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo m_ani_info = m_animator.GetCurrentAnimatorStateInfo(0);
            // No mirroring happens while the guard's own skill intro is playing.
            if (m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.skill.skill"))
            {
                // The empty branch leaves a guard swing in attackA, attackAA, attackAAA or
                // dashAttack alone until it is 90% done. jump_attack is not in this list, so it
                // can be replaced at any point.
                if (m_ani_info.normalizedTime < 0.9f &&
                    (m_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA") ||
                    m_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA") ||
                    m_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA") ||
                    m_ani_info.fullPathHash == Animator.StringToHash("Base Layer.dashAttack")))
                {
                }
                else
                {
                    // A state is played only when the guard is not already in it, so a hero state
                    // held across frames does not restart the guard's clip every frame.
                    if (hero_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA")
                    && m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.attack.attackA"))
                    {
                        m_animator.Play("attackA");
                        setupDamageInfo();
                    }
                    else if (hero_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA")
                        && m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAA"))
                    {
                        m_animator.Play("attackAA");
                        setupDamageInfo();
                    }
                    else if (hero_ani_info.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA")
                        && m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAAA"))
                    {
                        m_animator.Play("attackAAA");
                        setupDamageInfo();
                    }
                    else if (hero_ani_info.fullPathHash == Animator.StringToHash("Base Layer.dashAttack")
                        && m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.dashAttack"))
                    {
                        m_animator.Play("dashAttack");
                           setupDamageInfo();
                    }
                    else if (hero_ani_info.fullPathHash == Animator.StringToHash("Base Layer.jump_attack")
                        && m_ani_info.fullPathHash != Animator.StringToHash("Base Layer.jump_attack"))
                    {
                        m_animator.Play("jump_attack");
                           setupDamageInfo();
                    }

                }
            }

            // Duration also counts time spent in the skill intro.
            duration_timer += Time.deltaTime;
            if (duration_timer > duration)
            {
                if (m_ani_info.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                {
                    isOver = true;
                    m_animator.CrossFade("die", 0.1f);
                    destroy_timer = 2f;
                    return;
                }
                else
                {
                    // normalizedTime goes past 1 in a looping state, so a looping clip also
                    // satisfies this check once it is near or beyond its end.
                    if (m_ani_info.normalizedTime > 0.9f)
                    {
                        isOver = true;
                        m_animator.CrossFade("die", 0.1f);
                        destroy_timer = 2f;
                    }
                }
            }
        }

        /// <summary>
        /// Called once per new mirrored swing, so the hero's current damage values are copied for
        /// that swing.
        /// </summary>
        void setupDamageInfo()
        {
            DamageInfo hero_damage_info = hero.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            DamageInfo my_damage_info = this.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // For example, a hero damage of 50 with a factor of 1.5 gives (int)(50 × 1.5 × 0.8) =
            // 60.
            my_damage_info.damage = (int) (hero_damage_info.damage * damage_factor * 0.8f);
            // The hard value is fixed at 8 no matter what the hero's value is. The damage width is
            // 1.5 times the hero's.
            my_damage_info.hard_value = 8;
            my_damage_info.attack_effect = hero_damage_info.attack_effect;
            my_damage_info.damage_width = hero_damage_info.damage_width*1.5f;
            my_damage_info.back_dis = hero_damage_info.back_dis;
            my_damage_info.fell_dowm_dis = hero_damage_info.fell_dowm_dis;
            my_damage_info.attacker_team_type = team_type;
        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute ("duration", duration);
            saveDict.SetAttribute ("damage_factor", damage_factor);
            saveDict.SetAttribute ("isOver", isOver);
            saveDict.SetAttribute ("duration_timer", duration_timer);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
        }



    }
}
