/*
 * Runs an in-stage merchant NPC that sells a weapon drop, together with the shared NPC speech,
 * cage-release and animation behaviour it relies on. Each press of Talking advances a state
 * machine: opening lines, a price prompt, a two-option selection box, then a buy, refuse or
 * not-enough-money line, and finally EndTalking, which resets the flags and restores the
 * remembered state. The purchase itself runs in Interaction on the master client. There it charges
 * the buyer by RPC, raises PriceIndex and saves it to the profile under the NPC's stage-unique
 * name. Npc owns the lazily created speech box, and NpcAnim cross-fades the talking and idle
 * animator states.
 */
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Voice.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Solvenex
{
    public class MysteriousSmithNpcFunction : NpcFunction
    {
        /// <summary>
        /// Stages of one conversation with the merchant. Talking moves between them only after the
        /// speech box reports that its text has finished.
        /// </summary>
        private enum TalkingState
        {
            FirstMeetTalk,
            ChoiceTalk,
            NotEnoughMoneyTalk,
            BuyItemTalk,
            RefuseTalk,
            EndTalk
        }
        /// <summary>
        /// Opening lines, played once in order through m_firstMeetIndex. Each entry maps a game
        /// language to its text.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        private int m_firstMeetIndex;
        public List<DictionaryOfGameLanguageAndString> m_buyItemDialog;
        private int m_buyItemIndex;
        public DictionaryOfGameLanguageAndString m_notEnoughMoneyDialog;
        public DictionaryOfGameLanguageAndString m_refuseDialog;
        /// <summary>
        /// Price prompt, passed to string.Format with the price text as argument 0.
        /// </summary>
        public DictionaryOfGameLanguageAndString m_choiceDiaolog;
        /// <summary>
        /// Labels for the selection box. Entry 0 is the confirm option and entry 1 is the refuse
        /// option, so at least two entries are required.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> m_selectionDialog;
        public GameObject choiceObj;
        private bool m_confirm;
        private bool endChoiceDialog;
        private bool isShowChoice;
        private bool isHadChoiceDialog;
        private DialogBoxSelection dialogBoxSelection;
        /// <summary>
        /// m_lastState is the state EndTalking restores. After the opening lines it is ChoiceTalk,
        /// so later conversations skip straight to the price prompt.
        /// </summary>
        private TalkingState m_currentState;
        private TalkingState m_lastState;
        public int priceBase = 10;
        public int priceUpBase = 5;
        /// <summary>
        /// Returns the current opening line in the active language and advances the index. It has
        /// no bounds check: callers must test IsEndFirstMeetDialog first, or the List indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string NextFirstMeetSentence()
        {
            return m_firstMeetDialog[m_firstMeetIndex++][GameSettingMgr.singleton.language];
        }
		public bool IsEndFirstMeetDialog()
		{
			if (m_firstMeetIndex >= m_firstMeetDialog.Count)
			{
				return true;
			}
			return false;
		}
		
		public bool IsHasFirstMeetDialog()
		{
			return m_firstMeetDialog.Count > 0;
		}

        /// <summary>
        /// Same pattern as NextFirstMeetSentence, applied to the purchase lines. InterruptTalking
        /// and the end of a purchase reset m_buyItemIndex to 0.
        /// </summary>
        public string NextBuyItemSentence()
        {
            return m_buyItemDialog[m_buyItemIndex++][GameSettingMgr.singleton.language];
        }

		public bool IsEndBuyItemDialog()
		{
			if (m_buyItemIndex >= m_buyItemDialog.Count)
			{
				return true;
			}
			return false;
		}
		
		public bool IsHasBuyItemDialog()
		{
			return m_buyItemDialog.Count > 0;
		}
		public override void Awake()
        {
            base.Awake();
        }
        public override void Start()
        {
            base.Start();
            // When the WeaponMaster daily-task check passes, the NPC is lifted 1000 units along
            // local y.
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.WeaponMaster))
            {
                Vector3 localPosition = base.transform.localPosition;
                localPosition.y += 1000f;
                base.transform.localPosition = localPosition;
            }
            // With no opening lines configured, the conversation begins directly at the price
            // prompt.
            if (!IsHasFirstMeetDialog())
            {
                m_currentState = TalkingState.ChoiceTalk;
            }
            // The name gets a suffix of the parent name (if any), the stage level and the stage
            // index. This makes it a per-stage key for the saved price index, so the rename must
            // happen before the profile lookup below.
            if (base.transform.parent != null)
            {
                base.transform.name = base.transform.name + "_" + base.transform.parent.name + "_" + ddSystem.stageCtrl.level + "_" + ddSystem.stageCtrl.stageIndex;
            }
            else
            {
                base.transform.name = base.transform.name + "_" + ddSystem.stageCtrl.level + "_" + ddSystem.stageCtrl.stageIndex;
            }
            if (GameSettingMgr.singleton.isLoadProfile)
            {
                // Restores how many purchases were already made here, which raises the price
                // through GetPrice.
                PriceIndex = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(base.transform.name);
            }
        }
        /// <summary>
        /// Called once per talk input. When the speech box has finished its text, the first block
        /// decides the next state in order: choice prompt done, refuse or not-enough-money line
        /// done, purchase lines done, selection made, opening lines done. The switch then runs that
        /// state's handler. It always returns true.
        /// </summary>
        public override bool Talking(bool isNeedTurn = false)
        {
            npc.m_isTalking = true;
            if (null != npc.dialogBox && npc.dialogBox.isTalkingEnd)
            {
                // The prompt has already been shown, so the next ChoiceTalking call opens the
                // selection box instead of repeating the prompt.
                if (m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog && m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog)
                {
                    endChoiceDialog = true;
                }
                if (m_currentState == TalkingState.RefuseTalk)
                {
                    m_lastState = TalkingState.ChoiceTalk;
                    m_currentState = TalkingState.EndTalk;
                }
                if (m_currentState == TalkingState.NotEnoughMoneyTalk)
                {
                    m_lastState = TalkingState.ChoiceTalk;
                    m_currentState = TalkingState.EndTalk;
                }
                // The sale is triggered only after the whole purchase dialog has played, through
                // the hero's OwnerInteractionWithNpc. m_lastState is set back to ChoiceTalk for
                // the next visit.
                if (IsEndBuyItemDialog() && m_currentState == TalkingState.BuyItemTalk)
                {
                    m_buyItemIndex = 0;
                    m_currentState = TalkingState.EndTalk;
                    m_lastState = TalkingState.ChoiceTalk;
                    focus_hero.OwnerInteractionWithNpc();
                }
                // The selection box is open, so this input confirms the highlighted option. The
                // money check here only picks which line to show; the charge happens in
                // Interaction.
                if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
                {
                    HideChoiceDialog();
                    if (m_confirm)
                    {
                        int money = ddSystem.bagMgr.GetBagSystem(focus_hero.NetId).GetMoney();
                        if (money < GetPrice(focus_hero))
                        {
                            m_currentState = TalkingState.NotEnoughMoneyTalk;
                        }
                        else
                        {
                            m_currentState = TalkingState.BuyItemTalk;
                        }
                    }
                    else
                    {
                        m_currentState = TalkingState.RefuseTalk;
                    }
                }
                // After the last opening line, both the current and the remembered state move to
                // ChoiceTalk, so the opening is never replayed unless InterruptTalking resets it.
                if (IsEndFirstMeetDialog() && m_currentState == TalkingState.FirstMeetTalk)
                {
                    m_currentState = TalkingState.ChoiceTalk;
                    m_lastState = TalkingState.ChoiceTalk;
                }
            }
            switch (m_currentState)
            {
                case TalkingState.FirstMeetTalk:
                    FirstMeetTalking(isNeedTurn);
                    break;
                case TalkingState.ChoiceTalk:
                    ChoiceTalking(isNeedTurn);
                    break;
                case TalkingState.RefuseTalk:
                    RefuseTalking(isNeedTurn);
                    break;
                case TalkingState.BuyItemTalk:
                    BuyItemTalking(isNeedTurn);
                    break;
                case TalkingState.NotEnoughMoneyTalk:
                    NotEnoughMoneyTalking(isNeedTurn);
                    break;
                case TalkingState.EndTalk:
                    EndTalking();
                    break;
            }
            return true;
        }
        /// <summary>
        /// Shows the next opening line once the box has finished its current text. While the box is
        /// still writing, it calls EndTaking instead, so an input during typing does not skip a
        /// sentence.
        /// </summary>
        private void FirstMeetTalking(bool isNeedTurn = false)
        {
            if (!IsEndFirstMeetDialog() || !npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
        }

        /// <summary>
        /// The first call shows the refuse line. A call made while that text is still running ends
        /// the box and jumps to EndTalk. Talking's finished-text check normally moves this state to
        /// EndTalk before that happens.
        /// </summary>
        private void RefuseTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                return;
            }
            npc.dialogBox.EndTaking();
            m_currentState = TalkingState.EndTalk;
        }
        private void NotEnoughMoneyTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_notEnoughMoneyDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                return;
            }
            npc.dialogBox.EndTaking();
            m_currentState = TalkingState.EndTalk;
        }
        /// <summary>
        /// Mirrors FirstMeetTalking for the purchase lines.
        /// </summary>
        private void BuyItemTalking(bool isNeedTurn = false)
        {
            if (!IsEndBuyItemDialog() || !npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextBuyItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextBuyItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
        }
        /// <summary>
        /// The first pass shows the prompt with the price. If the box is still writing, it finishes
        /// it and marks the prompt as done. The next pass opens the selection box and sets
        /// isShowChoice, which Talking and HandleInput use to treat inputs as a choice.
        /// </summary>
        private void ChoiceTalking(bool isNeedTurn = false)
        {
            if (!endChoiceDialog)
            {
                isHadChoiceDialog = true;
                if (null == npc.dialogBox || npc.dialogBox.isTalkingEnd)
                {
                    int price = GetPrice(focus_hero);
                    string text = price.ToString();
                    if (focus_hero.vip_card != null)
                    {
                        // GetPrice has already applied the card, so the number is the discounted
                        // price. The label shows the reduction, for example discount_percent 80
                        // gives "(-20%)" in green.
                        text = "<color=green>" + price + "(-" + (100 - focus_hero.vip_card.discount_percent) + "%)</color>";
                    }
                    npc.Talking(string.Format(m_choiceDiaolog[GameSettingMgr.singleton.language], text), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                    endChoiceDialog = true;
                }
            }
            else
            {
                endChoiceDialog = true;
                ShowChoiceDialog();
                isShowChoice = true;
            }
        }
        /// <summary>
        /// Loads "UI/&lt;choiceObj name&gt;_&lt;language&gt;" only on first use. Later calls reuse
        /// the same instance, which HideChoiceDialog only moves away.
        /// </summary>
        private void ShowChoiceDialog()
        {
            if (null == dialogBoxSelection)
            {
                GameObject selectionObj = UnityEngine.Object.Instantiate(Resources.Load("UI/" + choiceObj.name + "_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                selectionObj.transform.SetParent(UIMgr.Instance.transform);
                selectionObj.transform.localScale = Vector3.one;
                selectionObj.transform.localPosition = Vector3.zero;
                // Makes the box the first child of the UI manager transform, so later siblings
                // draw over it.
                selectionObj.transform.SetSiblingIndex(0);
                dialogBoxSelection = selectionObj.GetComponent<DialogBoxSelection>();
            }
            dialogBoxSelection.SetText(0, m_selectionDialog[0][GameSettingMgr.singleton.language]);
            dialogBoxSelection.SetText(1, m_selectionDialog[1][GameSettingMgr.singleton.language]);
            SelectChange();
            // Converts the NPC's tip point from world to screen space with the main camera, then
            // back into the UI camera's world space. z is flattened to 0.
            Vector3 position = Camera.main.WorldToScreenPoint(npc.tip.position);
            Vector3 uiPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(position);
            uiPos.z = 0f;
            dialogBoxSelection.transform.position = uiPos;
            // Hides the NPC's speech box while the selection is open.
            npc.EndTalking();
        }
        /// <summary>
        /// Highlights option 0 when m_confirm is true and option 1 otherwise. EndTalking clears
        /// m_confirm, so refuse is highlighted each time the box opens.
        /// </summary>
        private void SelectChange()
        {
            if (null != dialogBoxSelection)
            {
                if (m_confirm)
                {
                    dialogBoxSelection.ShowSelected(0, focus_hero.isUseJoystick);
                }
                else
                {
                    dialogBoxSelection.ShowSelected(1, focus_hero.isUseJoystick);
                }
            }
        }
        /// <summary>
        /// Moves the box to a far local position instead of disabling or destroying it.
        /// </summary>
        private void HideChoiceDialog()
        {
            if (dialogBoxSelection != null)
            {
                dialogBoxSelection.transform.localPosition = new Vector3(5000f, 5000f, 0f);
            }
        }
        public override void HandleInput(InputController.KeyType key)
        {
            switch (key)
            {
                // With only two options, Up and Down both toggle between them. Inputs are ignored
                // until the selection box is shown.
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                    if (isShowChoice)
                    {
                        m_confirm = !m_confirm;
                        SelectChange();
                    }
                    break;
            }
        }
        /// <summary>
        /// The selection box is parented to the UI manager, not to this NPC, so it is destroyed
        /// explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            if (dialogBoxSelection != null)
            {
                UnityEngine.Object.Destroy(dialogBoxSelection.gameObject);
            }
        }
        /// <summary>
        /// Closes the conversation: clears the choice flags, restores m_lastState as the next
        /// starting state and hides the selection box. If a MonsterData component is present, it
        /// also records its Manual_Name with the manual data manager.
        /// </summary>
        public override void EndTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            isHadChoiceDialog = false;
            endChoiceDialog = false;
            isShowChoice = false;
            m_currentState = m_lastState;
            m_confirm = false;
            HideChoiceDialog();

            MonsterData monster_data = GetComponent<MonsterData>();
            if (monster_data != null)
            {
                ddSystem.manualDataMgr.AddKilledMonster(monster_data.Manual_Name);
            }
        }
        /// <summary>
        /// Called when the talk is broken off. Unfinished opening lines restart from the first one,
        /// purchase lines always restart, and a conversation that had reached EndTalk resumes at
        /// the price prompt.
        /// </summary>
        public override void InterruptTalking()
        {
            base.InterruptTalking();
            if (!IsEndFirstMeetDialog())
            {
                m_firstMeetIndex = 0;
            }
            if (m_currentState == TalkingState.EndTalk)
            {
                m_lastState = TalkingState.ChoiceTalk;
            }
            m_buyItemIndex = 0;
            HideChoiceDialog();
        }
        /// <summary>
        /// The base behaviour runs on every client, but the sale runs only on the master client,
        /// which looks up the buyer through its PhotonView id.
        /// </summary>
        public override void Interaction(int hero_id)
        {
            base.Interaction(hero_id);
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Hero buyer = PhotonView.Find(hero_id).GetComponent<Hero>();
            int money = ddSystem.bagMgr.GetBagSystem(buyer.NetId).GetMoney();
            int price = GetPrice(buyer);
            if (price <= money)
            {
                // A gold tooth can make the item free when the buyer's current HP is above 10% of
                // max HP. For example, maxHp 95 gives minHp (int)9.5 = 9, so 10 HP or more
                // qualifies if CanFreeToGet_NPC allows it.
                if (buyer.gold_tooth != null)
                {
                    int minHp = (int)((float)buyer.propertiesInspector.maxHp * 0.1f);
                    if (buyer.propertiesInspector.CurrentHp > minHp && buyer.gold_tooth.CanFreeToGet_NPC())
                    {
                        price = 0;
                        buyer.gold_tooth.TakeEffects();
                    }
                }
                // The negative amount is sent to the buyer's owning client to subtract the price.
                // The next price step is then saved under this NPC's stage-unique name, and a
                // weapon is dropped at the NPC's position.
                buyer.photonView.RPC("RpcAddMoney", buyer.photonView.Owner, -price, true);
				PriceIndex = PriceIndex + 1;
				ddSystem.profileMgr.profileHolder.SetCurStageNPC(base.transform.name, PriceIndex);
                ddSystem.itemDropSys.equip_dropSys.GetEquipment(Equipment.EquipType.WEAPON, base.transform.position, ConditionLevel.StageLevel);
                int num3 = UnityEngine.Random.Range(0, 10);
            }
        }
        /// <summary>
        /// price = priceBase × (level + 1) + PriceIndex × priceBase × level. For example, priceBase
        /// 10, level 2 and PriceIndex 1 give 30 + 20 = 50. At level 0 the price stays at priceBase
        /// however many purchases were made.
        /// </summary>
        private int GetPrice(Hero buyer)
        {
            int stageLevel = (int)ddSystem.stageCtrl.level;
            int price = priceBase * (stageLevel + 1) + PriceIndex * priceBase * stageLevel;
            // The buying hero's VIP card, if any, discounts the price.
            if (buyer != null && buyer.vip_card != null)
            {
                price = buyer.vip_card.Discount(price);
            }
            return price;
        }
    }
    /// <summary>
    /// Base NPC component: plays a default dialog, owns the speech box and tip objects, and unlocks
    /// movement components once the NPC is not caged.
    /// </summary>
    public class Npc : MonoBehaviourPun
    {
        public string Name;
        public Entity entity
        {
            get;
            protected set;
        }
        public float MoveSpeed
        {
            get;
            protected set;
        }
        protected NpcAnim npcAnim;
        protected HumanAppearance appearance;
        protected DDSystem ddSystem;
        public List<DictionaryOfGameLanguageAndString> m_defaultDialog;
        private int m_currentDialogIndex;
        [NonSerialized]
        public GameObject tipBox;
        [HideInInspector]
        public DialogBox dialogBox;
        [HideInInspector]
        public Transform tip;
        [NonSerialized]
        public bool m_isTalking;
        public CageCanBeAtk cage_obj;

        private NpcFunction npcFunction;
        /// <summary>
        /// Returns an empty string when the dialog has ended or when the current entry lacks the
        /// active language. In the second case the index does not advance. The string overload of
        /// Talking ignores empty text.
        /// </summary>
        public string NextSentence()
        {
            if (IsEndDialog())
            {
                return "";
            }
            if (!m_defaultDialog[m_currentDialogIndex].ContainsKey(GameSettingMgr.singleton.language))
            {
                return "";
            }
            return m_defaultDialog[m_currentDialogIndex++][GameSettingMgr.singleton.language];
        }
        public bool IsEndDialog()
        {
            if (m_currentDialogIndex >= m_defaultDialog.Count)
            {
                return true;
            }
            return false;
        }
        public bool IsHasDialog()
        {
            return m_defaultDialog.Count > 0;
        }
        public virtual void Awake()
        {
            entity = GetComponent<Entity>();
            npcFunction = GetComponent<NpcFunction>();
            npcAnim = GetComponent<NpcAnim>();
            appearance = GetComponent<HumanAppearance>();
        }
        /// <summary>
        /// The tip is the child "noumenon/dialogBox" and is the anchor for speech and selection
        /// boxes. ddSystem comes from the scene object named "system" and stays null if that object
        /// is absent.
        /// </summary>
        protected virtual void Start()
        {
            tip = base.transform.Find("noumenon/dialogBox");
            GameObject systemObj = GameObject.Find("system");
            if (systemObj != null)
            {
                ddSystem = systemObj.GetComponent<DDSystem>();
            }
            MoveSpeed = 1f;
            StartCoroutine(ReleaseNpcCageEmpty());
        }
        /// <summary>
        /// After a 4-second wait, an NPC whose name lacks "npc_ceil_" and which has no cage enables
        /// its detection child and its movement components, and stops FightingKnightAI.
        /// </summary>
        private IEnumerator ReleaseNpcCageEmpty()
        {
            yield return new WaitForSeconds(4f);
            if (!name.Contains("npc_ceil_") && cage_obj == null)
            {
                Transform detection = base.transform.Find("detection");
                if (detection != null)
                {
                    detection.gameObject.SetActive(true);
                }
                NpcMoveAI npcMoveAI = GetComponent<NpcMoveAI>();
                if (npcMoveAI != null)
                {
                    npcMoveAI.enabled = true;
                }
                NpcFrightenedMove npcFrightenedMove = GetComponent<NpcFrightenedMove>();
                if (npcFrightenedMove != null)
                {
                    npcFrightenedMove.enabled = true;
                }
                FightingKnightAI fightingKnightAI = GetComponent<FightingKnightAI>();
                if (fightingKnightAI != null)
                {
                    fightingKnightAI.StopAI();
                }
            }
        }

        /// <summary>
        /// When the NPC is mirrored by a negative x scale, the 180° y rotation and the z scale of
        /// -1 together cancel the inherited flip. This keeps the tip box from showing mirrored.
        /// </summary>
        private void LateUpdate()
        {
            if (null != tipBox)
            {
                if (base.transform.localScale.x < 0f)
                {
                    Vector3 localScale = tipBox.transform.localScale;
                    localScale.z = -1f;
                    tipBox.transform.localScale = localScale;
                    tipBox.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
                }
                else
                {
                    Vector3 localScale = tipBox.transform.localScale;
                    localScale.z = 1f;
                    tipBox.transform.localScale = localScale;
                    tipBox.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                }
            }
        }
        /// <summary>
        /// Default conversation. Once all lines are shown and the last has finished, it resets the
        /// index and hands off to the NpcFunction's EndTalking. Otherwise it shows the next line,
        /// or finishes the text still being written.
        /// </summary>
        public void Talking(bool isNeedTurn = false)
        {
            if (IsHasDialog())
            {
                if (IsEndDialog() && dialogBox.isTalkingEnd)
                {
                    m_currentDialogIndex = 0;
                    m_isTalking = false;
                    npcFunction.EndTalking();
                }
                else
                {
                    m_isTalking = true;
                    if (null == dialogBox)
                    {
                        Talking(NextSentence(), false, npcFunction.focus_hero.isUseJoystick, isNeedTurn);
                    }
                    else
                    {
                        if (dialogBox.isTalkingEnd)
                        {
                            Talking(NextSentence(), false, npcFunction.focus_hero.isUseJoystick, isNeedTurn);
                        }
                        else
                        {
                            dialogBox.EndTaking();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The tip object is created once, placed at local z -1 under the tip, and its sprites on
        /// the "Entity" sorting layer take the tip sprite's sorting order. The tip must therefore
        /// carry a SpriteRenderer.
        /// </summary>
        public void AddTipObj(GameObject obj)
        {
            if (null == tipBox)
            {
                tipBox = UnityEngine.Object.Instantiate(obj);
                tipBox.transform.parent = tip.transform;
                Vector3 localPosition = new Vector3(0f, 0f, -1f);
                tipBox.transform.localPosition = localPosition;
                SpriteRenderer[] componentsInChildren = tipBox.GetComponentsInChildren<SpriteRenderer>();
                int entityLayerId = SortingLayer.NameToID("Entity");
                int sortingOrder = tip.GetComponent<SpriteRenderer>().sortingOrder;
                foreach (SpriteRenderer spriteRenderer in componentsInChildren)
                {
                    if (spriteRenderer.sortingLayerID == entityLayerId)
                    {
                        spriteRenderer.sortingOrder = sortingOrder;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the weapon and gives this NPC its own instantiated copy of the EMPTY_HAND
        /// override controller from the action manager.
        /// </summary>
        public void EmptyHand()
        {
            appearance.changeWeapon(null, null);
            UnityEngine.AnimatorOverrideController ovrdCtrl = UnityEngine.Object.Instantiate(ddSystem.actionMgr.transform.Find("EMPTY_HAND").GetComponent<CategoryInfo>().ovrdCtrl);
            GetComponent<Animator>().runtimeAnimatorController = ovrdCtrl;
        }
        [OPS.Obfuscator.Attribute.DoNotRename]
        public void DestorySelf()
        {
            entity.DestorySelf();
        }
        /// <summary>
        /// Null or empty content does nothing. The speech box is built on first use from
        /// "UI/DialogBox_&lt;language&gt;" under the dialog layer. Its index follows the first
        /// child SpriteRenderer's sorting order.
        /// </summary>
        public void Talking(string content, bool isNeedHide = true, bool isUseJoystick = false, bool isNeedTurn = false)
        {
            if (content != null && !content.Equals(""))
            {
                if (npcAnim != null)
                {
                    npcAnim.talking();
                }
                if (dialogBox == null)
                {
                    string languageName = GameSettingMgr.singleton.language.ToString();
                    GameObject dialogBoxObj = UnityEngine.Object.Instantiate((GameObject)UnityEngine.Resources.Load("UI/DialogBox_" + languageName));
                    dialogBoxObj.transform.SetParent(UIMgr.Instance.dialog_layer);
                    dialogBoxObj.transform.name = dialogBoxObj.transform.name.Replace("(Clone)", "");
                    dialogBoxObj.transform.localScale = Vector3.one;
                    dialogBox = dialogBoxObj.GetComponent<DialogBox>();
                }
                dialogBox.index = base.transform.GetComponentInChildren<SpriteRenderer>().sortingOrder;
                dialogBox.ShowContent(tip, content, isNeedHide, isUseJoystick, isNeedTurn);
            }
        }
        /// <summary>
        /// Hides the speech box, returns the animation to idle and rewinds the default dialog.
        /// </summary>
        public void EndTalking()
        {
            if (null != dialogBox)
            {
                dialogBox.HideDialog();
            }
            if (npcAnim != null)
            {
                npcAnim.EndTalking();
            }

            m_currentDialogIndex = 0;
        }
        /// <summary>
        /// Breaks the assigned cage; without one it only logs an error.
        /// </summary>
        [PunRPC]
        private void RpcReleaseNpc()
        {
            if (cage_obj != null)
            {
                cage_obj.Break();
                return;
            }
            Debug.LogError(base.name + " cage is null");
        }
    }
    /// <summary>
    /// Drives the NPC animator's base layer. The 0.1 constant is used as the cross-fade duration.
    /// </summary>
    public class NpcAnim : MonoBehaviour
    {
        private Animator animator;
        private Npc npc;
        [NonSerialized]
        public AnimatorStateInfo cur_stateInfo;
        private float canSetSyncState_timer;
        private const float canSetSyncState_trigger = 0.1f;
        private int hash_idle;
        private int hash_move;
        private int hash_run;
        private int hash_talking;
        private int hash_afraid;
        /// <summary>
        /// Uses an Animator on this object, falling back to one on a parent.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
            if (null == animator)
            {
                animator = GetComponentInParent<Animator>();
            }
            npc = GetComponent<Npc>();
        }
        private void Start()
        {
            hash_idle = Animator.StringToHash("Base Layer.idle");
            hash_move = Animator.StringToHash("Base Layer.move");
            hash_run = Animator.StringToHash("Base Layer.run");
            hash_talking = Animator.StringToHash("Base Layer.talking");
            hash_afraid = Animator.StringToHash("Base Layer.afraid");
        }
        private void Update()
        {
            UpdateCurrentStateInfo();
        }

        /// <summary>
        /// Returns to idle only from the move state and not mid-transition, so other states such as
        /// talking are left alone.
        /// </summary>
        public void idle()
        {
            if (!animator.IsInTransition(0) && animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.move"))
            {
                animator.CrossFade("idle", canSetSyncState_trigger);
            }
        }
        /// <summary>
        /// Starts moving from idle. It returns true only once the move state is active, so callers
        /// poll it until movement begins.
        /// </summary>
        public bool move()
        {
            if (animator.IsInTransition(0))
            {
                return false;
            }
            AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))
            {
                animator.CrossFade("move", canSetSyncState_trigger);
            }
            if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.move"))
            {
                return true;
            }
            return false;
        }
        public void talking()
        {
            animator.CrossFade("talking", canSetSyncState_trigger);
        }
        public void EndTalking()
        {
            animator.CrossFade("idle", canSetSyncState_trigger);
        }
        protected void UpdateCurrentStateInfo()
        {
            cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        }
        /// <summary>
        /// cur_stateInfo is refreshed each Update. The next state is also checked, so a transition
        /// into afraid already counts. hash_afraid is 0 until Start has run.
        /// </summary>
        public bool IsAfraid()
        {
            AnimatorStateInfo nextAnimatorStateInfo = animator.GetNextAnimatorStateInfo(0);
            if ((cur_stateInfo.fullPathHash == hash_afraid) || (nextAnimatorStateInfo.fullPathHash == hash_afraid))
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// HumanAppearance subtype with two Inspector toggles that default to true.
    /// </summary>
    public class NpcAppearance : HumanAppearance
    {
        private int npc_seed;
        public bool random_helmet = true;
        public bool random_clothes = true;
    }
}
