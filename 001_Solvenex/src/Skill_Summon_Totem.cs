/*
 * Summons one of up to four totems chosen from totem_list by a roll drawn after seeding Unity's
 * random state with m_seed. Only the master client instantiates the totem, through
 * PunGameLobbyCtrl.InstantiateMasterObject, and only there is is_summoned set. After that, Update
 * asks for the object's removal after two seconds.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 召唤随机图腾
    /// </summary>
    public class Skill_Summon_Totem : ExtraObjInNet
    {
        [SerializeField]
        public GameObject[] totem_list;

        private int rnd;

        private bool is_summoned;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            is_summoned = false;
            UnityEngine.Random.InitState(m_seed);
            rnd = UnityEngine.Random.Range(0, 1000);
            SummonTotemByRandom();
        }

        protected override void Update()
        {
            base.Update();
            if (is_summoned)
            {
                // Called every frame once is_summoned is true.
                DestroySelfDelay(2f);
            }
        }

        private void SummonTotemByRandom()
        {
            // An empty list or a non-master client returns before is_summoned is set, so Update
            // never schedules removal there.
            if (totem_list.Length == 0)
            {
                return;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // rnd is in 0..999, so roll is in [0, 0.999]; each quarter maps to totem_list[0..3],
            // e.g. rnd 612 gives 0.612 and index 2.
            float roll = (float)rnd / 1000f;
            if (roll >= 0f && roll < 0.25f)
            {
                // A null slot skips the spawn, but is_summoned is still set at the end.
                if (totem_list[0] != null)
                {
                    PunGameLobbyCtrl.InstantiateMasterObject(totem_list[0].name, base.transform.position, Quaternion.identity, 0);
                }
            }
            else if (roll >= 0.25f && roll < 0.5f)
            {
                if (totem_list[1] != null)
                {
                    PunGameLobbyCtrl.InstantiateMasterObject(totem_list[1].name, base.transform.position, Quaternion.identity, 0);
                }
            }
            else if (roll >= 0.5f && roll < 0.75f)
            {
                if (totem_list[2] != null)
                {
                    PunGameLobbyCtrl.InstantiateMasterObject(totem_list[2].name, base.transform.position, Quaternion.identity, 0);
                }
            }
            else if (totem_list[3] != null)
            {
                PunGameLobbyCtrl.InstantiateMasterObject(totem_list[3].name, base.transform.position, Quaternion.identity, 0);
            }
            is_summoned = true;
        }
    }
}
