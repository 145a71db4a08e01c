/*
 * Drives a bat monster that stays dormant until a target comes within 6 units horizontally, then
 * circles it, lunges in short dashes and, once killed, flies along a knock-back arc before dying.
 * Start also launches a coroutine that, two seconds later, scales attack and maximum HP by the
 * stage level. move and attack override MonsterAI hooks, and both hold back until half a second
 * has passed since the bat woke. bat_die sets isDied, after which UpdateKnockDown moves the body
 * every frame until the death animation is nine tenths done and then calls monster.die. The wake,
 * death and timer state and the last hit direction are saved and restored with the base state.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using ExitGames.Client.Photon;
using System.Collections.Generic;

namespace Solvenex
{
    public class AI_Bat : MonsterAI 
    {
        /// <summary>
        /// Sign of the last hit, stored by CreatureBeAttacked and passed to the death arc so the
        /// corpse flies away from the blow; defaults to 1.
        /// </summary>
        int beAttacked_dir = 1;
        protected override void Start()
        {
            base.Start();
            monsterAnim.unactivated();
            monster.MaxEstimatespeed = 10;
            attack_rate = 2;

            StartCoroutine(makeBatStronger());
        }

        /// <summary>
        /// Waits two seconds, then adds 6 attack and 25 max HP per stage level and refills HP to
        /// the new maximum; at level 3 that is +18 attack and +75 HP. The level is cast to int, so
        /// a fractional level is truncated.
        /// </summary>
        IEnumerator makeBatStronger()
        {
            yield return new WaitForSeconds(2);

            Monster monster = GetComponent<Monster>();
            monster.propertiesInspector.attack += 6 * (int)ddSystem.stageCtrl.level;
            monster.propertiesInspector.maxHp += 25 * (int)ddSystem.stageCtrl.level;
            monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
        }

        bool isBorn = false;
        bool isDied = false;
        /// <summary>
        /// Seconds since waking; it stays 0 until isBorn is set, so the 0.5 s checks in move and
        /// attack keep a fresh bat from acting or dealing damage.
        /// </summary>
        float after_born_timer = 0;
        protected override void Update()
        {
            // Runs the death arc ahead of the base update on every frame once bat_die has fired.
            if (isDied)
            {
                UpdateKnockDown();
            }
            base.Update();

            if (isBorn)
            {
                after_born_timer += Time.deltaTime;
            }
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            // The nearest hero within 12 units replaces the base choice; when none is found, the
            // target chosen by the base is kept.
            Transform target = MyAI.getNearestTransform(hero_layer.transform, transform,12.0f);
            if (target != null)
            {
                attack_target = target;
            }
        }

        protected override void move()
        {
            base.move();

            // Wakes the bat the first time a target is less than 6 units away horizontally; isBorn
            // only ever changes from false to true here.
            if (!isBorn && diff_x_abs < 6)
            {
                isBorn = true;
                monsterAnim.born();
            }
            

            if (after_born_timer < 0.5f)    return;

            if (m_moveType == MonsterMoveType.None)
            {
                beginMoveAroundForTargetOneSideAnotherWay(4,2.7f,0.12f);
            }
            // A blocked path switches to circling toward the other side of the target, even in the
            // middle of a pattern.
            if (monster.moveHandler.isBlock())
            {
                beginMoveAroundForTargetAnotherSide(3, 2.7f, 0.2f);
            }

            #region 击飞后的运动
            UpdateKnockDown();

            #endregion
        }

        private void UpdateKnockDown()
        {
            if (monsterAnim.isBeKnockedDown())
            {
                if (isDied)
                {
                    float normalizedTime = monsterAnim.cur_stateInfo.normalizedTime;
                    
                    // The arc follows the knock-down clip's normalizedTime, so its shape tracks
                    // animation progress rather than elapsed seconds.
                    Vector3 offset = MyAI.dashX_cos_0_0x5pi(beAttacked_dir, 10, normalizedTime);
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;

                    // Clearing isDied first makes monster.die run a single time, as soon as the
                    // clip passes 0.9.
                    if (isDied && normalizedTime > 0.9f)
                    {
                        isDied = false;
                        monster.die();
                    }
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            if (after_born_timer < 0.5f)    return;      //刚生成时不造成伤害
            // Lunges only within 3 units, with under 0.25 vertical difference, and when the base
            // has set doAttack; clearing doAttack means one permission starts one lunge.
            if (dist_2_target < 3 && diff_y_abs < 0.25f && doAttack == true)
            {
                doAttack = false;
                monsterAnim.attack0();
                // diff_x and the facing having opposite signs means the target is behind, so the
                // bat turns first.
                if (diff_x * monster.getDir() < 0) 
                { 
                    monster.moveHandler.needTurn = true;
                }
                m_moveType = MonsterMoveType.None;
                beginMoveAroundForTargetAnotherSide(3,4,0.12f);
            }
            if (monsterAnim.isAttacking())
            {
                float normalizedTime = monsterAnim.cur_stateInfo.normalizedTime;
                if (normalizedTime > 0.35f && normalizedTime < 0.85f)
                {
                    // Maps the 0.35–0.85 window of the attack clip onto 0–1 for the dash curve: at
                    // normalizedTime 0.6 this gives (0.6 - 0.35) / 0.5 = 0.5. Only the x offset is
                    // applied.
                    float normalizedTime_sec = (normalizedTime - 0.35f) / 0.5f;
                    Vector3 offset = MyAI.dashX_sin_0_pi(monster.getDir(),15,normalizedTime_sec);
                    monster.moveHandler.offset_x = offset.x;
                }  
            }
           
        }

        private void CreatureBeAttacked(int dir)
        {
            beAttacked_dir = dir;
        }

        /// <summary>
        /// Starts the death sequence; from here, Update and move drive UpdateKnockDown until
        /// monster.die is called.
        /// </summary>
        public void bat_die()
        {
            isDied = true;
            monsterAnim.beKnockedDown();
            monsterAnim.SetIntParament("isDead", 2);
        }

        #region 存档相关

        /// <summary>
        /// Written after the base state under keys named after the fields; RestoreState reads back
        /// the same four keys.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("beAttacked_dir", beAttacked_dir);
            saveDict.SetAttribute("isBorn", isBorn);
            saveDict.SetAttribute("isDied", isDied);
            saveDict.SetAttribute("after_born_timer", after_born_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("beAttacked_dir", out beAttacked_dir);
            saveDict.TryGetAttribute("isBorn", out isBorn);
            saveDict.TryGetAttribute("isDied", out isDied);
            saveDict.TryGetAttribute("after_born_timer", out after_born_timer);
        }
        #endregion
    }
}
