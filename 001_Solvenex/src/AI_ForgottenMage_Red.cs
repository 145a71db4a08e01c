/*
 * Controls a ranged mage with three attacks, chosen in attack() by cooldown and by distance as a
 * fraction of AttackDis: a triple shot, a fireball skill and a single shot. Both shots write the
 * target's NetId into the Extra_DamageObject before playing their animation. ShootFireBullet
 * spawns projectiles from that object, using per-shot offsets. The fireball goes through ddSystem
 * as an RPC to every client, where SkillFireBall_Event places the named effect and fills in damage
 * from the second Attack_Data entry. The two cooldown timers are the saved state.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using RuntimeBT;


namespace Solvenex {
    public class AI_ForgottenMage_Red : MonsterAI
    {
        [Tooltip("火球正式丢出时的特效名")]
        public string fireBallEffectName;
        /// <summary>
        /// Taken from the same GameObject in Start; the shots and ShootFireBullet rely on it.
        /// </summary>
        Extra_DamageObject extraDamageObj;

        public float tripleShootCD = 10;
        /// <summary>
        /// Per-shot spawn offsets, indexed by the fireballSet argument of ShootFireBullet; only x
        /// and y are used.
        /// </summary>
        public List<Vector3> tripleShootOffset = new List<Vector3>();
        /// <summary>
        /// Seconds left on each cooldown. They count down in attack() and are reset to the matching
        /// CD field when that attack fires.
        /// </summary>
        float tripleShootTimer = 0;

        public float fireballCD = 10;
        float fireballTimer = 0;

        #region 怪物AI
        protected override void Start()
        {
            base.Start();

            extraDamageObj = GetComponent<Extra_DamageObject>();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform
                );
                // A newly acquired target holds the fireball back for 3 seconds.
                fireballTimer = 3.0f;
            }
            else
            {
                Transform t = MyAI.getRandomTransformDiscovered(
                    hero_layer.transform, transform
                );
                if (null != t)
                {
                    attack_target = t;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                int rValue = UnityEngine.Random.Range(0, 10);
                if (rValue < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (isTargetMuzzy && dist_2_target > 2.5f)
                {
                    beginMoveToTargetYPrefered(2f, 10, 2.5f);
                }
                else if (dist_2_target < 3.5f)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                }
                else if (rValue < 6)
                {
                    beginMoveToTargetYPrefered(3f, 5);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(4f, 5f);
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2.0f);
            }
        }

        protected override void attack()
        {
            base.attack();

            // Each timer only decreases while positive, so it stops at or just below 0 instead of
            // running further negative.
            tripleShootTimer -= tripleShootTimer > 0 ? Time.deltaTime : 0;
            fireballTimer -= fireballTimer > 0 ? Time.deltaTime : 0;

            // This gate is shared by all three attacks. Shoot, TripleShoot and SkillFireBall clear
            // doAttack when they fire.
            if (!doAttack || !monsterAnim.isCanAtk())
            {
                return;
            }

            // The triple shot wants the middle-to-far band, for example a distance between 4 and
            // 10 with AttackDis 10, and heights within 0.25. If that fails, the fireball accepts
            // two windows: 5–12 with heights within 1.5, or 1.5–12 with a height gap of 1–4 and a
            // horizontal gap over 1.5. For example, distance 3, diff_y 2 and diff_x 2.2 match the
            // second window.
            if (tripleShootTimer <= 0 && dist_2_target < monster.AttackDis && dist_2_target > monster.AttackDis * 0.4f && diff_y_abs < 0.25f)
            {
                TripleShoot();
            }
            else if (fireballTimer <= 0
                && ((dist_2_target > monster.AttackDis * 0.5f && dist_2_target < monster.AttackDis * 1.2f && diff_y_abs < 1.5f)
                || (dist_2_target > monster.AttackDis * 0.15f && dist_2_target < monster.AttackDis * 1.2f && diff_y_abs > 1f && diff_y_abs < 4f && diff_x_abs > 1.5f)))
            {
                // special attack
                SkillFireBall();
            }
            else if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f)
            {
                Shoot();
            }
        }

        private void Shoot()
        {
            // With no target, or no Creature on it, the monster rests and doAttack stays set, so
            // it tries again later.
            if (!attack_target)
            {
                beginRest(UnityEngine.Random.Range(0.5f, 2f));
                return;
            }

            Creature tmp = attack_target.GetComponent<Creature>();
            if (!tmp)
            {
                beginRest(UnityEngine.Random.Range(0.5f, 2f));
                return;
            }

            doAttack = false;
            turnToTarget();

            // 设置子弹目标
            extraDamageObj.ExtraObj_Attack_id = tmp.NetId;
            // The id is set before attack2 plays, so it is already in place for anything the
            // Extra_DamageObject spawns afterwards.
            monsterAnim.attack2();

            beginRest(UnityEngine.Random.Range(0.5f, 2f));
        }

        private void TripleShoot()
        {
            if (!attack_target)
            {
                beginRest(UnityEngine.Random.Range(0.5f, 2f));
                return;
            }

            Creature tmp = attack_target.GetComponent<Creature>();
            if (!tmp)
            {
                beginRest(UnityEngine.Random.Range(0.5f, 2f));
                return;
            }

            doAttack = false;
            turnToTarget();

            // 设置子弹目标
            extraDamageObj.ExtraObj_Attack_id = tmp.NetId;
            // dash attack 0 
            monsterAnim.attack0();
            // The cooldown starts when the triple shot is chosen, and the following rest of 1.5–2
            // is longer than the single shot's shortest rest.
            tripleShootTimer = tripleShootCD;

            beginRest(UnityEngine.Random.Range(1.5f, 2f));
        }

        void ShootFireBullet(int fireballSet)
        {
            if (extraDamageObj == null)
            {
                return;
            }
            Vector3 offset = Vector3.zero;
            if (tripleShootOffset.Count > 0)
            {
                // The index is clamped to the last entry: with three offsets, set 5 uses index 2.
                // An empty list leaves a zero offset.
                offset = tripleShootOffset[fireballSet > tripleShootOffset.Count - 1 ? tripleShootOffset.Count - 1 : fireballSet];
            }
            // z is forced to 0, so only the planar part of the offset is applied.
            extraDamageObj.bornExtraDamageObj(Creature.CreatureType.Enemy, new Vector3(offset.x, offset.y, 0));
            return;
        }

        void SkillFireBall()
        {
            if (!attack_target)
            {
                beginRest(UnityEngine.Random.Range(0.5f, 2f));
                return;
            }

            doAttack = false;
            turnToTarget();
            monsterAnim.attack1();
            // The animation and cooldown are applied even when ddSystem is missing below; in that
            // case no fireball effect is created.
            fireballTimer = fireballCD;
            beginRest(UnityEngine.Random.Range(2f, 3f));

            // RPC 调用各端产生远程特效组件以及对应的伤害检测组件
            if (ddSystem == null)
            {
                return;
            }
            // The target position comes from the target's "shadow" child, not from its own
            // transform.
            Vector3 targetPos = attack_target.Find("shadow").position;
            // Sent to all clients, including this one, so every client runs SkillFireBall_Event
            // with the same target position.
            ddSystem.CallRpcByViewID(RpcTarget.All, new DDSystem.FuncRpcVector3(SkillFireBall_Event), monster.photonView.ViewID, targetPos);
        }

        private void SkillFireBall_Event(Vector3 targetPos)
        {
            // On each client the effect is looked up by fireBallEffectName and placed at the
            // mage's position.
            var fireballObj = ddSystem.effectsMgr.getEffectByName(fireBallEffectName);
            if (fireballObj != null)
            {
                fireballObj.transform.position = transform.position;
                var fireballComp = fireballObj.GetComponent<Effect_Fireball>();
                // 目前设置action1为远程攻击
                if (monster.monsterData.Attack_Data.Count > 1)
                {
                    var aData = monster.monsterData.Attack_Data[1];
                    if (fireballComp != null)
                    {
                        // Damage is floor(attack × damage_factor); for example, attack 30 and
                        // factor 1.5 give 45. With fewer than two Attack_Data entries, or no
                        // Effect_Fireball component, the effect gets no fireball info.
                        fireballComp.SetFireballInfo(transform, targetPos, Mathf.FloorToInt(monster.propertiesInspector.attack * aData.damage_factor), aData.hardValue);
                    }
                }
            }
        }

        #endregion

        #region LudeoObject
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            // Only the two countdowns are saved; the CD lengths and offsets are not written here.
            saveDict.SetAttribute("tripleShootTimer", tripleShootTimer);
            saveDict.SetAttribute("fireballTimer", fireballTimer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("tripleShootTimer", out tripleShootTimer);
            saveDict.TryGetAttribute("fireballTimer", out fireballTimer);
        }
        #endregion
    }
}
