/*
 * Runs a demon mage that fights at range with a bullet, switches to a close strike and a
 * short-range skill, and gains extra effects while soul erosion is active. Movement presses in on
 * a weakened or unseen target and otherwise keeps away. Under soul erosion,
 * SoulErosionAtkBronEvilExplosion on the master picks a seed, and an all-client RPC runs
 * CastExplosionProcess. That coroutine places three flattened rings of demon explosions around the
 * mage, each copying the mage's own damage value. SoulErosionAtkBronMagicBullet adds an extra
 * damage object through Extra_DamageObject.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AI_Demon_Mage : MonsterAI
    {
        /// <summary>
        /// Taken from the same GameObject in Start and used for the extra bullet.
        /// </summary>
        Extra_DamageObject extra_damageObject;

        protected override void Start()
        {
            base.Start();
            skill_rate = 6;         // 공격확률
            skill_timer = 4;          // 스킬을 이 시점에서 사용 

            extra_damageObject = this.GetComponent<Extra_DamageObject>();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8.5f);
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
                // The target's Creature, if any, lets the movement code read its HP.
                Creature target_creature = attack_target.GetComponent<Creature>();
                int ran = UnityEngine.Random.Range(0, 10);

                // When level within 0.3, even rolls also rest, which gives resting 60% of the
                // time.
                if (ran < 2 || (diff_y_abs < 0.3f && ran % 2 == 0))
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 2f));
                }
                else if (isTargetMuzzy)
                {
                    // 타겟이 위치를 알 수 없을 때는 움직여서 위치를 찾자..
                    beginMoveToTargetYPrefered(2, 10, 1.5f);
                }
                else if (null != target_creature && target_creature.propertiesInspector.CurrentHp < target_creature.propertiesInspector.maxHp / 4)
                {
                    if (ran < 6)
                    {
                        beginMoveToTargetYPrefered(2, 10, 1.5f);
                    }
                    else
                    {
                        beginMoveToTargetThreeWay(3, 4f);
                    }
                }
                else if (dist_2_target < 3)
                {
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayTargetXAwayYNear(2);
                }
                else if (ran < 5)
                {
                    beginMoveAroundTargetThreeWay(5, 6, 9);
                }
                else if (ran < 8)
                {
                    beginMoveAroundForTargetOneSideAnotherWay(3, 5.5f, 0.12f);
                }
                else
                {
                    // 타겟을 쫒아서 이동.
                    beginMoveToTargetYPrefered(UnityEngine.Random.Range(1f,3f), 10, 1.5f);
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

            // When near and level (within 1.8, under 0.2 vertically), an extra half of the frame
            // time is taken off attack_timer on each call. At 60 fps that is about 0.008 more per
            // frame.
            if(diff_y_abs < 0.2f && dist_2_target < 1.8f)
            {
                attack_timer -= Time.deltaTime / 2;
            }

            if (doAttack 
                && diff_y_abs < 0.2f
                && monsterAnim.isCanAtk())
            {
                // Inside 1.8 the close strike attack1 plays, otherwise attack0 plays up to
                // AttackDis. Outside both ranges, doAttack stays set.
                if (dist_2_target < 1.8f)
                {
                    doAttack = false;
                    monsterAnim.attack1();
                    turnToTarget();
                }
                else if (dist_2_target < monster.AttackDis)
                {
                    doAttack = false;
                    monsterAnim.attack0();
                    turnToTarget();
                }
            }

            if (doSkill
                && dist_2_target < 3.5f
                && diff_y_abs < 0.6f
                && monsterAnim.isCanSkill())
            {
                doSkill = false;
                turnToTarget();
                monsterAnim.skill();
            }
        }

        [DoNotRenameAttribute]
        void SoulErosionAtkBronEvilExplosion()
        {
            if (false == PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (m_isSoulErosion)
            {
                // The master draws one number and sends it to all clients, itself included. C# %
                // keeps the sign of the dividend, so the seed lies in -99..99.
                photonView.RPC("OnEventCastExplosion", RpcTarget.All, Random.Range(-2147483647, 2147483646) % 100);
            }
        }

        [DoNotRenameAttribute]
        void SoulErosionAtkBronMagicBullet()
        {
            if (m_isSoulErosion)
            {
                this.extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
            }
        }

        #region RPC
        [PunRPC]
        protected void OnEventCastExplosion(int seed)
        {
            this.StartCoroutine(CastExplosionProcess(seed));
        }

        private IEnumerator CastExplosionProcess(int seed)
        {
            // Reseeds Unity's shared random generator with the same value on every client, so the
            // later random draws line up across clients.
            Random.InitState(seed);

            // Three rings 0.15 apart: 4 blasts at radius 1.8 every 90°, 7 at 2.6 from 45° to 315°,
            // and 12 at 3.6 every 30°, 23 in total.
            for (int i = 0; i < 360; i += 90)
            {
                Vector2 bron_pos = this.GetPosForEllipseLike(1.8f, i); // 작은 원
                BornDemonExplosion(bron_pos);
            }

            yield return new WaitForSeconds(0.15f);

            for (int i = 45; i < 360; i += 45)
            {
                Vector2 bron_pos = this.GetPosForEllipseLike(2.6f, i); // 큰 원
                BornDemonExplosion(bron_pos);
            }

            yield return new WaitForSeconds(0.15f);

            for (int i = 0; i < 360; i += 30)
            {
                Vector2 bron_pos = this.GetPosForEllipseLike(3.6f, i); // 더 큰 원
                BornDemonExplosion(bron_pos);
            }
        }

        /// <summary>
        /// Returns a point on an ellipse around the mage, with the full radius in x and half of it
        /// in y. For example, dist 2.6 at 90° gives an offset of (0, 1.3).
        /// </summary>
        private Vector2 GetPosForEllipseLike(float dist, float degree)
        {
            Vector2 ret_pos = this.transform.position;
            ret_pos.x += dist * Mathf.Cos(degree * Mathf.Deg2Rad);
            ret_pos.y += dist * Mathf.Sin(degree * Mathf.Deg2Rad) * 0.5f; // 납작하다.. 타원

            return ret_pos;
        }

        private void BornDemonExplosion(Vector2 born_pos)
        {
            // Each explosion takes its damage from the mage's own noumenon/damageObject and is
            // tagged eDamage_collider.
            DamageInfo moster_damage = this.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // Explosions are fetched from the effects manager by name.
            var explosion = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            explosion.transform.position = born_pos;
            DamageInfo explosion_damage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            explosion_damage.damage = moster_damage.damage;
            explosion_damage.tag = "eDamage_collider";
        }
        #endregion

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
