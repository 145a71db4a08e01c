/*
 * Runs an alchemist NPC that, once per hero, throws a batch of potions out of a crucible after
 * that hero's first-meeting dialog ends. Other code stores a potion count and a positive flag per
 * hero through AddGivePotion. EndFirstMeeting calls BornPotion, which sends that hero's stored
 * entry to all clients by RPC, and only the master client spawns and launches the potions. Every
 * client adds the served hero to talk_hero_list, so Talking no longer offers that hero the first
 * meeting. Init runs once, after m_isShow is set and the network view is active, and hides either
 * the crucible and NPC or the tips NPC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Solvenex
{
    public class AlchemistNpcFunction : SpecialNpcFunction
    {

        public GameObject crucible;
        /// <summary>
        /// Maps each hero to "count_flag"; for example, 3 and false give "3_False". bool.ToString
        /// yields "True" or "False", which bool.Parse reads back in RpcRpcBornPotion.
        /// </summary>
        [NonSerialized]
        public Dictionary<Hero, string> givePostionDict;
        /// <summary>
        /// Stays -1 until it is set elsewhere. Update waits for another value before calling Init,
        /// where 0 hides the crucible and NPC and any other value hides tips_npc.
        /// </summary>
        [NonSerialized]
        public int m_isShow = -1;

        private bool isInit;
        public GameObject tips_npc;

        /// <summary>
        /// Heroes who have already been served. The master checks it to drop repeated RPCs, and
        /// every client adds to it so Talking stops offering the first meeting.
        /// </summary>
        private List<Hero> talk_hero_list;

        // Use this for initialization
        public override void Start()
        {
            base.Start();
            givePostionDict = new Dictionary<Hero, string>();
            talk_hero_list = new List<Hero>();
        }

        protected override void Update()
        {
            base.Update();
            // Init waits for Update because m_isShow and the view's activation can arrive after
            // Start; isInit makes it run once.
            if (!isInit && m_isShow != -1 && photonView.isActived)
            {
                isInit = true;
                Init();
            }
        }

        private void Init()
        {
            if (m_isShow == 0)
            {
                if (crucible != null)
                {
                    crucible.SetActive(false);
                }
                if (npc != null)
                {
                    // Moves the NPC to a fixed local offset instead of deactivating it, so its
                    // components keep running.
                    npc.transform.localPosition = new Vector3(400, 400);
                }
            }
            else
            {
                if (tips_npc != null)
                {
                    tips_npc.transform.localPosition = new Vector3(400, 400);
                }
            }
        }

        /// <summary>
        /// A repeat call for the same hero keeps the larger count but always takes the newest flag.
        /// For example, a stored "5_False" followed by AddGivePotion(h, 2, true) gives "5_True".
        /// </summary>
        public void AddGivePotion(Hero h, int giveNum, bool isPositive = false)
        {
            if (!givePostionDict.ContainsKey(h))
            {
                givePostionDict.Add(h, giveNum.ToString() + "_" + isPositive.ToString());
            }
            else
            {
                int storedGiveNum = int.Parse(givePostionDict[h].Split('_')[0], CultureInfo.InvariantCulture);
                if (storedGiveNum > giveNum)
                {
                    giveNum = storedGiveNum;
                }
                givePostionDict[h] = giveNum.ToString() + "_" + isPositive.ToString();
            }
        }

        private void BornPotion()
        {
            // The indexer throws if focus_hero has no entry in the dictionary.
            string data = givePostionDict[this.focus_hero];
            // Sends the raw entry and the hero's network id to every client, this one included.
            photonView.RPC("RpcRpcBornPotion", Photon.Pun.RpcTarget.All, new object[] {
                data,
                this.focus_hero.NetId});
        }

        [Photon.Pun.PunRPC]
        protected void RpcRpcBornPotion(string data, int hero_id)
        {
            Hero h = Photon.Pun.PhotonView.Find(hero_id).GetComponent<Hero>();
            // Only the master spawns potions; other clients just record the hero.
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                // Stops a second RPC for the same hero from spawning another batch.
                if (this.talk_hero_list.Contains(h))
                {
                    return;
                }
                if (h == null || !this.givePostionDict.TryGetValue(h, out string giveData))
                {
                    return;
                }
                string[] strArray = giveData.Split('_');
                bool isPositive = bool.Parse(strArray[1]);
                int potionCount = int.Parse(strArray[0], CultureInfo.InvariantCulture);
                // A false flag draws from GetAllPotionByRandom; a true flag draws from
                // GetAllPositivePotionByRandom.
                if (!isPositive)
                {
                    for (int i = 0; i < potionCount; i++)
                    {
                        Potion potion = ddSystem.potionMgr.GetAllPotionByRandom();
                        // When the manager returns null, that potion is skipped, so fewer than
                        // potionCount potions may appear.
                        if (!(potion == null))
                        {
                            DropEntity entity = potion.GetComponent<DropEntity>();
                            potion.transform.position = this.crucible.transform.position;
                            int rad = UnityEngine.Random.Range(-170, -10);
                            float speedX = UnityEngine.Random.Range(2.5f, 5f);
                            // For angles strictly between -120 and -60, the horizontal speed drops
                            // to 70%; for example, 4 becomes 2.8.
                            if ((rad < -60) && (rad > -120))
                            {
                                speedX *= 0.7f;
                            }
                            // 0.01745329 is π/180 and converts degrees to radians. For example,
                            // rad -150 gives cos ≈ -0.866, so a speedX of 4 yields velocityX ≈
                            // -3.46.
                            float velocityX = Mathf.Cos(((float)rad) * 0.01745329f) * speedX;
                            int angleY = UnityEngine.Random.Range(-30, -90);
                            float speedY = UnityEngine.Random.Range(2.5f, 4.2f);
                            // Every angle from -90 to -30 degrees has a negative sine, so
                            // velocityY is negative; for example, -30 with speedY 3 gives -1.5.
                            float velocityY = Mathf.Sin(((float)angleY) * 0.01745329f) * speedY;
                            entity.Drop(velocityX, velocityY, this.crucible.transform.position);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < potionCount; j++)
                    {
                        Potion potion2 = ddSystem.potionMgr.GetAllPositivePotionByRandom();
                        if (!(potion2 == null))
                        {
                            DropEntity entity2 = potion2.GetComponent<DropEntity>();
                            potion2.transform.localPosition = this.crucible.transform.position;
                            // angleX spans -210 to 29, so velocityX can take either sign: 0 gives
                            // +speedX and -180 gives -speedX.
                            int angleX = UnityEngine.Random.Range(-210, 30);
                            float speedX = UnityEngine.Random.Range(2.5f, 4.5f);
                            if ((angleX < -60) && (angleX > -120))
                            {
                                speedX *= 0.7f;
                            }
                            float velocityX = Mathf.Cos(((float)angleX) * 0.01745329f) * speedX;
                            int angleY = UnityEngine.Random.Range(-30, -90);
                            float speedY = UnityEngine.Random.Range(2.5f, 3.5f);
                            float velocityY = Mathf.Sin(((float)angleY) * 0.01745329f) * speedY;
                            entity2.Drop(velocityX, velocityY, this.crucible.transform.position);
                        }
                    }
                }
                // While fewer heroes have been served than GameSettingMgr.singleton.type_list
                // holds, m_isMeet is cleared and ResetFirstMeet runs, so the next hero can also
                // get the first meeting.
                this.talk_hero_list.Add(h);
                if (this.talk_hero_list.Count < GameSettingMgr.singleton.type_list.Count)
                {
                    this.m_isMeet = false;
                    this.ResetFirstMeet();
                }
            }
            else
            {
                // Non-master clients add the hero without checks, which keeps Talking's per-hero
                // test in step with the master.
                this.talk_hero_list.Add(h);
            }
        }

        public override bool Talking(bool isNeedTurn = false)
        {
            if (focus_hero == null)
            {
                return false;
            }
            // The first-meeting path through base.Talking is only tried for a hero who has a
            // stored entry and has not been served. Otherwise, or when base.Talking returns false,
            // the NPC's plain dialog plays.
            if (!this.m_isMeet && (this.givePostionDict.ContainsKey(this.focus_hero) && !this.talk_hero_list.Contains(this.focus_hero)) && base.Talking(isNeedTurn))
            {
                return true;
            }
            npc.Talking(isNeedTurn);//把npc说话统一至子类NPC的Talking函数
            this.npcAnim.talking();
            return true;
        }

        public override void FirstMeetting()
        {
            base.FirstMeetting();
            ddSystem.achievementMgr.GainAchievement(AchievementType.Pharmacist_s_Gratitude);
        }

        protected override void EndFirstMeeting()
        {
            base.EndFirstMeeting();
            // The base class finishes the meeting first, and then potions are requested for
            // focus_hero.
            this.BornPotion();
        }

        public override void InterruptTalking()
        {
            // Interrupting after the first-meeting lines are used up, but before the box has
            // finished, resets the meeting so it can play again.
            if (this.IsEndFirstMeetDialog() && !this.npc.dialogBox.isTalkingEnd)
            {
                this.ResetFirstMeet();
            }
            base.InterruptTalking();
        }

    }

}
