/*
 * Drives a ground monster that shoots a line of bramble stings toward a hero, synchronised over
 * Photon. Start sets a fixed attack rate, and then either boosts HP in normal scenes or plays the
 * "born" clip in scenes whose name contains "boss". attack() records the aim direction in atk_dir
 * when it triggers the animation. The animation-driven EvtAttackSting then reads that stored
 * direction on the master client and broadcasts one spawn RPC per sting, so every client places
 * the same effects. atk_dir is saved and restored so an attack started before a save still aims
 * correctly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using UnityEngine.SceneManagement;
using DrareRix;

namespace Solvenex
{
    public class AI_BrambleAttacker : MonsterAI
    {
        public GameObject bramble_sting_prefab;
        /// <summary>
        /// Aim direction captured when the attack starts, not when the sting event fires, so stings
        /// follow the target's earlier position.
        /// </summary>
        private Vector2 atk_dir;

        protected override void Start()
        {
            base.Start();

            attack_rate = 5;

            if (SceneManager.GetActiveScene().name.Contains("boss") == false)
            {
                // Only non-boss scenes get the HP boost; boss scenes keep base HP and play the
                // entry animation instead.
                StartCoroutine(ImproveHp());
            }
            else
            {
                monsterAnim.animator.Play("born");
            }



        }

        /// <summary>
        /// Runs 0.2 s after Start and scales whatever maxHp holds at that moment by 1.5, truncating
        /// (e.g. 101 → 151.5 → 151), then refills CurrentHp to the new maximum.
        /// </summary>
        IEnumerator ImproveHp()
        {
            yield return new WaitForSeconds(0.2f);
            monster.propertiesInspector.maxHp = (int)(monster.propertiesInspector.maxHp * 1.5f);
            monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            // With no target, it takes the nearest hero within 8. With a target, it switches only
            // when getNearesTransformLimitY (range 8, limit 1.5) returns one; otherwise the
            // current target is kept.
            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8);
            }
            else
            {
                Transform correspond_y = MyAI.getNearesTransformLimitY(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8, 1.5f);

                if (correspond_y != null)
                {
                    attack_target = correspond_y;
                }
            }
        }

        protected override void attack()
        {
            base.attack();

            // Fires only when the target is within 9 and more horizontal than vertical (diff_x_abs
            // > diff_y_abs); doAttack is cleared so it cannot retrigger until the base class
            // re-arms it.
            if (doAttack && monsterAnim.isCanAtk() &&
                dist_2_target < 9 &&
                diff_x_abs > diff_y_abs) //横向攻击
            {
                doAttack = false;

                monsterAnim.attack0();
                turnToTarget();

                atk_dir = attack_target.position - transform.position;
            }
        }
        [DoNotRename]
        void EvtAttackSting()
        {
            // Only the master client runs the spawn sequence; the RPC below is what reaches every
            // client.
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(attackStingProcess(atk_dir.normalized));
            }
        }

        IEnumerator attackStingProcess(Vector2 attack_dir)
        {
            // Spacing between stings grows with horizontal aim: straight sideways (|x| = 1) gives
            // 0.8, straight vertical gives 0.4, and a 45° aim (|x| ≈ 0.707) gives about 0.68.
            float gradient = (0.4f + 0.4f * (Mathf.Abs(attack_dir.x) / (1)));

            yield return new WaitForEndOfFrame();

            // Eight stings, the first at the monster's own position and each next one a further
            // gradient step along the aim, spawned 0.1 s apart.
            for (int i = 0; i < 8; i++)
            {
                if (this.transform != null)
                {
                    Vector3 born_pos = this.transform.position;

                    born_pos.x += (i * attack_dir.x * gradient);
                    born_pos.y += (i * attack_dir.y * gradient);

                    // Positions whose y falls outside [-6, -1] are skipped but still use up their
                    // step and delay.
                    if (born_pos.y >= -6 && born_pos.y <= -1)
                    {
                        photonView.RPC("OnEventBornBrambleString", RpcTarget.All, born_pos);
                    }
                }

                yield return new WaitForSeconds(0.1f);
            }
        }

        [PunRPC]
        protected void OnEventBornBrambleString(Vector3 born_pos)
        {
            // The effect is fetched by the prefab's name; if none is available, or the monster is
            // gone, nothing is placed.
            GameObject water_effect = ddSystem.effectsMgr.getEffectByName(bramble_sting_prefab.name);

            if (water_effect == null)
            {
                return;
            }

            if (monster == null)
            {
                return;
            }

            water_effect.transform.position = born_pos;
            // Expects the effect to have a child at "noumenon/damageObject" with a DamageInfo,
            // which gets the enemy damage tag and the monster's current attack value.
            DamageInfo damageInfo = water_effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            damageInfo.tag = "eDamage_collider";
            damageInfo.damage = monster.propertiesInspector.attack;
        }


        //==================Save && Restore================================
        public override void SetSaveState(TorritroStateObject saveDict)
        {     
            base.SetSaveState(saveDict);
            // Stored as Vector3 (z = 0); RestoreState reads it back and the assignment drops z
            // again.
            saveDict.SetAttribute("atk_dir", (Vector3)atk_dir);
           
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {          
            base.RestoreState(saveDict);         
            Vector3 vec; saveDict.TryGetAttribute("atk_dir", out vec);
            this.atk_dir = vec;
        }


    }
}
