/*
 * Raises the souls a killed boss drops by a level-based percentage. Start subscribes to the
 * boss-killed subject. On notification the master client checks that this genius is in the synced
 * genius list, then merges the boss's small and big soul drops into one total, scales it and
 * splits it back. From round 2 the level cap rises to 7, and Intro shows the next and current
 * percentages.
 */
using System;
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
    public class SoulReceiverGenius : Genius, Observer
    {
        /// <summary>
        /// Extra soul percent per level, indexed by Level - 1.
        /// </summary>
        public List<int> add_soul_percent;
        private DDSystem ddSystem;

        protected override void Start()
        {
            base.Start();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            BossKilledSub.GetInstance().addObserver(this);
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect()
        {
            base.TakeEffect();
        }

        public override string Intro
        {
            get
            {
                int cur_soul = Level == 0 ? 0 : add_soul_percent[Level - 1];
                int max_soul = Level >= MaxLevel ? add_soul_percent[MaxLevel - 1] : add_soul_percent[Level];
                string full = string.Format(base.Intro, max_soul, cur_soul);
                if (Level >= MaxLevel)
                {
                    string[] strArrTmp = full.Split('\n');
                    full = "";
                    for (int i = 0; i < strArrTmp.Length; i++)
                    {
                        if (i == 1)
                            continue;
                        full += strArrTmp[i] + "\n";
                    }
                }

                return full;
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.BossKilled)
            {
                if (!PhotonNetwork.IsMasterClient)
                    return;

                List<Genius> cur_game_geniusList = ddSystem.gameDataMgr.GetSyncGeniuList();
                foreach (Genius genius in cur_game_geniusList)
                {
                    // Applies only when this exact instance is listed; a duplicate listing would
                    // apply the boost again.
                    if (genius == this)
                    {
                        Monster val = (Monster)obEvent.obj;
                        if (val != null)
                        {
                            // A big soul counts as 10 small ones, so 3 small and 2 big make 23.
                            int current_soul_num = val.m_dropSoulNum + val.m_dropBigSoulNum * 10;
                            // Scales by (100 + percent) / 100 and truncates; 23 at 20 percent is
                            // 27.6, giving 27, which splits into 2 big and 7 small.
                            int new_soul_num = (int)(current_soul_num * (add_soul_percent[Level - 1] + 100) / 100.0f);
                            val.m_dropSoulNum = new_soul_num % 10;
                            val.m_dropBigSoulNum = new_soul_num / 10;
                            Debug.LogWarning("SoulReceiverGenius  current_soul_num : " + current_soul_num
                                            + " ,new_soul_num ；  " + new_soul_num);
                        }

                    }
                }
            }
        }


        public override void GameRoundUp(int gameRound)
        {
            base.GameRoundUp(gameRound);

            // From round 2 the cap is raised to 7.
            if (gameRound >= 2)
            {
                MaxLevel = 7;
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }


        public void ClearSelfFromSub()
        {
            BossKilledSub.GetInstance().removeObserver(this);
        }




    }

}
