using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InGameLog;
using Photon.Pun;
using Newtonsoft.Json;
#if PLATFORM_EOS
using PlayEveryWare.EpicOnlineServices;
#endif

namespace Solvenex
{   
    public class PasserbyNpcFunction : NpcFunction , IPunObservable
    {
        public enum GiveItemType{
            RequestItem,//需要物品
            RequestMoney,//需要金币
            NotRequest,//无需要
            Null//没有请求和给予
        };

        enum TalkingState
        {
            FirstMeetTalk,
            ChoiceTalk,
            WithoutItemTalk,
            AskedItemEndTalk,
            RefuseTalk,
            GiveItemTalk,
            EndTalk,
            DefaultTalk,
        }

        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;//第一次见面对话
        int m_firstMeetIndex = 0;

        public List<DictionaryOfGameLanguageAndString> m_giveItemDialog;//有东西可以给的对话
        int m_giveItemIndex = 0;

        public DictionaryOfGameLanguageAndString m_AskedItemEndDialog;//已经交换的对话

        public List<DictionaryOfGameLanguageAndString> m_withoutItemDialog;//没有东西换的对话

        public DictionaryOfGameLanguageAndString m_refuseDialog;//拒绝对话
        public List<DictionaryOfGameLanguageAndString> m_choiceDiaolog;//选择对话
        public List<DictionaryOfGameLanguageAndString> m_selectionDialog;//选择框文本

        public GameObject choiceObj;
        bool m_confirm = false;


        [HideInInspector]
        public List<Item> askedItemList;

        //掉落概率
        [Header("掉落概率")]
        public int drop_potion_prob = 20;//掉落药水概率
        public int drop_active_props_prob = 20;//掉落主动技能概率
        public int drop_passive_common_prob = 30;//掉落被动功能性概率
        public int drop_passive_treature_prob = 30;//掉落被动宝物概率
        public int drop_equip_prob = 50;//掉落装备概率
        
        private ConditionLevel item_condition = ConditionLevel.StageLevel;

        [Header("给予物品的概率")]
        public int give_item_prob = 50;//给与物品的概率

        [Header("需要金币的值")]
        public int askedMoneyValue = 10;//需要金币的值

        public Item dumpling;
        private bool isShowDefaultDialog = false;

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

        public string NextGiveItemSentence()
        {
            return m_giveItemDialog[m_giveItemIndex++][GameSettingMgr.singleton.language];
        }

        public bool IsEndGiveItemDialog()
        {
            if (m_giveItemIndex >= m_giveItemDialog.Count)
            {
                return true;
            }
            return false;
        }

        public bool IsHasGiveItemDialog()
        {
            return m_giveItemDialog.Count > 0;
        }

        private string GetAskItemName() {
            string asked_item_name = "";
            if (askedItemList[passerState.askItemIndex])
            {
                {
                    // 999211 鸡情报的处理（第4关的动态对话。动态物品）
                    if (askedItemList[passerState.askItemIndex].itemName == "Chicken" && ddSystem.supplyMgr.isDropDumping)
                    {
                        return "Dumpling";
                    }
                }  
                asked_item_name = askedItemList[passerState.askItemIndex].itemName;
            }

            return asked_item_name;
        }
        private string GetAskItemNameForShow() {
            string asked_item_name = "";
            if (askedItemList[passerState.askItemIndex])
            {
                {
                    // 999211 鸡情报的处理（第4关的动态对话。动态物品）
                    if (askedItemList[passerState.askItemIndex].itemName == "Chicken" && ddSystem.supplyMgr.isDropDumping)
                    {
                        string dumpling_name_for_dialog = ddSystem.supplyMgr.GetDumplingItemNameForShow();
                        asked_item_name = dumpling_name_for_dialog;
                    }
                    else
                    {
                        asked_item_name = askedItemList[passerState.askItemIndex].GetItemName() ;
                    }
                }  

                asked_item_name = $" <color=#CC0000FF>" + asked_item_name + "</color> ";
            }
            return asked_item_name;
        }

        
        TalkingState m_currentState;
        TalkingState m_lastState;

        private bool endChoiceDialog = false;
        private bool isShowChoice = false;
        private bool isHadChoiceDialog = false;

        PassbyNpcStatePun passerState;

        int saveData = 10000;
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(passerState.isCanDropItem);
                stream.SendNext(passerState.isHadDropItem);
                stream.SendNext(passerState.isHadGetItem);
                stream.SendNext(passerState.askItemIndex);
                stream.SendNext(passerState.giveItemType);
            }
            else
            {
                passerState.isCanDropItem = (bool)stream.ReceiveNext();
                passerState.isHadDropItem = (bool)stream.ReceiveNext();
                passerState.isHadGetItem = (bool)stream.ReceiveNext();
                passerState.askItemIndex = (int)stream.ReceiveNext();
                passerState.giveItemType = (int)stream.ReceiveNext();
            }
        }

        [PunRPC]
        void RpcDeleteItem(int player_id, int item_index)
        {
            string player_name = PhotonView.Find(player_id).transform.name;
            ddSystem.bagMgr.GetBagSystem(player_id).DeleteItem(GetAskItemName());
        }

        public override void Awake()
        {
            base.Awake();
            passerState = new PassbyNpcStatePun();
        }

        public override void Start()
        {
            base.Start();
            // 999222 装备/道具的参考等级问题
            if(ddSystem.stageCtrl.level == 0) {
                // 酒馆，随机生成道具。无参考level，直接传入0值，作为不根据level，直接随机的判断依据
                item_condition = ConditionLevel.CurStageLevel;
            }else {
                {
                item_condition = ConditionLevel.StageLevel;
            
                }  
            }

            if(transform.parent != null)
            {
                transform.name = transform.name + "_" + transform.parent.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            } 
            else
            {
                transform.name = transform.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            }
            if (PhotonNetwork.IsMasterClient)
            {
                passerState.isCanDropItem = true;
                passerState.askItemIndex = UnityEngine.Random.Range(0, askedItemList.Count);
                passerState.giveItemType = UnityEngine.Random.Range(0, (int)GiveItemType.Null);
                if (passerState.giveItemType == (int)GiveItemType.NotRequest)
                {
                    passerState.isHadGetItem = true;
                }
                saveData = 10000 + passerState.askItemIndex * 1000 + passerState.giveItemType * 100 + (passerState.isHadGetItem?1:0) * 10 + (passerState.isHadDropItem?1:0);
                if (GameSettingMgr.singleton.isLoadProfile)
                {
                    int loadData = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
                    if (loadData != 0)
                    {
                        saveData = loadData;
                        passerState.isHadDropItem = ((loadData%10 == 0) ?0:1) == 0?false:true;
                        loadData = loadData / 10 ;
                        passerState.isHadGetItem = ((loadData%10 == 0) ?0:1) == 0?false:true;
                        loadData = loadData / 10 ;
                        passerState.giveItemType = loadData%10;
                        loadData = loadData /10;
                        passerState.askItemIndex = loadData%10;
                    }
                }
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name,saveData);
                if (passerState.isHadDropItem)
                {
                    isShowDefaultDialog = true;
                    m_currentState = TalkingState.DefaultTalk;
                }
                else if (passerState.isHadGetItem)
                {
                    m_currentState = TalkingState.GiveItemTalk;
                }
            }
        }

        public override bool Talking(bool isNeedTurn = false)
        {
            npc.m_isTalking = true;
            if (npc.dialogBox != null)
            {
                if(npc.dialogBox.isTalkingEnd)
                {
                    if (m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog)
                    {
                        endChoiceDialog = true;
                    }
                    if (m_currentState == TalkingState.AskedItemEndTalk)
                    {
                        isShowDefaultDialog = true;
                        m_currentState = TalkingState.EndTalk;
                    }
                    if (m_currentState == TalkingState.ChoiceTalk && passerState.isHadGetItem)
                    {
                        if (passerState.isCanDropItem)
                        {
                            if (!passerState.isHadDropItem)
                            {
                                m_currentState = TalkingState.GiveItemTalk;
                            }
                            else
                            {
                                isShowDefaultDialog = true;
                                m_currentState = TalkingState.DefaultTalk;
                            }
                        }
                        else
                        {
                            m_currentState = TalkingState.AskedItemEndTalk;
                        }
                    }

                    if (m_currentState == TalkingState.GiveItemTalk && passerState.isHadDropItem)
                    {
                        isShowDefaultDialog = true;
                        m_currentState = TalkingState.DefaultTalk;
                    }

                    if (m_currentState == TalkingState.RefuseTalk)
                    {
                        m_lastState = TalkingState.ChoiceTalk;
                        m_currentState = TalkingState.EndTalk;
                    }
                    if (m_currentState == TalkingState.WithoutItemTalk)
                    {
                        m_lastState = TalkingState.ChoiceTalk;
                        m_currentState = TalkingState.EndTalk;
                    }

                    if (IsEndGiveItemDialog() && m_currentState == TalkingState.GiveItemTalk)
                    {
                        m_currentState = TalkingState.EndTalk;
                        focus_hero.OwnerInteractionWithNpc();
                    }

                    if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
                    {
                        HideChoiceDialog();
                        if (m_confirm)
                        {
                            BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(focus_hero.NetId);
                            if (passerState.giveItemType == (int)GiveItemType.RequestMoney)
                            {
                                if (bagSystem.GetMoney() < askedMoneyValue)
                                {
                                    m_currentState = TalkingState.WithoutItemTalk;
                                    m_lastState = TalkingState.ChoiceTalk;
                                }
                                else
                                {
                                    focus_hero.OwnerInteractionWithNpc();
                                    if (passerState.isCanDropItem)
                                    {
                                        m_currentState = TalkingState.GiveItemTalk;
                                        m_lastState = TalkingState.GiveItemTalk;
                                    }
                                    else
                                    {
                                        m_currentState = TalkingState.EndTalk;
                                        m_lastState = TalkingState.DefaultTalk;
                                    }
                                }
                            }
                            else if(passerState.giveItemType == (int)GiveItemType.RequestItem)
                            {
                                if (!bagSystem.isHasItemInBagByName(GetAskItemName()))
                                {
                                    m_currentState = TalkingState.WithoutItemTalk;
                                    m_lastState = TalkingState.ChoiceTalk;
                                }
                                else
                                {
                                    focus_hero.OwnerInteractionWithNpc();
                                    if (passerState.isCanDropItem)
                                    {
                                        m_currentState = TalkingState.GiveItemTalk;
                                        m_lastState = TalkingState.GiveItemTalk;
                                    }
                                    else
                                    {
                                        m_currentState = TalkingState.EndTalk;
                                        m_lastState = TalkingState.DefaultTalk;
                                    }
                                }
                            }
                        }
                        else
                        {
                            m_currentState = TalkingState.RefuseTalk;
                        }
                       
                    }

                    if (IsEndFirstMeetDialog() && m_currentState == TalkingState.FirstMeetTalk)
                    {
                        switch ((GiveItemType)passerState.giveItemType)
                        {
                            case GiveItemType.Null:
                                {
                                    m_currentState = TalkingState.EndTalk;
                                    m_lastState = TalkingState.DefaultTalk;
                                    break;
                                }    
                            case GiveItemType.NotRequest:
                                {
                                    if (passerState.isCanDropItem && !passerState.isHadDropItem)
                                    {
                                        m_currentState = TalkingState.GiveItemTalk;
                                        m_lastState = TalkingState.GiveItemTalk;
                                    }
                                    else
                                    {
                                        m_currentState = TalkingState.EndTalk;
                                        m_lastState = TalkingState.DefaultTalk;
                                    }
                                    break;
                                }
                            case GiveItemType.RequestItem:
                            case GiveItemType.RequestMoney:
                                {
                                    if (!passerState.isHadGetItem)
                                    {
                                        m_currentState = TalkingState.ChoiceTalk;
                                        m_lastState = TalkingState.ChoiceTalk;
                                    }
                                    else
                                    {
                                        if (passerState.isCanDropItem)
                                        {
                                            if (!passerState.isHadDropItem)
                                            {
                                                m_currentState = TalkingState.GiveItemTalk;
                                                m_lastState = TalkingState.GiveItemTalk;
                                            }
                                            else
                                            {
                                                m_currentState = TalkingState.EndTalk;
                                                m_lastState = TalkingState.DefaultTalk;
                                            }
                                        }
                                        else
                                        {
                                            m_currentState = TalkingState.EndTalk;
                                            m_lastState = TalkingState.DefaultTalk;
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }

            switch (m_currentState)
            {
                case TalkingState.FirstMeetTalk:
                    {
                        FirstMeetTalking(isNeedTurn);
                        break;
                    }
                case TalkingState.ChoiceTalk:
                    {
                        ChoiceTalking(isNeedTurn);
                        break;
                    }
                case TalkingState.RefuseTalk:
                    {
                        RefuseTalking(isNeedTurn);
                        break;
                    }
                case TalkingState.GiveItemTalk:
                    {
                        GiveItemTalking(isNeedTurn);
                        break;
                    }
                case TalkingState.WithoutItemTalk:
                    {
                        WithoutItemTalking(isNeedTurn);
                        break;
                    }
                case TalkingState.EndTalk:
                    {
                        EndTalking();
                        break;
                    }
                case TalkingState.DefaultTalk:
                    {
                        npc.Talking();
                        break;
                    }
                default:break;
                    
            }
            return true;
        }

        void AskedItemEndTalking(bool isNeedTurn=false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_AskedItemEndDialog[GameSettingMgr.singleton.language],false,focus_hero.isUseJoystick,isNeedTurn);
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }
        void FirstMeetTalking(bool isNeedTurn=false)
        {
            if (!IsEndFirstMeetDialog()||!npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextFirstMeetSentence(),false,focus_hero.isUseJoystick,isNeedTurn);
                }
                else
                {
                    if (npc.dialogBox.isTalkingEnd)
                    {
                        npc.Talking(NextFirstMeetSentence(),false,focus_hero.isUseJoystick,isNeedTurn);
                    }
                    else
                    {
                        npc.dialogBox.EndTaking();
                    }
                }
            }
        }
        void RefuseTalking(bool isNeedTurn=false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language],false,focus_hero.isUseJoystick,isNeedTurn);
            }else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }
        void WithoutItemTalking(bool isNeedTurn=false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(string.Format(m_withoutItemDialog[passerState.giveItemType][GameSettingMgr.singleton.language],GetItemName()),false,focus_hero.isUseJoystick,isNeedTurn);
            }else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }
        void GiveItemTalking(bool isNeedTurn=false)
        {
            if (!IsEndGiveItemDialog()||!npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextGiveItemSentence(),false,focus_hero.isUseJoystick,isNeedTurn);
                }
                else
                {
                    if (npc.dialogBox.isTalkingEnd)
                    {
                        npc.Talking(NextGiveItemSentence(),false,focus_hero.isUseJoystick,isNeedTurn);
                    }
                    else
                    {
                        npc.dialogBox.EndTaking();
                    }
                }
            }
        }
        void ChoiceTalking(bool isNeedTurn=false)
        {
            if (!endChoiceDialog)
            {
                isHadChoiceDialog = true;
                if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(string.Format(m_choiceDiaolog[passerState.giveItemType][GameSettingMgr.singleton.language],GetItemName()),false,focus_hero.isUseJoystick,isNeedTurn);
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

        private DialogBoxSelection dialogBoxSelection;

        void ShowChoiceDialog()
        {
            if(null == dialogBoxSelection)
            {
                GameObject dialogboxObj = GameObject.Instantiate(Resources.Load("UI/"+choiceObj.name+"_"+GameSettingMgr.singleton.language) as GameObject);             
                dialogboxObj.transform.SetParent(UIMgr.Instance.transform);
                dialogboxObj.transform.localScale = Vector3.one;
                dialogboxObj.transform.localPosition = Vector3.zero;
                dialogboxObj.transform.SetSiblingIndex(0);
                dialogBoxSelection = dialogboxObj.GetComponent<DialogBoxSelection>();
            }      
            dialogBoxSelection.SetText(0,m_selectionDialog[0][GameSettingMgr.singleton.language]);
            dialogBoxSelection.SetText(1,m_selectionDialog[1][GameSettingMgr.singleton.language]);
            SelectChange();
            // 上方显示的代码
            Vector3 NpcPos =Camera.main.WorldToScreenPoint(npc.tip.position);
            Vector3 NpcUiPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(NpcPos);
            NpcUiPos.z = 0;// z=1 的位置就是相机，无法显示
            dialogBoxSelection.transform.position = NpcUiPos;
            npc.EndTalking();
        }

        void SelectChange()
        {
            if(null != dialogBoxSelection)
            {
                if(m_confirm)
                {
                    dialogBoxSelection.ShowSelected(0,focus_hero.isUseJoystick);
                }
                else
                {
                    dialogBoxSelection.ShowSelected(1,focus_hero.isUseJoystick);
                }
            }   
        }

        void HideChoiceDialog()
        {
            if(dialogBoxSelection != null)
            {
                dialogBoxSelection.transform.localPosition = Vector3.right*5000+Vector3.up*5000;
            }
        }

        
        public override void HandleInput(InputController.KeyType key)
        {
            switch(key)
            {
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    {
                        if(isShowChoice)
                        {
                            m_confirm = !m_confirm;
                            SelectChange();
                        }
                        break;
                    }
                default:break;
            }
        }

        private void OnDestroy()
        {
            if(dialogBoxSelection != null)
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
            HideChoiceDialog();
            if(isShowDefaultDialog)
            {
                m_currentState = TalkingState.DefaultTalk;
            }    
        }

        public override void Interaction(int hero_id)
        {
            base.Interaction(hero_id);
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            var hero = PhotonView.Find(hero_id).gameObject;
            string player_name = hero.name;
            if (!passerState.isHadGetItem)
            {
                passerState.isHadGetItem = true;
                saveData = saveData + (passerState.isHadGetItem?1:0) * 10;
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name,saveData);
                switch ((GiveItemType)passerState.giveItemType)
                {
                    case GiveItemType.RequestItem:
                    {
                        photonView.RPC("RpcDeleteItem",RpcTarget.All,hero_id,passerState.askItemIndex);
                        break;
                    }
                    case GiveItemType.RequestMoney:
                    {
                        ddSystem.bagMgr.GetBagSystem(hero_id).AddMoneyOnServer(-askedMoneyValue,true);
                        break;
                    }
                }
            }
            else
            {
                if (passerState.isCanDropItem & !passerState.isHadDropItem)
                {
                    passerState.isHadDropItem = true;
                    saveData = saveData + (passerState.isHadDropItem?1:0);
                    ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name,saveData);
                    GiveItem(player_name);
                    if (DDSystem.GameDifficulty > 2)
                    {
                        GiveItem(player_name);
                    }
                }
            }
        }

        void GiveItem(string playerName)
        {
            //交给药水掉落系统执行
            int prob_all = drop_potion_prob+drop_active_props_prob+drop_passive_common_prob+drop_passive_treature_prob+drop_equip_prob;
            int prob_curr = UnityEngine.Random.Range(0, prob_all);
            if (prob_curr < drop_potion_prob)
            {
                ddSystem.itemDropSys.potion_dropSys.GetPotion(transform.position);
            }
            else if (prob_curr < (drop_potion_prob + drop_active_props_prob))
            {
                ddSystem.itemDropSys.props_dropSys.GetActProps(transform.position);
            }
            else if (prob_curr < (drop_potion_prob + drop_active_props_prob + drop_passive_common_prob))//采用随机品质
            {
                ddSystem.itemDropSys.props_dropSys.GetCommonProps(transform.position, item_condition);

            }
            else if (prob_curr < (drop_potion_prob + drop_active_props_prob + drop_passive_common_prob + drop_passive_treature_prob))
            {
                ddSystem.itemDropSys.props_dropSys.GetTreasureProps(transform.position, item_condition);
            }
            else
            {
                ddSystem.itemDropSys.equip_dropSys.GetAllEquipment(transform.position,item_condition);
            }
        }

        string GetItemName()
        {
            string itemName = "";
            switch ((GiveItemType)passerState.giveItemType)
            {
                case GiveItemType.RequestItem:
                    {
                        itemName = GetAskItemNameForShow();
                        break;
                    }
                case GiveItemType.RequestMoney:
                    {
                        itemName = askedMoneyValue.ToString();
                        break;
                    }
            }
            return itemName;
        }

        public override void InterruptTalking()
        {
            base.InterruptTalking();
            if(!IsEndFirstMeetDialog())
            {
                m_firstMeetIndex = 0;
            }
            else
            {
                if (passerState.isCanDropItem&&!passerState.isHadDropItem&&passerState.isHadGetItem)
                {
                    m_giveItemIndex = 0;
                }    
            }
            if(m_currentState == TalkingState.EndTalk)
            {
                m_lastState = TalkingState.ChoiceTalk;
            }
            HideChoiceDialog();
        }
    }
}
