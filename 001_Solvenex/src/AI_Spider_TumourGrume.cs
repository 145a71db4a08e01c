/*
 * Drives a suicide spider. It approaches along a Y-preferred path, and when within 5 and allowed
 * to attack it sends an RPC to every client to start a countdown. During the countdown,
 * UpdateToExplode tints sprites red by draining green and blue. After 2 seconds, or once the
 * target is under 0.8 away, the master starts attack0. During the first quarter of that attack the
 * sprites also fade out. When dead, UpdateDie paints the sprites red and fades them over the first
 * quarter of the die state. The sr array is filled lazily and shared by all three visual passes.
 */
using UnityEngine;
using Photon.Pun;
using static Solvenex.Monster;
using DrareRix;

namespace Solvenex
{
    public class AI_Spider_TumourGrume : AI_Spider
    {
        /// <summary>
        /// Set on every client by the RPC and cleared when the countdown ends.
        /// </summary>
        private bool isToExplode = false;
        private float toExplode_timer = 0;

        /// <summary>
        /// Stays null until the RPC or a visual pass first needs it, and is not part of saved
        /// state.
        /// </summary>
        private SpriteRenderer[] sr;
        protected override void Start()
        {
            base.Start();
            attack_rate = 1.5f;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 7);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 20);
            }
        }

        protected override void Update()
        {
            // Death and countdown visuals run before base.Update each frame, so colour changes
            // apply before the base AI logic for that frame.
            if (!monster.IsAlive)
            {
                UpdateDie();
            }
            UpdateToExplode();
            base.Update();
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
            if (this.doAttack && !isToExplode && dist_2_target < 5f)
            {
                // RpcTarget.All runs the handler on every client, including this one. The
                // !isToExplode check stops further RPCs once the flag is set.
                photonView.RPC("OnEventBeginToExplode", RpcTarget.All);
            }
        }

        [PunRPC]
        protected void OnEventBeginToExplode()
        {
            isToExplode = true;
            toExplode_timer = 0;
            // The child renderer list is refreshed at the moment the countdown starts.
            sr = GetComponentsInChildren<SpriteRenderer>();
        }

        void UpdateToExplode()
        {
            if (isToExplode)
            {
                toExplode_timer += Time.deltaTime;
                // A restored countdown arrives with isToExplode true but sr still null, so the
                // array is filled here.
                if (null == sr)
                {
                    sr = GetComponentsInChildren<SpriteRenderer>();
                }
                for (int i = 0; i < sr.Length; i++)
                {
                    SpriteRenderer sr1 = sr[i];
                    if (sr1 != null)
                    {
                        // Renderers on objects whose name is a single character are left out of
                        // both the tint and the fade.
                        if (sr1.transform.name.Length != 1)
                        {
                            var col = sr1.color;
                            // Green and blue drop 0.5 per second, so a white sprite reaches g=b=0
                            // at exactly the 2-second limit. These values are not clamped here.
                            col.g -= 0.5f * Time.deltaTime;
                            col.b -= 0.5f * Time.deltaTime;
                            sr1.color = col;
                        }
                    }
                }
                // The flag is cleared on every client, but only the master starts attack0.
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
            if (monsterAnim.isAttacking() && null != sr && monsterAnim.cur_stateInfo.normalizedTime < 0.25f)
            {
                for (int i = 0; i < sr.Length; i++)
                {
                    SpriteRenderer sr1 = sr[i];
                    if (sr1 != null)
                    {
                        if (sr1.transform.name.Length != 1)
                        {
                            var col = sr1.color;
                            col.g -= 0.5f * Time.deltaTime;
                            if (col.g < 0)
                            {
                                col.g = 0;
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
            }
        }

        void UpdateDie()
        {
            // isNotInState("die") returning false means the die state is current.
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
                        if (sr1 != null)
                        {
                            if (sr1.transform.name.Length != 1)
                            {
                                var col = Color.red;
                                // Colour is replaced with pure red and alpha is 4×(0.25−t). For
                                // example, t=0 gives 1, t=0.1 gives 0.6 and t≥0.25 clamps to 0.
                                // Past 0.3 the colours are no longer written.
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
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isToExplode", isToExplode);
            // The elapsed time is saved with the flag, so a restored countdown continues from
            // where it stopped rather than restarting at 0.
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
