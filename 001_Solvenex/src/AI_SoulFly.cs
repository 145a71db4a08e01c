/*
 * Drives a flying monster that picks a hero target, roams using a weighted random choice of
 * movement patterns, and fires when it is lined up vertically with the target. resetTarget first
 * takes the nearest hero, and once it has one it may switch to a random discovered hero nearby.
 * move picks a new pattern only when none is running and the monster is not knocked down. attack
 * flips isScreenBullet after every shot, so the vertical tolerance alternates between shots. The
 * two Evt methods change child objects and components by name, and isScreenBullet is carried
 * through save and restore.
 */
using UnityEngine;
using Spine;
using DrareRix;
using Event = Spine.Event;
using OPS.Obfuscator.Attribute;
using static Solvenex.Monster;

namespace Solvenex
{
    public class AI_SoulFly : MonsterAI
    {
        /// <summary>
        /// While true, the vertical tolerance for attacking is 1 unit; while false, it is 0.2. The
        /// value flips after each shot. For example, with diff_y_abs at 0.5 the first shot is
        /// allowed, but the next one waits until the monster is within 0.2.
        /// </summary>
        private bool isScreenBullet = true;

        public GameObject die_ball_prefab;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// With no target it takes the nearest hero (limit 10). Once it has a target it asks for a
        /// random discovered hero (limit 5) and keeps the current target when that returns null.
        /// </summary>
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 10);
                return;
            }

            Transform tf = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 5);

            if (tf != null)
            {
                attack_target = tf;
            }
        }

        protected override void move()
        {
            base.move();

            // While the knocked-down state plays, the move type is forced to None and no pattern
            // starts, so a fresh pattern is chosen only after it recovers.
            if (!monsterAnim.isNotInState("Base Layer.beKnockedDown"))
            {
                m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }

            if (m_moveType == MonsterMoveType.None)
            {
                // “障碍物阻挡移动”
                if (monster.moveHandler.isBlock())
                {
                    // When blocked and within 3 on x, it circles to the target's other side. When
                    // blocked and farther away, it uses the generic block move instead.
                    if (diff_x_abs < 3)
                    {
                        beginMoveAroundForTargetAnotherSide(Random.Range(2f, 4f), 6, Random.Range(0, 0.1f));
                    }
                    else
                    {
                        beginBlockMove(2);
                    }
                }
                else
                {
                    // roll == 0 (1 in 10) rests first; the nearness check comes before roll < 6, so
                    // within 4 on x it always backs away regardless of roll.
                    int roll = Random.Range(0, 10);
                    if (roll == 0)
                    {
                        beginRest(Random.Range(0.2f, 1.5f));
                    }
                    else if (diff_x_abs < 4)
                    {
                        beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 3f));
                    }
                    else if (roll < 6)
                    {
                        beginMoveAroundForTargetOneSideAnotherWay(Random.Range(0.5f, 2f), 6, Random.Range(0, 0.1f));
                    }
                    else
                    {
                        beginMoveToTargetThreeWay(Random.Range(1f, 3f), Random.Range(2.5f, 5f));
                    }
                }
            }
        }

        protected override void attack()
        {
            base.attack();

            var atk_area_vert = false;
            if (isScreenBullet && diff_y_abs < 1f)
            {
                atk_area_vert = true;
            }
            else if (diff_y_abs < 0.2f)
            {
                atk_area_vert = true;
            }

            // Distance must lie strictly between 1.5 and AttackDis. After firing, isScreenBullet
            // flips, so the next shot uses the other vertical tolerance.
            if (this.doAttack && this.dist_2_target > 1.5f && this.dist_2_target < monster.AttackDis && atk_area_vert && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                isScreenBullet = !isScreenBullet;
                monsterAnim.attack0();
                turnToTarget();
            }
        }

        [DoNotRename]
        void EvtChangeExtraObj()
        {
            // Swaps die_ball_prefab into the Extra_DamageObject component on this GameObject. That
            // component must exist, because GetComponent returns null otherwise.
            GetComponent<Extra_DamageObject

            >().extra_damageObject = die_ball_prefab;
        }

        [DoNotRename]
        void EvtHideBall()
        {
             // The hand and each nested ball object are set inactive individually, so each stays
             // off by its own activeSelf even if a parent is reactivated later. Each path must
             // match the hierarchy, because Find returns null for a missing child.
             this.transform.Find("noumenon/body/RArm/Rhand").gameObject.SetActive(false);
             this.transform.Find("noumenon/body/RArm/Rhand/soulBall").gameObject.SetActive(false);
             this.transform.Find("noumenon/body/RArm/Rhand/soulBall/soulBallRes").gameObject.SetActive(false);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Stored under the key "isScreenBullet". RestoreState reads the same key, so the two
            // strings must stay identical.
            saveDict.SetAttribute("isScreenBullet", isScreenBullet);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isScreenBullet", out isScreenBullet);
        }
    }
}
