/*
 * Represents a networked pickup: its data record, its display text and its ground or bag state,
 * and moves it from the ground into a hero's bag. Most flags are changed on the master client and
 * sent by Photon RPC to every client, and each client applies them in the matching Rpc method. A
 * purchase or grab starts with PickUpOnServer or GetWithoutPickOnServer, which settle price and
 * availability and then send RpcPickUp or RpcGetWithoutPick to all clients. Each client then runs
 * PickUpOnLocal or GetWithoutPick to check and fill the bag. A readiness flag holds back grabs and
 * collision pickups until other clients report they have spawned the object; it is fed by
 * RpcAttachedByOneClient, a two-second fallback and ReInit for pooled reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using UnityEngine;

namespace Solvenex
{
    //道具掉落条件
    [Serializable]
    public class DropConditions
    {
        public StageLevel stageLevel;
        public StageType stageType;
        public int stageIndex;
        /// <summary>
        /// Serializable so it can be stored inside ItemInfo records; gameRound starts at 1 when no
        /// value is given.
        /// </summary>
        public int gameRound = 1;

        public DropConditions()
        {
        }
    }

    [Serializable]
    public class ItemInfo
    {
        /// <summary>
        /// Sort key used by Item.Compare.
        /// </summary>
        public string typeIndex;
        public bool isCanDrop;

        //道具名称,用于生成道具的obj
        public string itemName;

        public DropConditions dropConditions;

        public bool visible = true;

        //道具图标
        public string icon_name;

        /// <summary>
        /// Excluded from serialization, so only icon_name is stored and the Sprite has to be
        /// assigned separately.
        /// </summary>
        [NonSerialized] public Sprite icon;

        public DictionaryOfGameLanguageAndString itemNameForShow;

        //道具介绍
        public DictionaryOfGameLanguageAndString intro;


        public string GetItemNameForShow()
        {
            // Reads the language from GameSettingMgr at call time, so the result follows the
            // current setting rather than the language when the item was created.
            return itemNameForShow[GameSettingMgr.singleton.language];
        }

        public string GetIntro()
        {
            // Stored text contains literal backslash-n pairs; turning them into real newlines lets
            // one data line show as several lines.
            return intro[GameSettingMgr.singleton.language].Replace("\\n", "\n");
        }

        /// <summary>
        /// Shallow copy: dropConditions and both language dictionaries are the same objects as in
        /// the original, so changing their contents through the clone affects both. The icon Sprite
        /// is not copied.
        /// </summary>
        public virtual ItemInfo Clone()
        {
            ItemInfo newItemInfo = new ItemInfo
            {
                itemName = itemName,
                dropConditions = dropConditions,
                icon_name = icon_name,
                itemNameForShow = itemNameForShow,
                intro = intro,
                typeIndex = typeIndex,
                isCanDrop = isCanDrop,
                visible = visible
            };

            return newItemInfo;
        }
    }

    public class Item : Entity
    {
        //序列化string 道具index
        public string index_str;

        public DropConditions m_dropConditions;

        public string itemName;

        public Sprite icon;

        //当前的拥有者
        private Hero _owner;

        /// <summary>
        /// Hero whose bag holds the item; Discard and ReInit set it back to null.
        /// </summary>
        public Hero Owner
        {
            get => _owner;
            set
            {
                if (_owner != value)
                {
                    _owner = value;
                }
            }
        }

        /// <summary>
        /// Marks the item as taken; collision scripts and PickUpOnServer skip items with this set,
        /// which stops a second pickup of the same object.
        /// </summary>
        [NonSerialized]
        public bool isPickup;

        private GameObject item_effect;

        //每个client都attach 结束
        private bool isReadyForEachClients;
        private int ready_clients_number;

        /// <summary>
        /// Built on first access from the Resources prefab "item_effect", parented to this item at
        /// local z -1, renamed to drop the clone suffix and switched on.
        /// </summary>
        public GameObject ItemEffect
        {
            get
            {
                //检测特效预设
                if (item_effect == null){
                    GameObject effect_preset = Resources.Load<GameObject>("item_effect");
                    item_effect = Instantiate(effect_preset);
                    item_effect.transform.parent = this.transform;
                    item_effect.transform.localPosition = new Vector3(0, 0, -1);

                    item_effect.name = effect_preset.name;
                    item_effect.gameObject.SetActive(true);
                }

                return item_effect;
            }
        }

        /// <summary>
        /// Defaults to false, so calling it with no argument hides the effect; because it reads
        /// ItemEffect, the effect object is created first if it does not exist yet.
        /// </summary>
        public void EnableItemEffect(bool enable = false){
            if (ItemEffect != null){
                item_effect.gameObject.SetActive(enable);
            }
        }

        //用于外部读取,说明拿的是谁的道具
        public bool IsReadyForEachClients_AlwaysTrueOnOthers
        {
            // Non-owners get true as soon as the PhotonView is active; the owner gets true only
            // once other clients have reported in, or after the fallback timer. The collision
            // pickup scripts check this before doing anything.
            get { return this.photonView.isActived && (!IsOwner || isReadyForEachClients); }
        }

        private bool m_isDroping;

        /// <summary>
        /// The local field is always updated; only on the master client is an RPC also sent to all
        /// clients, the master included, so every copy ends with the same value. On other clients
        /// the change stays local. IsForSale, IsStartOnItemLayer and ParentId follow the same
        /// pattern.
        /// </summary>
        public bool IsDropping
        {
            get => m_isDroping;
            set
            {
                m_isDroping = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    photonView.RPC("RpcSetIsDroping", RpcTarget.All, m_isDroping);
                }
            }
        }

        [PunRPC]
        protected void RpcSetIsDroping(bool isDropping)
        {
            m_isDroping = isDropping;
        }


        protected bool m_isForSale;

        public bool IsForSale
        {
            get => m_isForSale;
            set
            {
                m_isForSale = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    photonView.RPC("RpcSetIsForSale", RpcTarget.All, m_isForSale);
                }
            }
        }

        [PunRPC]
        protected void RpcSetIsForSale(bool isForSale)
        {
            m_isForSale = isForSale;
        }

        /// <summary>
        /// Unlike the neighbouring flags this one is not broadcast, so each client keeps its own
        /// value.
        /// </summary>
        protected bool m_isSpecialShop;

        public bool IsSpecialShop
        {
            get => m_isSpecialShop;
            set => m_isSpecialShop = value;
        }

        private bool m_isStartOnItemLayer = true;

        public bool IsStartOnItemLayer
        {
            get => m_isStartOnItemLayer;
            set
            {
                m_isStartOnItemLayer = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    photonView.RPC("RpcSetIsStartOnItemLayer", RpcTarget.All, m_isStartOnItemLayer);
                }
            }
        }

        [PunRPC]
        protected void RpcSetIsStartOnItemLayer(bool isOnItemLayer)
        {
            m_isStartOnItemLayer = isOnItemLayer;
        }

        private int m_parentId = -1;

        /// <summary>
        /// PhotonView ID of the object to hang this item under; -1 means none, and only positive
        /// IDs trigger reparenting.
        /// </summary>
        public int ParentId
        {
            get => m_parentId;
            set
            {
                m_parentId = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    photonView.RPC("RpcSetParentId", RpcTarget.All, m_parentId);
                }
            }
        }

        [PunRPC]
        protected void RpcSetParentId(int parent_id)
        {
            m_parentId = parent_id;
            // Runs on every client when the RPC arrives; Start also calls PCC_parentId_Changed
            // once for the initial value.
            PCC_parentId_Changed();
        }

        void PCC_parentId_Changed()
        {
            if (ParentId > 0)
            {
                StartCoroutine(SetToParent());
            }
        }

        private float set_to_count_time = 1f;

        /// <summary>
        /// Waits until the end of the frame, then on each frame tries PhotonView.Find(ParentId) and
        /// attaches under its "noumenon" child. The time budget set_to_count_time starts at 1
        /// second and is a field, so a later run continues from whatever is left. If the parent is
        /// never found within the budget, the item destroys itself.
        /// </summary>
        IEnumerator SetToParent()
        {
            bool isSetParent = false;

            yield return new WaitForEndOfFrame();

            while (set_to_count_time >= 0){
                if (!photonView.isActived || null == gameObject)
                {
                    yield break;
                }

                if (ParentId > 0)
                {
                    PhotonView planner = PhotonView.Find(ParentId);
                    if (planner != null)
                    {
                        isSetParent = true;

                        // Transform.Find returns null when no child is named "noumenon", and then
                        // the item becomes a root object.
                        transform.parent = planner.transform.Find("noumenon");

                        if (ShadowCollider != null)
                        {
                            ShadowCollider.enabled = true;
                        }

                        break;
                    }
                }
                
                set_to_count_time -= Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }


            if (!isSetParent)
            {
                Destroy(gameObject);
            }

        }

        /// <summary>
        /// Base cost in gold; PickUpOnServer lowers it through the VIP discount, the free-buy flag
        /// or the gold tooth.
        /// </summary>
        public int price = 20;

        //道具拾起
        [PunRPC]
        protected void RpcPickUp(int player_id)
        {
            PickUpOnLocal(player_id);
        }

        [PunRPC]
        protected void RpcAttachedByOneClient()
        {
            // Every non-owner client sends this once from Start. Online with 4 players, the third
            // call marks the item ready (3 >= 4 - 1); offline, any single call does.
            ++ready_clients_number;
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && ready_clients_number >= PhotonNetwork.CurrentRoom.PlayerCount - 1)
            {   //联网模式, 有几个要几个. 单机两个
                isReadyForEachClients = true;
            }
            else if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                isReadyForEachClients = true;
            }
        }

        //肚子饿状态的吃道具, 伴随RpcPickUp的
        [PunRPC]
        protected void RpcGetWithoutPick(int player_id)
        {
            GetWithoutPick(player_id);
        }


        public virtual string GetItemName()
        {
            return itemNameForShow[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Plural forms are hard-coded per language for a fixed set of internal names, compared
        /// case-sensitively (note lowercase "banana"). English appends 's' to six names, Spanish to
        /// five (not Chicken), and Russian replaces the whole word. Any other name or language
        /// returns the singular display name.
        /// </summary>
        public virtual string GetPluralItemName()
        {
            var str = itemNameForShow[GameSettingMgr.singleton.language];

            if (GameSettingMgr.singleton.language == GameLanguage.English)
            {
                if (itemName.Equals("Apple") || itemName.Equals("banana") || itemName.Equals("Chicken") ||
                    itemName.Equals("Bomb") || itemName.Equals("Boomerang") || itemName.Equals("Dagger"))
                {
                    str += 's';
                }
            }

            if (GameSettingMgr.singleton.language == GameLanguage.Spanish)
            {
                if (itemName.Equals("Apple") || itemName.Equals("banana") ||
                    itemName.Equals("Bomb") || itemName.Equals("Boomerang") || itemName.Equals("Dagger"))
                {
                    str += 's';
                }
            }

            if (GameSettingMgr.singleton.language == GameLanguage.Russian)
            {
                if (itemName.Equals("Apple"))
                {
                    str = "яблоки";
                }
                if (itemName.Equals("banana"))
                {
                    str = "бананы";
                }
                if (itemName.Equals("Bomb"))
                {
                    str = "бомбы";
                }
                if (itemName.Equals("Boomerang"))
                {
                    str = "Бумеранги";
                }
                if (itemName.Equals("Dagger"))
                {
                    str = "Кинжалы";
                }
            }

            return str;
        }


        /// <summary>
        /// The hero argument is ignored in this base version and is only available to overrides.
        /// </summary>
        public virtual string GetIntro(Hero hero = null)
        {
            return intro[GameSettingMgr.singleton.language].Replace("\\n", "\n");
        }

        public virtual string GetPickUpDialog()
        {
            return pickupDialog[GameSettingMgr.singleton.language];
        }

        //道具介绍
        public DictionaryOfGameLanguageAndString itemNameForShow;
        public DictionaryOfGameLanguageAndString intro;
        public DictionaryOfGameLanguageAndString pickupDialog;

        /// <summary>
        /// Comparer for sorting ItemInfo by typeIndex using culture-sensitive String.Compare; a
        /// null typeIndex sorts before any string.
        /// </summary>
        public static int Compare(ItemInfo x, ItemInfo y)
        {
            return String.Compare(x.typeIndex, y.typeIndex);
        }

        protected override void Awake()
        {
            base.Awake();
            IsSyncPosUsingLerp = false;
            ResetSyncPosTimer = 0.2f;
            ResetSyncPosUsingLerpTimer = 3f;

            // Starts the synced entity state at the position the object was created at.
            entity_state.ent_pos = transform.position;
        }

        public bool visible = true;

        //不管从什么来源创建出来的, 在跳出对象池的时候需要reset一下, pick up啊之类的bool之类
        public virtual void ReInit()
        {
            if (ddSystem.stageCtrl.cur_stage)
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.transform;
            }

            transform.parent = null;

            isWatingDestroySelf = false;
            isUsed = false;
            m_isForSale = false;
            ResetSyncPosTimer = 0f;
            IsSyncPos = true;
            Owner = null;
            isPickup = false;

            isReadyForEachClients = true;

            if (null != NoumenonTransform)
            {
                NoumenonTransform.gameObject.SetActive(true);
            }

            if (null != ShadowTransform)
            {
                ShadowTransform.gameObject.SetActive(true);
            }

            if (ShadowCollider != null)
            {
                ShadowCollider.enabled = true;
            }

            EnableItemEffect(true);
        }

        protected override void Start()
        {
            base.Start();
            isSyncNoumenon_y = false;
            // Instantiate appends "(Clone)"; removing it keeps the object name equal to the prefab
            // name.
            name = name.Replace("(Clone)", "");

            if (ddSystem.stageCtrl.cur_stage != null && ddSystem.stageCtrl.cur_stage.item_layer)
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
            }

            // Records the item in the manual: Equipment through the equipment list, and every
            // other type except Potion, Coin and Soul through the item list. Exceptions are only
            // logged, so the rest of Start still runs.
            try
            {
                if (this is Equipment)
                {
                    ManualAddPickupEquip();
                }
                else if (!(this is Potion || this is Coin || this is Soul))
                {
                    ManualAddPickupItem();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("pick up somethings cause error because of manual : " + ex.Message);
            }

            PCC_parentId_Changed();

            // Each non-owner announces itself to the others, and the owner counts these calls in
            // RpcAttachedByOneClient. Offline, the owner is ready at once.
            if (!IsOwner)
            {
                photonView.RPC("RpcAttachedByOneClient", RpcTarget.Others);
            }
            else if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                isReadyForEachClients = true;
            }

            // Fallback that marks the item ready after two seconds even if not every client has
            // reported.
            StartCoroutine(DelayInitOver());

            if (ShadowCollider != null)
            {
                // Each size component grows by 20%, for example 1 by 0.5 becomes 1.2 by 0.6, which
                // widens the shadow collider.
                var ss = ShadowCollider.size;
                ss *= 1.2f;
                ShadowCollider.size = ss;
            }
        }

        void ManualAddPickupEquip()
        {
            if (!IsCanUnlockContent())
            {
                return;
            }

            ddSystem.manualDataMgr.AddPickupEquip(this.itemName);
        }


        void ManualAddPickupItem()
        {
            if (!IsCanUnlockContent())
            {
                return;
            }


            ddSystem.manualDataMgr.AddPickupItem(this.itemName);
        }

        /// <summary>
        /// Always true here, so both manual-recording methods always go on to the manual.
        /// </summary>
        protected bool IsCanUnlockContent()
        {
            return true;
        }


        IEnumerator DelayInitOver()
        {
            yield return new WaitForSeconds(2f);
            isReadyForEachClients = true;
        }


        public virtual void Discard()
        {
            IsSyncPos = true;
            isPickup = false;
            Owner = null;

            ItemCollideConfirmPickup icp = transform.GetComponentInChildren<ItemCollideConfirmPickup>();
            if (icp != null)
                icp.resetTimer();
        }

        //主动道具所属
        protected bool isUsed;

        public bool IsUsed => isUsed;

        public virtual void UseItem(int seed)
        {
            isUsed = true;
        }

        public virtual void GetWithoutPick(int player_id)
        {
            //正常流程走PickUp,此流程纯外部调用
            Hero hero = PhotonView.Find(player_id).GetComponent<Hero>();

            // ddSystem is looked up from the scene object named "system" when it has not been set
            // yet.
            if (null == ddSystem)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            // Owner is assigned before the bag check and stays set even when the check rejects the
            // item; isPickup is set only when the bag accepts it.
            Owner = hero;
            
            //将道具加入玩家的背包之中
            if (ddSystem.bagMgr.PickUpCheck(hero.NetId, this) == true)
            {
                isPickup = true;
                ddSystem.bagMgr.PickUpItem(hero.NetId, this, false);
            }
        }

        /// <summary>
        ///     RPC是服务器端统一做的, hero_id是criier的,所以不用填
        /// </summary>
        protected void RpcPickUpItem_ForPickUpOnLocal(int hero_id)
        {
            Hero hero = PhotonView.Find(hero_id).GetComponent<Hero>();

            if (hero == null)
            {
                return;
            }

            Owner = hero;

            Owner.FocusItemOnGround = null;
            ResetSyncPosTimer = 0f;
            IsSyncPos = false;

            //将道具加入玩家的背包之中
            isPickup = true;
            m_isSpecialShop = false;
            m_isForSale = false;
            ddSystem.bagMgr.PickUpItem(hero.NetId, this, true);
            if (this is Equipment)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_equip.ToString(), false, false, true);
            }
            else
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_item.ToString(), false, false, true);
            }
        }

        /// <summary>
        ///     进入捡道具的流程,检查一系列情况是否符合捡起,问RPC发送
        /// </summary>
        public virtual bool PickUpOnLocal(int hero_id)
        {
            PhotonView hero_view = PhotonView.Find(hero_id);

            if (hero_view != null)
            {
                if (null == ddSystem)
                {
                    ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                }

                Hero hero = hero_view.GetComponent<Hero>();

                var is_check_suc = ddSystem.bagMgr.PickUpCheck(hero.NetId, this);

                if (is_check_suc)
                {
                    Owner = hero;

                    Owner.FocusItemOnGround = null;
                    ResetSyncPosTimer = 0f;
                    IsSyncPos = false;

                    isPickup = true;
                    ddSystem.bagMgr.PickUpItem(hero.NetId, this, true);

                    //音效播放
                    if (this is Equipment)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_equip.ToString(), false, false, true); //装备音效
                    }
                    else
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_item.ToString(), false, false, true); //道具音效
                    }
                }

                return is_check_suc;
            }


            return false;
        }

        /// <summary>
        /// Set from the gold tooth check and cleared straight away, so it is false between calls.
        /// </summary>
        private bool is_free_by_goldTooth;

        /// <summary>
        ///     进入捡道具的流程,检查一系列情况是否符合捡起,问RPC发送
        /// </summary>
        public virtual bool PickUpOnServer(int player_id, int cur_money)
        {
            if (isWatingDestroySelf)
            {
                return false;
            }

            if (!isPickup)
            {
                Hero hero = PhotonView.Find(player_id).GetComponent<Hero>();

                if (null == ddSystem)
                {
                    ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                }

                var using_price = 0;

                if (IsForSale)
                {
                    if (IsSpecialShop)
                    {
                        photonView.RPC("RpcPickUp", RpcTarget.All, player_id);
                        return true;
                    }

                    using_price = price;
                    if (hero.vip_card != null)
                    {
                        using_price = hero.vip_card.Discount(using_price);
                    }

                    if (hero.IsFreeToBuy)
                    {
                        hero.IsFreeToBuy = false;
                        using_price = 0;
                    }

                    if (using_price > 0 && hero.gold_tooth != null && cur_money >= using_price)
                    {
                        int hpToDeduct = (int) (hero.propertiesInspector.maxHp * 0.1f);
                        if (hero.propertiesInspector.CurrentHp > hpToDeduct)
                        {
                            is_free_by_goldTooth = hero.gold_tooth.CanFreeToGet_Shop();
                            if (is_free_by_goldTooth)
                            {
                                is_free_by_goldTooth = false;
                                using_price = 0;
                                hero.gold_tooth.TakeEffects();
                            }
                        }
                    }

                    ddSystem.bagMgr.GetBagSystem(player_id);

                    if (using_price <= cur_money)
                    {
                        isPickup = true;

                        IsForSale = false;

                        //扣除玩家金币
                        hero.photonView.RPC("RpcAddMoney", hero.photonView.Owner, -using_price, true);
                    }
                    else
                    {
                        hero.NotEnoughMoneyTalk();
                        return false;
                    }
                }
                else
                {
                    isPickup = true;
                    using_price = 0;
                }

                //发送消息
                photonView.RPC("RpcPickUp", RpcTarget.All, player_id);

                return true;
            }

            return false;
        }


        //道具不是pickup状态,应该attach过去被吃掉
        public virtual void GetWithoutPickOnServer(int player_id)
        {
            isPickup = true;

            if (null == ddSystem)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            

            StartCoroutine(CheckIsAttached(player_id));
        }

        /// <summary>
        /// Polls once per frame with no timeout of its own; DelayInitOver and ReInit are what
        /// eventually set the flag.
        /// </summary>
        IEnumerator CheckIsAttached(int player_id)
        {
            while (!isReadyForEachClients)
            {
                yield return new WaitForEndOfFrame();
            }

            photonView.RPC("RpcGetWithoutPick", RpcTarget.All, player_id);
        }

        /// <summary>
        /// Overridden with empty bodies and no base call, so the base Entity enable and disable
        /// logic does not run for items.
        /// </summary>
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        /// <summary>
        /// Priority used by ItemCollideConfirmPickup: when several items overlap the hero, the
        /// higher enum value takes focus.
        /// </summary>
        public ItemPickUpOrder PickUpOrder { get; protected set; }

        public enum ItemPickUpOrder
        {
            Coin = 0, //0
            Supply, //1
            ActiveProps, //2
            NegativePotion, //3
            PositivePotion, //4
            Equip, //5
            PassiveProps //6
        }
    }
}
