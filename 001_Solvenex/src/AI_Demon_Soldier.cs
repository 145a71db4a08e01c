/*
 * Drives a demon soldier that sprints toward distant heroes, ends a sprint with a dash attack, and
 * otherwise trades melee blows and a mid-range skill. In the run animation only the dash attack is
 * considered. Out of it, attack0 and the skill use doAttack and doSkill. Forward dashes take their
 * vertical direction from the target on every call and send it to the other clients. Under soul
 * erosion, SoulErosionAtkBronExtraObject spawns an extra damage object.
 */
using Photon.Pun;
using UnityEngine;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
    public class AI_Demon_Soldier : MonsterAI
    {
        Extra_DamageObject extra_damageObject;

        protected override void Start()
        {
            base.Start();
            this.isNeedAtkAfterHardValue = true;
            extra_damageObject = this.GetComponent<Extra_DamageObject>();
            monster.MaxEstimatespeed = 10;
            skill_rate = 5;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 9);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform);
            }
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                // Roll 0..9: 0–1 rest, and 2–7 run when more than 5.5 away. An unseen target
                // (isTargetMuzzy) is chased, and otherwise the soldier approaches three ways. For
                // example, a roll of 8 at 7 with a visible target gives the three-way approach.
                int ran = Random.Range(0, 10);

                if (ran < 2)
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 1f));
                }
                else if(ran < 8 && dist_2_target > 5.5f)
                {
                    beginRunToTargetYPrefered(3.5f, 2.5f, 4);
                }
                else if (isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2, 5, 1.8f);
                }
                else
                {
                    beginMoveToTargetThreeWay(3, 2.5f);
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // While running, within 3 and when isCanAtk allows, the dash attack plays without
            // checking doAttack, followed by a 0.2–1.5 rest.
            if(!monsterAnim.isNotInState("run"))
            {
                if(dist_2_target < 3 && monsterAnim.isCanAtk())
                {
                    monsterAnim.dashAttack();
                    beginRest(Random.Range(0.2f, 1.5f));
                }
            }
            else
            {
                if (doAttack
                && diff_y_abs < 0.2f
                && dist_2_target < monster.AttackDis
                && monsterAnim.isCanAtk())
                {
                    doAttack = false;

                    turnToTarget();
                    monsterAnim.attack0();
                }

                // The skill needs a gap between 2 and 3.5, so it does not fire point-blank.
                if (doSkill
                    && diff_y_abs < 0.2f
                    && dist_2_target > 2 && dist_2_target < 3.5f
                    && monsterAnim.isCanSkill())
                {
                    doSkill = false;
                    turnToTarget();
                    monsterAnim.skill();
                }
            }

            // Only the dash direction is updated here; the dash speed is left as it is.
            if(monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });
            }
        }

        //--------------
        // 영혼침식 틱뎀주기.
        [DoNotRenameAttribute]
        public void SoulErosionAtkBronExtraObject()
        {
            // The extra damage object is spawned only while m_isSoulErosion is set, on whichever
            // client calls this.
            if (m_isSoulErosion)
            {
                this.extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
            }
        }

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}
