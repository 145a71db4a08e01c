/*
 * Drives a spider with three attacks. A venom shot (attack1) runs on its own countdown, a skill is
 * used only while m_isSoulErosion holds, and a close bite is gated by doAttack. Each countdown
 * ticks down inside attack and raises its flag on reaching zero. The flag then stays set until the
 * matching attack fires, which re-arms the countdown with a random delay. Movement rests in 1 of
 * 10 rolls, otherwise approaches while HP is above a third and circles the target once HP drops to
 * a third or below.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Spider_VenomHunter : AI_Spider
    {
        /// <summary>
        /// The first venom shot becomes available after 5 seconds of attack calls.
        /// </summary>
        float venom_shoot_timer = 5;
        bool venom_shoot = false;

        /// <summary>
        /// The first skill becomes available after 2 seconds of attack calls made while
        /// m_isSoulErosion is true.
        /// </summary>
        float soulErosionAtkTimer = 2;
        bool soulErosionAtk = false;

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 9);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 20);
            }
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                int roll = Random.Range(0, 10);
                if (roll == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (monster.propertiesInspector.CurrentHp > monster.propertiesInspector.maxHp / 3)
                {
                    beginMoveToTargetYPrefered(3f, 5, 1.3f);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(3f, Random.Range(4f, 6f), 0.1f);
                }
            }
            // “障碍物阻挡移动”
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();
            // The countdown only moves while positive, so once the flag is raised nothing changes
            // until a shot resets the timer.
            if (venom_shoot_timer > 0)
            {
                venom_shoot_timer -= Time.deltaTime;
                if (venom_shoot_timer <= 0)
                {
                    venom_shoot = true;
                }
            }

            if (m_isSoulErosion)
            {
                if (soulErosionAtkTimer > 0)
                {
                    soulErosionAtkTimer -= Time.deltaTime;
                    if (soulErosionAtkTimer <= 0)
                    {
                        soulErosionAtk = true;
                    }
                }
                // The skill fires only between 1.5 and 3.5 away, level within 0.2 and when
                // isCanSkill allows it. It then re-arms after 1.5–3.5 seconds.
                if (this.soulErosionAtk && this.dist_2_target > 1.5f && this.dist_2_target < 3.5f && diff_y_abs < 0.2f && monsterAnim.isCanSkill())
                {
                    soulErosionAtk = false;
                    soulErosionAtkTimer = Random.Range(1.5f, 3.5f);
                    monsterAnim.skill();
                    if (diff_x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }


            if (venom_shoot && dist_2_target < 6 && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                venom_shoot = false;
                // Int arguments use Random.Range's integer overload, so the next delay is a whole
                // number from 3 to 7 seconds.
                venom_shoot_timer = Random.Range(3, 8);
                monsterAnim.attack1();
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
            // Bites only under 1.5 away. This is checked after the venom shot in the same call.
            if (this.doAttack && this.dist_2_target < 1.5f && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                monsterAnim.attack0();
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Values 0–4 of 0–9 give an even split between resting and backing off after a
                // bite.
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    beginRest(Random.Range(0.2f, 1.0f));
                }
                else
                {
                    beginMoveAwayForTarget(2f, Random.Range(2f, 4f), 0.1f);
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("venom_shoot_timer", venom_shoot_timer);
            saveDict.SetAttribute("venom_shoot", venom_shoot);
            saveDict.SetAttribute("soulErosionAtkTimer", soulErosionAtkTimer);
            saveDict.SetAttribute("soulErosionAtk", soulErosionAtk);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("venom_shoot_timer",out venom_shoot_timer);
            saveDict.TryGetAttribute("venom_shoot", out venom_shoot);
            saveDict.TryGetAttribute("soulErosionAtkTimer", out soulErosionAtkTimer);
            saveDict.TryGetAttribute("soulErosionAtk", out soulErosionAtk);
        }
    }
}
