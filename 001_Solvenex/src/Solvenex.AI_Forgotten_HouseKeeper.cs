/*
 * Controls a caster with two spawned-effect attacks. Lightning is limited only by a cooldown and
 * the distance from the hero. The owner picks a seed and sends it to all clients, then
 * CreateLightning sends the target position, and each client builds a lightning formation chosen
 * from that seed. The fissure attack spawns one effect in front of the caster. Both attacks load
 * damage from monsterData Attack_Data entries through setDamageInfo.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{

    public class AI_Forgotten_HouseKeeper : MonsterAI
    {


        public string attack0EffectName = "ruin_skill_evilFissure";
        /// <summary>
        /// Distance along the facing at which the fissure effect spawns.
        /// </summary>
        public float attack0XShift = 1f;
        /// <summary>
        /// Seconds between lightning casts. It is copied into evilLightningTimer on each cast.
        /// </summary>
        public float evilLightningCD = 10f;
        public string attack1EffectName = "ruin_lightning_evil"; // 秘银冲击粒子特效


        private float evilLightningTimer; // 乌黑闪电的CD计时器

        /// <summary>
        /// Written only by RpcSyncRandomSeed, so clients holding the same synced seed pick the same
        /// lightning formation.
        /// </summary>
        private int randomSeed = 0; // 公用的随机数种子

        protected override void Start()
        {
            base.Start();
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            // Without a target, only a hero within 9 is taken. With one, a random discovered hero
            // within 15 may replace it, and the current target stays if none is found.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9f);
            }
            else
            {
                Transform t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 15f);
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
                // Roll 0–1 rests (20%). Next, a muzzy target farther than 2.5 is approached
                // Y-preferred. Otherwise, within 3.5 the caster moves away. Beyond that, rolls 2–5
                // approach and 6–9 circle on one side.
                int rand = Random.Range(0, 10);
                if (rand < 2)
                {
                    beginRest(Random.Range(0.5f, 1.5f));
                }
                else if (isTargetMuzzy && dist_2_target > 2.5f)
                {
                    beginMoveToTargetYPrefered(2, 10, 2.5f);
                }
                else if (dist_2_target < 3.5f)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                }
                else if (rand < 6)
                {
                    beginMoveToTargetYPrefered(3, 5, 2f);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(4f, 5, 0.12f);
                }
            }
            if (this.monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        protected override void attack()
        {
            // The cooldown ticks down only while positive, so it can stop slightly below zero, and
            // the <= 0 test still treats that as ready.
            base.attack();

            // 读cd
            evilLightningTimer -= evilLightningTimer > 0f ? Time.deltaTime : 0f;

            // 决定进入乌黑闪电
            if (evilLightningTimer <= 0f && dist_2_target < monster.AttackDis * 2f && dist_2_target > 3f)
            {
                // Lightning is tested before the doAttack and isCanAtk gate, so the cooldown and
                // distance alone allow it. With AttackDis 4, any dist between 3 and 8 qualifies.
                LightningAttack();
                return;
            }

            // 决定进入秘银巨剑
            if (!doAttack || !monsterAnim.isCanAtk())
                return;
            // The fissure needs the normal attack gate, dist under AttackDis, and a vertical gap
            // under 0.5.
            if (dist_2_target < monster.AttackDis && diff_y_abs < 0.5f)
            {
                FissureAttack();
                return;
            }
        }

        /// <summary>
        /// 释放邪化裂隙
        /// </summary>
        private void FissureAttack()
        {
            // 释放
            doAttack = false;
            turnToTarget();
            monsterAnim.attack0();
            beginRest(Random.Range(2f, 3f));
        }

        void CreateFissure()
        {
            GameObject fissure = ddSystem.effectsMgr.getEffectByName(attack0EffectName);
            if (fissure == null)
            {
                return;
            }
            // With facing -1 and a shift of 1, the fissure lands 1 unit to the left. Its x scale
            // is multiplied by the facing, which mirrors it.
            fissure.transform.position = this.transform.position + Vector3.right * monster.getDir() * this.attack0XShift;
            fissure.transform.SetLocalScaleX(fissure.transform.localScale.x * monster.getDir());
            // Defaults used when Attack_Data is empty. The -1 values make setDamageInfo keep the
            // prefab's own fall and knock-back settings.
            float damageFator = 1f;
            float hardValueDamage = 1f;
            float fellDownHeight = -1;
            float fellDownDis = -1;
            float backDis = -1;
            if (monster.monsterData.Attack_Data.Count > 0)
            {
                MonsterData.ActionData action = monster.monsterData.Attack_Data[0];
                damageFator = action.damage_factor;
                hardValueDamage = action.hardValue;
                fellDownHeight = action.fell_down_height;
                fellDownDis = action.fell_down_dis;
                backDis = action.back_dis;
            }
            this.setDamageInfo(fissure, damageFator, hardValueDamage, ActionInfo.AttackDir.Front, fellDownHeight, fellDownDis, backDis);
        }

        /// <summary>
        /// 释放乌黑闪电
        /// </summary>
        private void LightningAttack()
        {
            // 释放
            doAttack = false;
            turnToTarget();
            monsterAnim.attack1();
            // Only the owner rolls the seed (0–99). Sending it with RpcTarget.All delivers it back
            // to the owner too, so every client stores it through the same handler.
            if (monster.IsOwner)
            {
                int seed = Random.Range(0, 100);
                DDSystem.FuncRpcInt func = new DDSystem.FuncRpcInt(this.RpcSyncRandomSeed);
                ddSystem.CallRpcByViewID(RpcTarget.All, func, this.photonView.ViewID,
                    new object[] { seed });
            }

            // The cooldown restarts on whichever client runs this, owner or not.
            evilLightningTimer = evilLightningCD;
            beginRest(Random.Range(2f, 3f));
        }

        void RpcSyncRandomSeed(int seed)
        {
            randomSeed = seed;
        }

        void CreateLightning()
        {
            // 仅 master 用户执行
            if (!ddSystem || !monster.IsOwner) return;

            // Only the owning client gets here and sends the target's position. The RPC then
            // spawns the effects on all clients, this one included.
            Entity target = attack_target.GetComponent<Entity>();
            if (!target) return;

            DDSystem.FuncRpcVector3 func = new DDSystem.FuncRpcVector3(this.CreateLightning_Event);
            ddSystem.CallRpcByViewID(RpcTarget.All, func, monster.photonView.ViewID,
                new object[] { target.transform.position });
        }

        /// <summary>
        /// 创建魔法球
        /// </summary>
        void CreateLightning_Event(Vector3 pos)
        {
            if (!ddSystem) return;
            // The formation is chosen by the seed's last digit: 8–9 give E, 6–7 give D, 5 gives C,
            // 2–4 give B, and 0–1 give A. For example, seed 47 gives 7 and formation D.
            switch (randomSeed % 10)
            {
                case 8:
                case 9:
                    LightningFormationE(pos);
                    break;
                case 6:
                case 7:
                    LightningFormationD(pos);
                    break;
                case 5:
                    LightningFormationC(pos);
                    break;
                case 4:
                case 3:
                case 2:
                    LightningFormationB(pos);
                    break;
                default:
                    LightningFormationA(pos);
                    break;
            }
        }

        /// <summary>
        /// Formation offsets are world axes around the target position and are not mirrored by
        /// facing. A places five bolts: one on the target, two to the right at 2.5 and 6, and one
        /// each 1 above and 1 below.
        /// </summary>
        void LightningFormationA(Vector3 attackTarget)
        {
            CreateEffect4CreateLightning(attackTarget);
            CreateEffect4CreateLightning(attackTarget).transform.position += Vector3.right * 2.5f;
            CreateEffect4CreateLightning(attackTarget).transform.position += Vector3.right * 6f;
            CreateEffect4CreateLightning(attackTarget).transform.position += Vector3.up * 1f;
            CreateEffect4CreateLightning(attackTarget).transform.position += Vector3.up * -1f;
        }

        /// <summary>
        /// Seven bolts: the centre, four corners at ±2 in x and ±1.2 in y, and two more at ±4 on
        /// the centre row.
        /// </summary>
        void LightningFormationB(Vector3 attackTarget)
        {
            CreateEffect4CreateLightning(attackTarget);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(2f, 1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(2f, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-2f, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-2f, 1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(4f, 0, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-4f, 0, 0);
        }

        void LightningFormationC(Vector3 attackTarget)
        {
            CreateEffect4CreateLightning(attackTarget);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(0f, 1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(1.5f, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-1.5f, -1.2f, 0);
        }

        /// <summary>
        /// Four bolts: the centre plus a vertical column of three 5.5 to the right.
        /// </summary>
        void LightningFormationD(Vector3 attackTarget)
        {
            CreateEffect4CreateLightning(attackTarget);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(5.5f, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(5.5f, 0, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(5.5f, 1.2f, 0);
        }

        /// <summary>
        /// Six bolts: the centre, a pair 2.5 to the left at ±1.2, and a column of three 5 to the
        /// left.
        /// </summary>
        void LightningFormationE(Vector3 attackTarget)
        {
            CreateEffect4CreateLightning(attackTarget);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-2.5f, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-2.5f, 1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-5, -1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-5, 1.2f, 0);
            CreateEffect4CreateLightning(attackTarget).transform.position += new Vector3(-5, 0, 0);
        }

        /// <summary>
        /// Uses the second Attack_Data entry only when at least two exist, with the Explode attack
        /// direction.
        /// </summary>
        GameObject CreateEffect4CreateLightning(Vector3 attackTargetPos)
        {
            GameObject thunder = ddSystem.effectsMgr.getEffectByName(attack1EffectName);
            if (thunder == null)
            {
                return null;
            }
            thunder.transform.position = attackTargetPos;

            float damageFator = 1f;
            float hardValueDamage = 1f;
            float fellDownHeight = -1;
            float fellDownDis = -1;
            float backDis = -1;
            if (monster.monsterData.Attack_Data.Count > 1)
            {
                MonsterData.ActionData action = monster.monsterData.Attack_Data[1];
                damageFator = action.damage_factor;
                hardValueDamage = action.hardValue;
                fellDownHeight = action.fell_down_height;
                fellDownDis = action.fell_down_dis;
                backDis = action.back_dis;
            }
            this.setDamageInfo(thunder, damageFator, hardValueDamage, ActionInfo.AttackDir.Explode, fellDownHeight, fellDownDis, backDis);
            return thunder;
        }


        /// <summary>
        /// Fetches DamageInfo from the effect's noumenon/damageObject child and returns if it is
        /// absent. Damage is attack times the factor, truncated: attack 35 with factor 1.5 gives
        /// 52. Fall distance, fall height and back distance are overwritten only when positive, so
        /// 0 or -1 keep the prefab's values.
        /// </summary>
        void setDamageInfo(GameObject effect, float damageFator, float hardValueDamage, ActionInfo.AttackDir attackDir, float fellDownHeight = -1, float fellDownDis = -1, float backDis = -1)
        {
            DamageInfo di = null;
            if (effect.transform.Find("noumenon/damageObject") != null)
            {
                di = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            }

            if (!di)
            {
                return;
            }
            di.damage = (int)(monster.propertiesInspector.attack * damageFator);
            di.hard_value = (int)hardValueDamage;
            di.creature = this.transform;
            di.atk_dir = attackDir;
            di.fell_dowm_dis = fellDownDis > 0f ? fellDownDis : di.fell_dowm_dis;
            di.fell_down_height = fellDownHeight > 0f ? fellDownHeight : di.fell_down_height;
            di.back_dis = backDis > 0f ? backDis : di.back_dis;
        }
        
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Saving both the timer and the seed lets a restored caster resume its cooldown and
            // formation choice.
            saveDict.SetAttribute("evilLightningTimer", this.evilLightningTimer);
            saveDict.SetAttribute("randomSeed", this.randomSeed);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("evilLightningTimer", out this.evilLightningTimer);
            saveDict.TryGetAttribute("randomSeed", out this.randomSeed);
        }
        
    }

}
