/*
 * Runs a summoned entity that wanders at random, drops coins and vanishes after duration seconds.
 * The master client owns the behaviour: Update counts down duration, moves the entity through
 * alternating idle and move phases in Move, and drops coins in BornCoin. The wall triggers pick a
 * new heading pointing away from the wall that was hit. Disappearance is broadcast with
 * RpcDisappear; each client then plays the summon effect and destroys its copy 0.4 s later, and
 * once isOver is set Update does nothing.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PVP_GodOFWealthyCtrl : Entity
    {
        public float speed = 2;
        [System.NonSerialized]
        public float duration = 5;  //5s消失
        float timer;
        float born_coin_timer = 1f;
        bool isOver;

        // 不找目标状态达参数
        float notFound_idle_time;
        float notFound_move_time;
        float notFound_move_dir;

        //卡墙时间 当卡在墙里 朝着一个方向一直碰撞墙壁时
        float stayWallTime = 0;

        protected override void Start()
        {
            base.Start();
            transform.parent = ddSystem.stageCtrl.cur_stage.props_layer;
            var effect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            var effect_pos = transform.position;
            effect_pos.y -= 0.1f;
            effect.transform.position = effect_pos;

            // Integer Random.Range gives an idle time of 0 or 1 s and a move time of 1 to 3 s. The
            // heading is an angle in radians from 0 to 3.13, negated half the time, so it covers
            // almost the full circle.
            notFound_idle_time = Random.Range(0, 2);
            notFound_move_time = Random.Range(1, 4);
            notFound_move_dir = Random.Range(0, 314) / 100f;
            if (Random.Range(0, 2) == 0)
            {
                notFound_move_dir *= -1;
            }
            MaxEstimatespeed = 7;
        }

        protected override void Update()
        {
            if (isOver) return;
            base.Update();
            // base.Update runs on every client, but the timing, movement and coin drops below run
            // on the master client only.
            if (!PhotonNetwork.IsMasterClient) return;
            duration -= Time.deltaTime;
            if (duration <= 0)
            {
                photonView.RPC("RpcDisappear", RpcTarget.All);
            }
            Move();
            BornCoin();
        }
        void BornCoin()
        {
            born_coin_timer -= Time.deltaTime;
            if (born_coin_timer > 0) { return; }
            // Drops 1 or 2 coins (integer Random.Range excludes 3) every 1 to 2 s at the entity's
            // local position. The first drop comes 1 s after spawn.
            born_coin_timer = UnityEngine.Random.Range(1f, 2f);
            var coin_num = UnityEngine.Random.Range(1, 3);
            for (int i = 0; i < coin_num; i++)
            {
                ddSystem.itemDropSys.coin_dropSys.GetCoin(transform.localPosition);
            }
        }

        public void Disappear()
        {
            isOver = true;
            var effect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            var effect_pos = transform.position;
            effect_pos.y -= 0.1f;
            effect.transform.position = effect_pos;
            StartCoroutine(DeleteDelay());
        }
        IEnumerator DeleteDelay()
        {
            yield return new WaitForSeconds(0.4f);
            DestorySelf();
        }

        void Move()
        {
            // When both phase timers are used up, a new idle time, move time and heading are
            // rolled, and the entity does not move on that frame.
            if (notFound_idle_time > 0)
            {
                notFound_idle_time -= Time.deltaTime;
                return;
            }
            else if (notFound_move_time > 0)
            {
                notFound_move_time -= Time.deltaTime;
                var p_pos = transform.localPosition;
                p_pos.x += speed * Mathf.Cos(notFound_move_dir) * Time.deltaTime;
                p_pos.y += speed * Mathf.Sin(notFound_move_dir) * Time.deltaTime;
                transform.localPosition = p_pos;
                // A heading past ±1.57 rad (about π/2) has a leftward x part, so facing is flipped
                // to a negative getDir. Any other heading gets a positive one.
                if (notFound_move_dir > 1.57 || notFound_move_dir < -1.57)
                {
                    if (getDir() > 0)
                    {
                        changeDir(-getDir());
                    }
                }
                else
                {
                    if (getDir() < 0)
                    {
                        changeDir(-getDir());
                    }
                }
            }
            else
            {
                notFound_idle_time = Random.Range(0, 2);
                notFound_move_time = Random.Range(1, 4);
                notFound_move_dir = Random.Range(0, 314) / 100f;
                if (Random.Range(0, 2) == 0)
                {
                    notFound_move_dir *= -1;
                }
            }

        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if(!PhotonNetwork.IsMasterClient) return;

            if(other.CompareTag("wall"))
            {
                stayWallTime = 0;
                // Picks a heading from the quadrant of the wall's bounds the entity is in and from
                // which edge of that quadrant is nearer. Example: entity at (5, 2) with wall
                // centre (4, 1) and max (6, 2.5) is in the upper right. The distance to the right
                // edge (1) is more than to the top edge (0.5), so it takes an upward heading
                // between 0 and 3.13 rad.
                var wall_center = (Vector2)other.bounds.center;
                var wall_min = (Vector2)other.bounds.min;
                var wall_max = (Vector2)other.bounds.max;
                var monster_pos = (Vector2)transform.localPosition;

                //右上
                if(monster_pos.x >= wall_center.x && monster_pos.y > wall_center.y)
                {
                    if(Mathf.Abs(monster_pos.x - wall_max.x) > Mathf.Abs(monster_pos.y - wall_max.y))
                    {
                        notFound_move_dir = Random.Range(0, 314) / 100f;
                        return;
                    }
                    // Nearer the right edge, so it heads right: 0 to 1.56 rad upward or, half the
                    // time, the same angle downward.
                    notFound_move_dir = Random.Range(0, 157) / 100f;
                    if(Random.Range(0,2) == 0)
                    {
                        notFound_move_dir *= -1;
                        return;
                    }
                }
                //右下
                else if(monster_pos.x >= wall_center.x && monster_pos.y <= wall_center.y)
                {
                    if(Mathf.Abs(monster_pos.x - wall_max.x) > Mathf.Abs(monster_pos.y - wall_min.y))
                    {
                        // Nearer the bottom edge, so it takes a downward heading from 0 to -3.13
                        // rad.
                        notFound_move_dir = Random.Range(0, 314) / 100f;
                        notFound_move_dir *= -1;
                        return;
                    }
                    notFound_move_dir = Random.Range(0, 157) / 100f;
                    if(Random.Range(0,2) == 0)
                    {
                        notFound_move_dir *= -1;
                        return;
                    }
                }
                //左上
                else if(monster_pos.x < wall_center.x && monster_pos.y > wall_center.y)
                {
                    if(Mathf.Abs(monster_pos.x - wall_min.x) > Mathf.Abs(monster_pos.y - wall_max.y))
                    {
                        notFound_move_dir = Random.Range(0, 314) / 100f;
                        return;
                    }
                    // Nearer the left edge, so it takes a leftward heading between 1.57 and 3.13
                    // rad, mirrored downward half the time.
                    notFound_move_dir = Random.Range(157, 314) / 100f;
                    if(Random.Range(0,2) == 0)
                    {
                        notFound_move_dir *= -1;
                        return;
                    }
                }
                //左下
                else
                {
                    if(Mathf.Abs(monster_pos.x - wall_min.x) > Mathf.Abs(monster_pos.y - wall_min.y))
                    {
                        notFound_move_dir = Random.Range(0, 314) / 100f;
                        notFound_move_dir *= -1;
                        return;
                    }
                    notFound_move_dir = Random.Range(157, 314) / 100f;
                    if(Random.Range(0,2) == 0)
                    {
                        notFound_move_dir *= -1;
                        return;
                    }
                }
            }
        }
        private void OnTriggerStay2D(Collider2D other)
        {
            if(!PhotonNetwork.IsMasterClient) return;

            if(other.CompareTag("wall"))
            {
                stayWallTime += Time.deltaTime;
                // After 0.3 s of continuous contact the enter logic runs again, which also resets
                // stayWallTime. A stuck entity therefore re-picks its heading every 0.3 s.
                if(stayWallTime >= 0.3)
                {
                    OnTriggerEnter2D(other);
                }
            }
        }

        [PunRPC]
        void RpcDisappear()
        {
            Disappear();
        }
    }
}
