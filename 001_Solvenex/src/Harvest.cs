/*
 * Drops a limited run of supply apples just below the owner, one per randomized interval, and then
 * stops. Only the master client runs the countdown, and only once the base class reports
 * initialization done. The counters, interval and finished flag are written by SetSaveState and
 * read back by RestoreState, so a restored harvest carries on from the saved count.
 */
using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Harvest : ExtraObjInNet
    {
        public int apple_num; // 收获苹果的数量

        public float drop_interval; // 产生苹果的间隔

        /// <summary>
        /// Counts elapsed drop ticks, not apples actually spawned.
        /// </summary>
        int apple_timer;

        float drop_timer;

        bool isOver;
        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            // The first drop comes about 0.05 s after init instead of a full interval later.
            drop_timer = 0.05f;
            // Random.Range with ints excludes the upper bound, so this adds -1, 0 or +1; for
            // example, 5 becomes 4, 5 or 6.
            apple_num += Random.Range(-1, 2);
        }


        protected override void Update()
        {
            base.Update();

            if (!IsInitOver) { return; }

            // Other clients skip all timers, so only the master client ever calls GetSupplyApple.
            if (!PhotonNetwork.IsMasterClient) { return; }

            if (isOver)
            {
                return;
            }

            drop_timer -= Time.deltaTime;
            if (drop_timer < 0)
            {
                // The next delay is 50% to 120% of drop_interval; for example, an interval of 2
                // gives 1 to 2.4 s.
                drop_timer = Random.Range(0.5f, 1.2f) * drop_interval;

                if (owner_net != null)
                {
                    Vector3 spawn_pos = owner_net.transform.position;
                    spawn_pos.y -= 0.2f;
                    if (ddSystem.itemDropSys.supply_dropSys)
                    {
                        ddSystem.itemDropSys.supply_dropSys.GetSupplyApple(spawn_pos);
                    }
                }


                // This is counted even when there is no owner or no supply drop system, so those
                // ticks still use up apple_num.
                apple_timer++;
            }

            // This is checked every frame. With apple_num at 0 or below, the run ends on the first
            // master frame, normally before any drop.
            if (apple_timer >= apple_num)
            {
                isOver = true;
                destroy_timer = 1f;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute ("apple_num", apple_num);
            saveDict.SetAttribute ("drop_interval", drop_interval);
            saveDict.SetAttribute ("apple_timer", apple_timer);
            saveDict.SetAttribute ("drop_timer", drop_timer);
            saveDict.SetAttribute ("isOver", isOver);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("apple_num", out apple_num);
            saveDict.TryGetAttribute("drop_interval", out drop_interval);
            saveDict.TryGetAttribute("apple_timer", out apple_timer);
            saveDict.TryGetAttribute("drop_timer", out drop_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
