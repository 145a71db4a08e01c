/*
 * Keeps an NPC only within a range of game rounds. A coroutine waits one second, then polls each
 * second until game data has loaded, then reads the round. Inside the range it opens the assigned
 * gate; outside it, the NPC is lifted 1000 units and its Entity, if it has one, destroys itself.
 * Talking defers to the base class first.
 */
using System.Collections;
using UnityEngine;



namespace Solvenex
{
    public class DefeatedPaladinNpcFunction : SpecialNpcFunction
    {

        public Gate gate;               //提供指向封印窗口的引用
        /// <summary>
        /// Together these bound the game rounds that show the NPC, inclusively. With both at 2 only
        /// round 2 shows it. A maximum of -1 drops the upper bound, so with a minimum of 2, round 5
        /// also shows it.
        /// </summary>
        public int showMinGameRound = 2;
        public int showMaxGameRound = 2;//显示的最大值，-1表示无限制
        public override void Start()
        {
            base.Start();
            StartCoroutine(Init());
        }

        protected override void Update()
        {
            base.Update();
        }

        IEnumerator Init()
        {
            yield return new WaitForSeconds(1.0f);
            while (true)
            {
                if (ddSystem.gameDataMgr.isLoadDataEnd())
                {
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                }
            }
            int gameRound = ddSystem.gameDataMgr.GetGameRound();
            if (gameRound >= showMinGameRound)
            {
                if (showMaxGameRound == -1 || gameRound <= showMaxGameRound)
                {
                    if (gate != null)
                    {
                        gate.OpenGate();
                    }
                }
                else
                {
                    Vector3 pos = this.transform.position;
                    pos.y = pos.y + 1000;
                    this.transform.position = pos;
                    if (this.GetComponent<Entity>())
                    {
                        this.GetComponent<Entity>().DestorySelf();
                    }
                }
            }
            else
            {
                Vector3 pos = this.transform.position;
                pos.y = pos.y + 1000;
                this.transform.position = pos;
                if (this.GetComponent<Entity>())
                {
                    this.GetComponent<Entity>().DestorySelf();
                }
            }
        }
        /// <summary>
        /// A true result from the base class means it has handled the talk. Otherwise the plain NPC
        /// speech, the talk animation and the tip all run.
        /// </summary>
        public override bool Talking(bool isNeedTurn = false)
        {
            if (base.Talking(isNeedTurn))
            {
                return true;
            }
            npc.Talking(isNeedTurn);
            npcAnim.talking();
            ShowTip();
            return true;
        }
    }

}
