/*
 * Sells weapon enchantments through a talk state machine that moves on with each Talking call:
 * first-meet lines, a prompt showing the current price, a two-option selection box, then a refuse,
 * not-enough-money or enchant-result line. A yes that passes the local money check calls the
 * hero's OwnerInteractionWithNpc. Separately, Interaction lets only the master client charge the
 * hero, advance and save the price step, and broadcast RpcEnchantEquip. That RPC enchants the
 * weapon on the owner's client and switches the talk to its result line. The price is read from
 * m_priceList at PriceIndex, clamped to the last entry and discounted by a VIP card.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// 负责各种武器附魔的NPC
    /// </summary>
    public class EquipEnchantingNpcFuntion : NpcFunction
    {
        public System.Collections.Generic.List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        /// <summary>
        /// Next first-meet line. NextFirstMeetSentence post-increments it, and InterruptTalking
        /// rewinds it to 0 if not every line was shown.
        /// </summary>
        int m_firstMeetIndex;
        public DictionaryOfGameLanguageAndString m_notEnoughMoneyDialog;
        public DictionaryOfGameLanguageAndString m_refuseDialog;
        public DictionaryOfGameLanguageAndString m_enchantDiaolog;
        public DictionaryOfGameLanguageAndString m_enchantEndDialog;
        public List<DictionaryOfGameLanguageAndString> m_selectionDialog;
        public GameObject choiceObj;
        /// <summary>
        /// Price steps by purchase count; PriceIndex selects the entry, and any index past the end
        /// reuses the last one.
        /// </summary>
        public List<int> m_priceList;
        bool endChoiceDialog = false;
        bool isShowChoice = false;
        bool isHadChoiceDialog = false;
        /// <summary>
        /// Current pick in the selection box, with true meaning the first option. It starts false
        /// and EndTalking resets it, so each box opens on the second option.
        /// </summary>
        bool m_confirm = false;
        DialogBoxSelection dialogBoxSelection;

        enum TalkingState
        {
            FirstMeetTalk,
            ChoiceTalk,           //第二次对话，选项
            NotEnoughMoneyTalk,   //金币不足对话
            EnchantingTalk,       //附魔对话
            RefuseTalk,           //不承诺
            EndTalk,              //结束对话
            None,
        }

        TalkingState m_currentState;
        TalkingState m_lastState;


        public string NextFirstMeetSentence()
        {
            return m_firstMeetDialog[m_firstMeetIndex++][GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// 目前没有暂停交互对话的机制，所以这里用返回来简化
        /// </summary>
        /// <returns></returns>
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
        /// Runs on every client. The hero is found by its PhotonView id, and EnchantEquip then acts
        /// only where that hero is owned.
        /// </summary>
        [PunRPC]
        protected void RpcEnchantEquip(int playe_id)
        {
            Hero h = PhotonView.Find(playe_id).GetComponent<Hero>();
            EnchantEquip(h);
        }

        public override void Start()
        {
            base.Start();
            if (!IsHasFirstMeetDialog())
            {
                m_currentState = TalkingState.ChoiceTalk;
            }
            // The suffix of level and stage index, plus the parent name when there is one, gives
            // each placement its own name, and that name is the profile key for its price step.
            // For example, Npc under Room with level 2 and stage 3 becomes Npc_Room_2_3.
            if (transform.parent != null)
            {
                transform.name = transform.name + "_" + transform.parent.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            }
            else
            {
                transform.name = transform.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            }
            // With a loaded profile, the saved price step for this name is restored, so earlier
            // purchases still count.
            if (GameSettingMgr.singleton.isLoadProfile)
            {
                PriceIndex = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
            }
        }

        public override bool Talking(bool isNeedTurn = false)
        {
            // While the SuperBomber daily task is active, only the plain NPC speech runs and none
            // of the enchant dialog does.
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber))
            {
                npc.Talking(isNeedTurn);
                return true;
            }


            npc.m_isTalking = true;
            //检查是否已经在此次Talk下的文字
            if (npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
            {
                //如果在选择语句下一个回合则跳过选择
                if (m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog)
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

                if (m_currentState == TalkingState.EnchantingTalk)
                {
                    m_currentState = TalkingState.EndTalk;
                    m_lastState = TalkingState.ChoiceTalk;
                }

                //选项被选择
                if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
                {
                    HideChoiceDialog();
                    if (m_confirm)
                    {
                        // A local money check against the same price the prompt showed. With
                        // enough money the state becomes None, which the switch below does not
                        // handle, so nothing is spoken until EnchantEquip sets EnchantingTalk.
                        if (ddSystem.bagMgr.GetBagSystem(focus_hero.NetId).GetMoney() < GetPrice(focus_hero))
                        {
                            m_currentState = TalkingState.NotEnoughMoneyTalk;
                        }
                        else
                        {
                            m_currentState = TalkingState.None;
                            focus_hero.OwnerInteractionWithNpc();
                        }
                    }
                    else
                    {
                        m_currentState = TalkingState.RefuseTalk;
                    }
                }

                // Checked after the choice step. A finished first-meet sequence moves to the price
                // prompt in this same call, and later talks also start there.
                if (IsEndFirstMeetDialog())
                {
                    if (m_currentState == TalkingState.FirstMeetTalk)
                    {
                        m_currentState = TalkingState.ChoiceTalk;
                        m_lastState = TalkingState.ChoiceTalk;
                    }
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
                case TalkingState.EnchantingTalk:
                    EnchantingEndTalking(isNeedTurn);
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



        private void FirstMeetTalking(bool isNeedTurn = false)
        {
            // Speaks the next line when the box is absent or finished, and otherwise calls
            // EndTaking on the text showing. Once every line is out and the box has finished,
            // nothing happens. Unlike the challenge intro, a missing box does not rewind the
            // index.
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
        /// This and NotEnoughMoneyTalking speak their line once the box has finished. While text is
        /// still showing, it is ended and the state goes to EndTalk.
        /// </summary>
        private void RefuseTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }

        private void NotEnoughMoneyTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_notEnoughMoneyDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }

        /// <summary>
        /// The result line has a {0} slot, filled with the weapon's enchant attribute text, which
        /// is read after the enchant has been applied.
        /// </summary>
        private void EnchantingEndTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                string str = string.Format(m_enchantEndDialog[GameSettingMgr.singleton.language], focus_hero.Weapon.GetEnchantAttributeIntro());
                npc.Talking(str, false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }

        private void ChoiceTalking(bool isNeedTurn = false)
        {
            // The prompt is formatted with GetPrice for the focused hero, so it shows the
            // VIP-discounted current step. As in the challenge NPC, one pass speaks and the next
            // opens the box.
            if (!endChoiceDialog)
            {
                isHadChoiceDialog = true;
                if (null == npc.dialogBox || npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(string.Format(m_enchantDiaolog[GameSettingMgr.singleton.language], GetPrice(focus_hero)), false, focus_hero.isUseJoystick, isNeedTurn);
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
                //需要弹出选择窗口

                ShowChoiceDialog();
                isShowChoice = true;
            }
        }

        private void ShowChoiceDialog()
        {
            if (null == dialogBoxSelection)
            {
                // Built once from a per-language prefab named after choiceObj, under the UI
                // manager; m_selectionDialog needs at least two entries for the two option texts.
                GameObject selectionObj = GameObject.Instantiate(Resources.Load("UI/" + choiceObj.name + "_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                selectionObj.transform.SetParent(UIMgr.Instance.transform);
                selectionObj.transform.localScale = Vector3.one;
                selectionObj.transform.localPosition = Vector3.zero;
                selectionObj.transform.SetSiblingIndex(0);
                dialogBoxSelection = selectionObj.GetComponent<DialogBoxSelection>();
            }
            dialogBoxSelection.SetText(0, m_selectionDialog[0][GameSettingMgr.singleton.language]);
            dialogBoxSelection.SetText(1, m_selectionDialog[1][GameSettingMgr.singleton.language]);
            SelectChange();
            // Places the box at the NPC's tip. The tip's world position is projected to screen
            // space with the main camera, then back into the UI camera's world space, with z
            // flattened to 0.
            Vector3 pos = Camera.main.WorldToScreenPoint(npc.tip.position);
            Vector3 p = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);
            p.z = 0;
            dialogBoxSelection.transform.position = p;
            npc.EndTalking();
        }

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
        /// Only parks the box off-screen; it stays active, and isShowChoice is cleared by
        /// EndTalking, not here.
        /// </summary>
        private void HideChoiceDialog()
        {
            if (null != dialogBoxSelection)
            {
                dialogBoxSelection.transform.localPosition = new Vector3(5000, 5000, 0);
            }
        }

        public override void HandleInput(InputController.KeyType key)
        {
            switch (key)
            {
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

        private void OnDestroy()
        {
            if (dialogBoxSelection != null)
            {
                GameObject.Destroy(dialogBoxSelection.gameObject);
            }
        }

        public override void EndTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            isHadChoiceDialog = false;
            endChoiceDialog = false;
            isShowChoice = false;
            m_currentState = m_lastState;
            m_confirm = false;
            // If this NPC also carries MonsterData, each call records its manual name as a killed
            // monster.
            MonsterData monsterdata = this.GetComponent<MonsterData>();
            if (null != monsterdata)
            {
                ddSystem.manualDataMgr.AddKilledMonster(monsterdata.Manual_Name);
            }
            HideChoiceDialog();
        }

        /// <summary>
        /// An unfinished first-meet run restarts at its first line, and a cut-off at EndTalk makes
        /// the next talk start at ChoiceTalk.
        /// </summary>
        public override void InterruptTalking()
        {
            base.InterruptTalking();
            //对话检查
            if (!IsEndFirstMeetDialog())
            {
                m_firstMeetIndex = 0;
            }

            //如果中断的时候，正处于选择对话，无法进入到确认对话，那么等同于自行结束
            if (m_currentState == TalkingState.EndTalk)
            {
                m_lastState = TalkingState.ChoiceTalk;
            }
            HideChoiceDialog();
        }


        protected override void Update()
        {
            base.Update();
        }



        /// <summary>
        /// The base interaction runs on every client, but only the master client checks money and
        /// makes the sale.
        /// </summary>
        public override void Interaction(int hero_id)
        {
            base.Interaction(hero_id);
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            EnchantEquipCheck(hero_id);
        }

        private void EnchantEquipCheck(int hero_id)
        {
            Hero h = PhotonView.Find(hero_id).GetComponent<Hero>();
            int money = ddSystem.bagMgr.GetBagSystem(hero_id).GetMoney();
            int price = GetPrice(h);
            if (price <= money)
            {
                if (h.gold_tooth != null)
                {
                    // The gold tooth can make the purchase free only while current HP is above 10%
                    // of max HP, truncated. For example, max HP 95 gives a threshold of 9, so HP
                    // 10 qualifies and HP 9 does not.
                    int lowHpThreshold = (int)(h.propertiesInspector.maxHp * 0.1f);
                    if (h.propertiesInspector.CurrentHp > lowHpThreshold)
                    {
                        if (h.gold_tooth.CanFreeToGet_NPC())
                        {
                            price = 0;
                            h.gold_tooth.TakeEffects();
                        }
                    }
                }
                // The owner is sent a negative money change. The price step advances even on a
                // free purchase, and the new index is saved before the enchant is broadcast.
                h.photonView.RPC("RpcAddMoney", h.photonView.Owner, -price, true);
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, ++PriceIndex);
                photonView.RPC("RpcEnchantEquip", RpcTarget.All, hero_id);
            }
        }

        private void EnchantEquip(Hero h)
        {
            // The enchant, the property refresh and the result line happen only on the owner's
            // client. EnchantingTalk is set after the result call, so the next Talking call with a
            // finished box ends the talk.
            if (h.IsOwner)
            {
                h.Weapon.EnchantEquip();
                h.PickUpRectfyProper();
                EnchantingEndTalking();
                m_currentState = TalkingState.EnchantingTalk;
            }
        }

        /// <summary>
        /// Example with m_priceList 100, 200, 400: PriceIndex 1 gives 200, PriceIndex 5 gives the
        /// last entry, 400, and a VIP card then discounts that amount.
        /// </summary>
        private int GetPrice(Hero buyer)
        {
            int result = 0;
            if (PriceIndex >= m_priceList.Count)
            {
                result = m_priceList[m_priceList.Count - 1];
            }
            else
            {
                result = m_priceList[PriceIndex];
            }

            // The paying hero's VIP card, if any, discounts the price.
            if (buyer != null && buyer.vip_card != null)
            {
                result = buyer.vip_card.Discount(result);
            }
            return result;
        }
    }
}
