/*
 * Drives a poison suicide spider. Start gives its damageObject a Poisoned debuff and caches the
 * child renderers once. The countdown and explosion follow the same flow as AI_Spider_TumourGrume:
 * an RPC to all clients, green and blue drain for up to 2 seconds, and attack0 on the master. The
 * visuals differ: the tint skips renderers whose parent name contains "explode", the
 * post-explosion fade drains red and blue so sprites fade toward green, and the death flash is
 * green.
 */
using UnityEngine;
using Photon.Pun;
using static Solvenex.Monster;
using DrareRix;
using static Solvenex.Debuff;

namespace Solvenex
{
    public class AI_Spider_TumourVenom : AI_Spider
    {
        private bool isToExplode = false;
        private float toExplode_timer = 0;
        /// <summary>
        /// Passed as the damage argument when the Poisoned debuff is built in Start.
        /// </summary>
        private int poison_damage = 3;
        private SpriteRenderer[] sr;

        protected override void Start()
        {
            base.Start();
            attack_rate = 1.5f;

            // The "noumenon/damageObject" child must exist and carry a DamageInfo.
            DamageInfo di = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            var debuffObj = DebuffInfo.GetDebuffInfoByType(DebuffType.Poisoned, poison_damage, -1, -1);
            di.debuff_obj = debuffObj;
            // Collected once here and reused by every tint, fade and death pass. Renderers added
            // under this object later are not included.
            sr = GetComponentsInChildren<SpriteRenderer>();
        }

        protected override void Update()
        {
            if (!monster.IsAlive)
            {
                UpdateDie();
            }
            UpdateToExplode();
            base.Update();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 7.5f);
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
                beginMoveToTargetYPrefered(3f, 5, 0.8f);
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
            if (this.doAttack && !isToExplode && dist_2_target < 5)
            {
                photonView.RPC("OnEventBeginToExplode", RpcTarget.All);
            }
        }

        [PunRPC]
        protected void OnEventBeginToExplode()
        {
            isToExplode = true;
            // Unlike the other tumour spider, the renderer list is not refreshed here.
            toExplode_timer = 0;
        }

        void UpdateToExplode()
        {
            if (isToExplode)
            {
                toExplode_timer += Time.deltaTime;
                for (int i = 0; i < sr.Length; i++)
                {
                    SpriteRenderer sr1 = sr[i];
                    // Renderers under a parent named with "explode" keep their colours during the
                    // countdown.
                    if (!sr1.transform.parent.name.Contains("explode"))
                    {
                        var col = sr1.color;
                        col.g -= 0.5f * Time.deltaTime;
                        col.b -= 0.5f * Time.deltaTime;
                        sr1.color = col;
                    }
                }
                // Same end condition as the other tumour spider: the flag clears everywhere, and
                // only the master plays attack0.
                if (toExplode_timer > 2 || dist_2_target < 0.8f)
                {
                    isToExplode = false;
                    if (PhotonNetwork.IsMasterClient)
                    {
                        monsterAnim.attack0();
                    }
                }
            }
            // 爆炸后使自己变透明
            if (monsterAnim.isAttacking() && monsterAnim.cur_stateInfo.normalizedTime < 0.25f)
            {
                for (int i = 0; i < sr.Length; i++)
                {
                    SpriteRenderer sr1 = sr[i];
                    var col = sr1.color;
                    col.r -= 0.5f * Time.deltaTime;
                    if (col.r < 0)
                    {
                        col.r = 0;
                    }
                    col.b -= 0.5f * Time.deltaTime;
                    if (col.b < 0)
                    {
                        col.b = 0;
                    }
                    col.a -= 2 * Time.deltaTime;
                    sr1.color = col;
                }
            }
        }

        void UpdateDie()
        {
            if (!monsterAnim.isNotInState("die"))
            {
                float inRate = monsterAnim.cur_stateInfo.normalizedTime;
                if (null == sr)
                {
                    sr = GetComponentsInChildren<SpriteRenderer>();
                }
                if (inRate < 0.3)
                {
                    for (int i = 0; i < sr.Length; i++)
                    {
                        SpriteRenderer sr1 = sr[i];
                        var col = Color.green;
                        // Same curve as the red variant: alpha 1 at t=0, 0.5 at t=0.125 and 0 from
                        // t=0.25, with writes stopping after 0.3.
                        col.a = 4 * (0.25f - inRate);
                        if (col.a < 0)
                        {
                            col.a = 0;
                        }
                        sr1.color = col;
                    }
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isToExplode", isToExplode);
            // Saving the elapsed time lets a restored countdown resume. sr is rebuilt by Start,
            // not restored.
            saveDict.SetAttribute("toExplode_timer", toExplode_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("isToExplode", out isToExplode);
            saveDict.TryGetAttribute("toExplode_timer", out toExplode_timer);
        }
    }

}
