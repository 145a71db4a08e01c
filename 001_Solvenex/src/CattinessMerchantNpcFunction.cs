/*
 * Runs a merchant NPC that sells one random item per purchase through a state-machine dialog. Each
 * call to Talking is one talk step. When the dialog box has finished a line, Talking advances
 * m_currentState through the first-meeting lines, a price offer and a yes/no choice, then a
 * refusal, a too-poor line or the purchase lines. It then dispatches to the handler for that
 * state. Reaching the end of the purchase lines calls OwnerInteractionWithNpc on the hero. On the
 * master client, Interaction calls BuyItem, which charges the price, raises PriceIndex, saves it
 * to the profile and rolls a weighted drop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class CattinessMerchantNpcFunction : NpcFunction
    {
        /// <summary>
        /// The states of one conversation. Talking moves between them only after the dialog box
        /// reports that a line has finished.
        /// </summary>
        private enum TalkingState
        {
            FirstMeetTalk = 0,
            ChoiceTalk = 1,
            NotEnoughMoneyTalk = 2,
            BuyItemTalk = 3,
            RefuseTalk = 4,
            EndTalk = 5
        }
        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        /// <summary>
        /// The next line to show from m_firstMeetDialog; it goes back to 0 when a talk is
        /// interrupted before the last line.
        /// </summary>
        private int m_firstMeetIndex;
        public List<DictionaryOfGameLanguageAndString> m_buyItemDialog;
        private int m_buyItemIndex;
        public DictionaryOfGameLanguageAndString m_notEnoughMoneyDialog;
        public DictionaryOfGameLanguageAndString m_refuseDialog;
        public DictionaryOfGameLanguageAndString m_choiceDiaolog;
        public List<DictionaryOfGameLanguageAndString> m_selectionDialog;
        public GameObject choiceObj;

        /// <summary>
        /// Relative weights, not percentages. With the defaults the total is 170, so a potion drop
        /// has a 20/170 chance.
        /// </summary>
        public int drop_potion_prob = 20;
        public int drop_supply_prob = 20;
        public int drop_passive_common_prob = 30;
        public int drop_passive_treature_prob = 30;
        public int drop_equip_prob = 50;
        public int drop_active_props_prob = 20;
        /// <summary>
        /// Chooses which level rule the prop and equipment drop calls use; Start sets it for the
        /// current stage.
        /// </summary>
        private ConditionLevel item_condition = ConditionLevel.StageLevel;

        /// <summary>
        /// The price for each purchase index. Once PriceIndex passes the end, the last price
        /// repeats. GetPrice reads entries from it, so it needs at least one.
        /// </summary>
        public List<int> m_itemPriceList;
        /// <summary>
        /// A flat price that replaces everything else while the KindMerchant daily task check
        /// passes.
        /// </summary>
        public int itemKindPrice;
        /// <summary>
        /// The current choice: true highlights option 0 and false highlights option 1. It starts
        /// false, and EndTalking resets it to false.
        /// </summary>
        private bool m_confirm;
        /// <summary>
        /// Set once the price offer line has been shown or cut short; the next ChoiceTalk step then
        /// opens the choice box.
        /// </summary>
        private bool endChoiceDialog;
        /// <summary>
        /// True while the choice box is up. It gates HandleInput and the choice resolution in
        /// Talking.
        /// </summary>
        private bool isShowChoice;
        /// <summary>
        /// Marks that the offer line was started in this talk, so a finished box in ChoiceTalk
        /// counts as the end of the offer.
        /// </summary>
        private bool isHadChoiceDialog;
        private DialogBoxSelection dialogBoxSelection;
        private TalkingState m_currentState;
        /// <summary>
        /// The state EndTalking returns to. It starts as FirstMeetTalk and becomes ChoiceTalk once
        /// the first meeting ends, so later talks skip those lines.
        /// </summary>
        private TalkingState m_lastState;

        /// <summary>
        /// Returns the line for the current language and advances the index. Callers check
        /// IsEndFirstMeetDialog first, because the list indexer throws past the end.
        /// </summary>
        public string NextFirstMeetSentence()
        {
            return this.m_firstMeetDialog[this.m_firstMeetIndex++][GameSettingMgr.singleton.language];
        }

        public bool IsEndFirstMeetDialog()
        {
            if (this.m_firstMeetIndex >= this.m_firstMeetDialog.Count)
            {
                return true;
            }
            return false;
        }

        public bool IsHasFirstMeetDialog()
        {
            return this.m_firstMeetDialog.Count > 0;
        }

        /// <summary>
        /// Same pattern as NextFirstMeetSentence, but for the purchase lines.
        /// </summary>
        public string NextBuyItemSentence()
        {
            return this.m_buyItemDialog[this.m_buyItemIndex++][GameSettingMgr.singleton.language];
        }

        public bool IsEndBuyItemDialog()
        {
            if (this.m_buyItemIndex >= this.m_buyItemDialog.Count)
            {
                return true;
            }
            return false;
        }

        public bool IsHasBuyItemDialog()
        {
            return this.m_buyItemDialog.Count > 0;
        }
        public override void Awake()
        {
            base.Awake();
        }

        // Use this for initialization
        public override void Start()
        {
            base.Start();

            // On level_1, drops use the current-stage rule; on other levels they use the general
            // stage rule.
            if (ddSystem.stageCtrl.level == StageLevel.level_1)
            {
                item_condition = ConditionLevel.CurStageLevel;
            }
            else
            {
                item_condition = ConditionLevel.StageLevel;
            }

            // Without first-meeting lines, the conversation starts directly at the offer.
            if (!IsHasFirstMeetDialog())
            {
                m_currentState = TalkingState.ChoiceTalk;
            }

            if (transform.parent != null)
            {
                // Appends the parent name, level and stage index; for example, "Merchant" under
                // "Room" on level_1, stage 3, becomes "Merchant_Room_level_1_3". This name is the
                // key under which PriceIndex is saved and loaded.
                transform.name = transform.name + "_" + transform.parent.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" +
                    ddSystem.stageCtrl.stageIndex;
            }
            else
            {
                transform.name = transform.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex;
            }

            if (GameSettingMgr.singleton.isLoadProfile)
            {
                // Restores the number of earlier purchases from the loaded profile, so prices
                // resume where they stopped.
                PriceIndex = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
            }
        }

        public override bool Talking(bool isNeedTurn = false)
        {

            npc.m_isTalking = true;

            // Transitions happen only after the current line has finished. Each state advances at
            // most one step per call, because the checks that leave a state come before the ones
            // that enter it.
            if (this.npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
            {
                // Once the offer line has been shown and has finished, the next step opens the
                // choice box.
                if (this.m_currentState == TalkingState.ChoiceTalk && this.isHadChoiceDialog)
                {
                    this.endChoiceDialog = true;
                }
                if (this.m_currentState == TalkingState.RefuseTalk)
                {
                    this.m_lastState = TalkingState.ChoiceTalk;
                    this.m_currentState = TalkingState.EndTalk;
                }
                if (this.m_currentState == TalkingState.NotEnoughMoneyTalk)
                {
                    this.m_lastState = TalkingState.ChoiceTalk;
                    this.m_currentState = TalkingState.EndTalk;
                }
                // After the last purchase line, the index resets for the next purchase and the
                // hero is told to interact with this NPC.
                if (this.IsEndBuyItemDialog() && this.m_currentState == TalkingState.BuyItemTalk)
                {
                    this.m_buyItemIndex = 0;
                    this.m_currentState = TalkingState.EndTalk;
                    this.m_lastState = TalkingState.ChoiceTalk;
                    this.focus_hero.OwnerInteractionWithNpc();
                }
                if (this.m_currentState == TalkingState.ChoiceTalk && this.isShowChoice)
                {
                    this.HideChoiceDialog();
                    if (this.m_confirm)
                    {
                        // Money is checked here against the displayed price. BuyItem checks again
                        // on the master before charging.
                        if (this.ddSystem.bagMgr.GetBagSystem(this.focus_hero.NetId).GetMoney() < GetPrice(this.focus_hero))
                        {
                            this.m_currentState = TalkingState.NotEnoughMoneyTalk;
                        }
                        else
                        {
                            this.m_currentState = TalkingState.BuyItemTalk;
                        }
                    }
                    else
                    {
                        this.m_currentState = TalkingState.RefuseTalk;
                    }
                }
                if (this.IsEndFirstMeetDialog() && this.m_currentState == TalkingState.FirstMeetTalk)
                {
                    this.m_currentState = TalkingState.ChoiceTalk;
                    this.m_lastState = TalkingState.ChoiceTalk;
                }
            }


            switch (this.m_currentState)
            {
                case TalkingState.FirstMeetTalk:
                    this.FirstMeetTalking(isNeedTurn);
                    break;
                case TalkingState.ChoiceTalk:
                    this.ChoiceTalking(isNeedTurn);
                    break;
                case TalkingState.RefuseTalk:
                    this.RefuseTalking(isNeedTurn);
                    break;
                case TalkingState.BuyItemTalk:
                    this.BuyItemEndTalking(isNeedTurn);
                    break;
                case TalkingState.NotEnoughMoneyTalk:
                    this.NotEnoughMoneyTalking(isNeedTurn);
                    break;
                case TalkingState.EndTalk:
                    this.EndTalking();
                    break;
            }
            // Always returns true, so the caller treats every step as handled by the merchant.
            return true;
        }

        private void FirstMeetTalking(bool isNeedTurn = false)
        {
            // Shows the next line when the box is missing or idle. A call while a line is still
            // running calls EndTaking on the box instead of advancing.
            if (!this.IsEndFirstMeetDialog() || !this.npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    this.npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    this.npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    this.npc.dialogBox.EndTaking();
                }
            }
        }

        private void RefuseTalking(bool isNeedTurn = false)
        {
            // The first call shows the refusal. A call while it is still running ends it and moves
            // to EndTalk.
            if (this.npc.dialogBox.isTalkingEnd)
            {
                this.npc.Talking(this.m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                this.npc.dialogBox.EndTaking();
                this.m_currentState = TalkingState.EndTalk;
            }
        }

        private void NotEnoughMoneyTalking(bool isNeedTurn = false)
        {
            if (this.npc.dialogBox.isTalkingEnd)
            {
                this.npc.Talking(this.m_notEnoughMoneyDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                this.npc.dialogBox.EndTaking();
                this.m_currentState = TalkingState.EndTalk;
            }
        }

        private void BuyItemEndTalking(bool isNeedTurn = false)
        {
            // Same stepping as FirstMeetTalking, over the purchase lines.
            if (!this.IsEndBuyItemDialog() || !this.npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    this.npc.Talking(NextBuyItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    this.npc.Talking(NextBuyItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    this.npc.dialogBox.EndTaking();
                }
            }
        }

        private void ChoiceTalking(bool isNeedTurn = false)
        {
            // Runs in two phases: first the offer line with the price, then the selection box. A
            // call while the offer is still running ends the offer and marks it done.
            if (!this.endChoiceDialog)
            {
                this.isHadChoiceDialog = true;
                if (this.npc.dialogBox.isTalkingEnd)
                {
                    int price = GetPrice(this.focus_hero);
                    string priceText = price.ToString();
                    if (focus_hero.vip_card != null)
                    {
                        // With a VIP card, the price is shown in green with its cut. For example,
                        // a discount_percent of 80 appends "(-20%)".
                        priceText = "<color=green>" + price.ToString() + "(-" + (100 - focus_hero.vip_card.discount_percent) + "%)</color>";
                    }
                    // m_choiceDiaolog is a format string whose {0} receives the price text.
                    this.npc.Talking(string.Format(this.m_choiceDiaolog[GameSettingMgr.singleton.language], priceText),
                    false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    this.npc.dialogBox.EndTaking();
                    this.endChoiceDialog = true;
                }
            }
            else
            {
                this.endChoiceDialog = true;
                this.ShowChoiceDialog();
                this.isShowChoice = true;
            }
        }

        private void ShowChoiceDialog()
        {
            Vector3 screenPos;
            Vector3 position;


            // The prefab is loaded from Resources under "UI/" plus choiceObj's name and the
            // language, but only once. It is parented to the UI root and made the first sibling,
            // so later siblings draw over it.
            if (null == dialogBoxSelection)
            {
                //Instantiate choice

                string path = "UI/" + choiceObj.name + "_" + GameSettingMgr.singleton.language;
                GameObject copy = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;

                copy.transform.SetParent(UIMgr.Instance.transform);
                copy.transform.localScale = Vector3.one;
                copy.transform.localPosition = Vector3.zero;
                copy.transform.SetSiblingIndex(0);

                this.dialogBoxSelection = copy.GetComponent<DialogBoxSelection>();
            }

            this.dialogBoxSelection.SetText(0, this.m_selectionDialog[0][GameSettingMgr.singleton.language]);
            this.dialogBoxSelection.SetText(1, this.m_selectionDialog[1][GameSettingMgr.singleton.language]);
            this.SelectChange();
            // Converts the NPC tip's world position to screen space with the main camera, then
            // back to world space with the UI camera. This places the box over the NPC, and
            // zeroing z keeps it on the UI plane.
            screenPos = Camera.main.WorldToScreenPoint(this.npc.tip.position);
            position = UIMgr.Instance.uiCamera.ScreenToWorldPoint(screenPos);
            position.z = 0f;
            this.dialogBoxSelection.transform.position = position;
            base.npc.EndTalking();
        }

        private void SelectChange()
        {
            if (null != this.dialogBoxSelection)
            {
                if (this.m_confirm)
                {
                    this.dialogBoxSelection.ShowSelected(0, focus_hero.isUseJoystick);
                }
                else
                {
                    this.dialogBoxSelection.ShowSelected(1, focus_hero.isUseJoystick);
                }
            }
        }

        private void HideChoiceDialog()
        {
            if (this.dialogBoxSelection != null)
            {
                // Moves the box far away instead of destroying it, so ShowChoiceDialog can reuse
                // it; OnDestroy frees it.
                this.dialogBoxSelection.transform.localPosition = new Vector3(5000f, 5000f, 0f);
            }
        }

        public override void HandleInput(InputController.KeyType key)
        {
            switch (key)
            {
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    if (this.isShowChoice)
                    {
                        // With only two options, Left and Right both just flip the choice.
                        this.m_confirm = !this.m_confirm;
                        this.SelectChange();
                    }
                    break;
            }
        }

        private void OnDestroy()
        {
            if (this.dialogBoxSelection != null)
            {
                UnityEngine.Object.Destroy(this.dialogBoxSelection.gameObject);
            }
        }

        /// <summary>
        /// Clears the per-talk flags and returns to m_lastState. If a MonsterData sits on the same
        /// object, its Manual_Name is also recorded as killed through the manual data manager.
        /// </summary>
        public override void EndTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            this.isHadChoiceDialog = false;
            this.endChoiceDialog = false;
            this.isShowChoice = false;
            this.m_currentState = this.m_lastState;
            this.m_confirm = false;
            MonsterData monsterData = base.GetComponent<MonsterData>();
            if (monsterData != null)
            {
                ddSystem.manualDataMgr.AddKilledMonster(monsterData.Manual_Name);
            }
            HideChoiceDialog();
        }

        /// <summary>
        /// An unfinished first meeting restarts from its first line. An interrupt during EndTalk
        /// sets m_lastState to ChoiceTalk. The purchase lines always restart.
        /// </summary>
        public override void InterruptTalking()
        {
            base.InterruptTalking();
            if (!this.IsEndFirstMeetDialog())
            {
                this.m_firstMeetIndex = 0;
            }
            if (this.m_currentState == TalkingState.EndTalk)
            {
                this.m_lastState = TalkingState.ChoiceTalk;
            }
            this.m_buyItemIndex = 0;
            HideChoiceDialog();
        }

        protected override void Update()
        {
            base.Update();
        }

        public override void Interaction(int hero_id)
        {
            base.Interaction(hero_id);
            // Only the master client runs the sale.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            BuyItem(hero_id);
        }

        private void BuyItem(int hero_id)
        {
            // Repeats the master check, because this method charges money and spawns items.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Photon.Pun.PhotonView heroView = Photon.Pun.PhotonView.Find(hero_id);
            BagSystem bagSystem = this.ddSystem.bagMgr.GetBagSystem(hero_id);
            Hero hero = heroView.GetComponent<Hero>();
            int money = bagSystem.GetMoney();
            int price = GetPrice(hero);

            // Nothing happens when the hero cannot afford the price.
            if (price <= money)
            {
                if (hero.gold_tooth != null)
                {
                    // If current HP is above 10% of max HP (for example, above 20 for a max of
                    // 200) and the gold tooth allows a free NPC purchase, the price becomes 0 and
                    // the tooth's effect is applied.
                    int giveNum = (int)(hero.propertiesInspector.maxHp * 0.1f);
                    if ((hero.propertiesInspector.CurrentHp > giveNum) && hero.gold_tooth.CanFreeToGet_NPC())
                    {
                        price = 0;
                        hero.gold_tooth.TakeEffects();
                    }
                }
                // Charges the hero by sending the negated price to RpcAddMoney on the hero view's
                // owner.
                heroView.RPC("RpcAddMoney", heroView.Owner, new object[] {
                    -price,
                    true});
                // The price index rises on every purchase, free ones included, and is saved under
                // the name built in Start.
                PriceIndex++;
                this.ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, PriceIndex);
                int totalWeight = ((((this.drop_potion_prob + this.drop_supply_prob) + this.drop_passive_common_prob) + this.drop_passive_treature_prob) + this.drop_equip_prob) + this.drop_active_props_prob;
                // dropRoll is in [0, totalWeight), and each branch compares it with a running sum.
                // With the defaults, 0–19 gives a potion, 20–39 a supply, 40–69 a common prop,
                // 70–99 a treasure prop, 100–149 equipment and 150–169 an active prop.
                int dropRoll = UnityEngine.Random.Range(0, totalWeight);
                if (dropRoll < this.drop_potion_prob)
                {
                    this.ddSystem.itemDropSys.potion_dropSys.GetPotion(transform.position);
                }
                else if (dropRoll < (this.drop_potion_prob + this.drop_supply_prob))
                {
                    this.ddSystem.itemDropSys.supply_dropSys.GetSupply(base.transform.position);
                }
                else if (dropRoll < ((this.drop_potion_prob + this.drop_supply_prob) + this.drop_passive_common_prob))
                {
                    this.ddSystem.itemDropSys.props_dropSys.GetCommonProps(base.transform.position, item_condition);
                }
                else if (dropRoll < (((this.drop_potion_prob + this.drop_supply_prob) + this.drop_passive_common_prob) + this.drop_passive_treature_prob))
                {
                    this.ddSystem.itemDropSys.props_dropSys.GetTreasureProps(base.transform.position, item_condition);
                }
                else if (dropRoll < ((((this.drop_potion_prob + this.drop_supply_prob) + this.drop_passive_common_prob) + this.drop_passive_treature_prob) + this.drop_equip_prob))
                {
                    this.ddSystem.itemDropSys.equip_dropSys.GetAllEquipment(base.transform.position, item_condition);
                }
                else
                {
                    this.ddSystem.itemDropSys.props_dropSys.GetActProps(base.transform.position);
                }
                UnityEngine.Random.Range(0, 10);
            }
        }

        private int GetPrice(Hero buyer)
        {
            // The KindMerchant price overrides everything, including the VIP discount. Otherwise
            // the entry at PriceIndex is clamped to the last one and then discounted; for example,
            // {10, 20, 40} with PriceIndex 5 gives 40.
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.KindMerchant))
            {
                return this.itemKindPrice;
            }
            int price;
            if (PriceIndex >= m_itemPriceList.Count)
            {
                price = m_itemPriceList[m_itemPriceList.Count - 1];
            }
            else
            {
                price = m_itemPriceList[PriceIndex];
            }
            if (buyer != null && buyer.vip_card != null)
            {
                price = buyer.vip_card.Discount(price);
            }
            return price;
        }
    }

}
