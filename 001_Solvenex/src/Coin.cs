/*
 * A pickable coin item. The master client marks coins that were dropped far away, and that flag
 * reaches every client. Picking a coin up credits the picker's bag with its value at once, counts
 * it in statistics, and plays a sound and a pickup effect. For the local hero, or one holding a
 * soul potion, it also hands a pooled UI animation the value to show. The coin then removes
 * itself, and the local hero's achievement progress is raised by the value.
 */
using UnityEngine;
using Photon.Pun;
using JetBrains.Annotations;


namespace Solvenex

{
    public class Coin : Item
    {
        public enum CoinType
        {
            COIN, BagOfCoins, NewYearCoins
        }
        public Coin.CoinType type = CoinType.COIN;
        /// <summary>
        /// Amount credited on pickup. A value above 1 picks the bag effect, and the UI animation
        /// spawns this many flying coins.
        /// </summary>
        public int value;
        public int hotfix_type = 0;
        [System.NonSerialized]
        private Vector3 farPos = new Vector3(100f, 100f, 100f);
        /// <summary>
        /// CoinDropSys.GetCoinDropFar sets this before the coin is activated. When true, the UI
        /// animation skips the coin-to-soul conversion.
        /// </summary>
        [System.NonSerialized]
        public bool isGetBefore = false;

        protected override void Start()
        {
            base.Start();

            // Start runs after activation, so the flag set by the dropper is already present here.
            // Drops happen only on the master, so the master broadcasts the flag to all clients by
            // view id.
            if (PhotonNetwork.IsMasterClient)
            {
                if (isGetBefore)
                {
                    DDSystem.FuncRpcVoid func = new DDSystem.FuncRpcVoid(RpcSetIsGetBefore);
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, NetId);
                }
            }
        }

        public override void ReInit()
        {
            base.ReInit();
            // Pooled coins start unflagged again.
            isGetBefore = false;
        }

        protected void RpcSetIsGetBefore()
        {
            isGetBefore = true;
        }

        public override bool PickUpOnLocal(int player_id)
        {
            Hero owner = PhotonView.Find(player_id).GetComponent<Hero>();
            if (owner == null)
            {
                return false;
            }
            this.Owner = owner;
            IsSyncPos = false;

            ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_coin.ToString(), false, false);           

            StatisticsData.Instance.GetStatisticsPersonalData(owner.GetStatID()).pick_money += value;

            GameObject getEffect;

            if (value <= 1)
            {
                getEffect = ddSystem.effectsMgr.getEffectByName("getMoneyEffect");
            }
            else
            {
                getEffect = ddSystem.effectsMgr.getEffectByName("getBagOfMoneyEffect");
            }

            if (getEffect != null)
            {
                getEffect.transform.parent = owner.transform;
                Vector3 pos = Vector3.zero;
                pos.x = Random.Range(-0.5f, 0.5f);
                pos.z = Random.Range(-0.5f, 0.5f);
                getEffect.transform.localPosition = pos;
            }

            MoneyPickInfo info = new MoneyPickInfo();
            info.num = value;
            info.picker = owner.transform;
            PickUpMoneySub.GetInstance().PickUpMoney(info);

            BagSystem bagsys = ddSystem.bagMgr.GetBagSystem(owner.NetId);
            if (bagsys != null)
            {
                bagsys.AddMoneyOnServer(value);

                // Money was already added on the server side above; this branch only drives the
                // visual. That visual later adds the same amount on the client one coin at a time,
                // or turns it into soul instead.
                if (owner.IsOwner || Owner.isHadSoulPotion)
                {
                    GetMoneyAnim getMoneyAnim = ddSystem.coinMgr.GetMoneyAnimObj();
                    Vector3 screenPos = DDSystem.MainCamera.WorldToScreenPoint(transform.localPosition);
                    Vector3 uiPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(screenPos);
                    getMoneyAnim.isGetBefore = isGetBefore;
                    getMoneyAnim.transform.SetParent(UIMgr.Instance.gameUICanvas.transform);
                    getMoneyAnim.transform.position = uiPos;
                    getMoneyAnim.transform.localScale = Vector3.one;
                    getMoneyAnim.transform.SetAsFirstSibling();
                    getMoneyAnim.SetImage(value, owner);
                }
            }

            DestorySelf();
            if (Owner.IsOwner)
            {
                if (value > 0)
                {
                    ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.A_Private_Coffer, value);
                }
                if (value > 0)
                {
                    ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Banker, value);
                }
            }
            return true;
        }
    }
}
