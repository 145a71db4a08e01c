/*
 * Runs a staged conversation for an NPC that heals and supplies each hero at their first meeting.
 * On Nightmare difficulty it can hand over a SoulsGem treasure after two further talks. Talking
 * picks a TalkingState from whether the focused hero has talked before and steps the matching
 * dialog list one sentence per call. When a list runs out it switches to EndTalk, so EndTalking
 * restores the next remembered state. Progress is packed into one int saved under the NPC's name
 * and decoded in Start, and drops go through RPCs that only the master client acts on.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class PresidentOfThunionNpcFunction : NpcFunction
    {
        private List<Hero> talk_hero_list;  // 谈论过的人
        /// <summary>
        /// Set by RpcGetProps on every client and restored from the thousands digit of the saved
        /// value. While false on Nightmare, talks lead to the second and third dialogs.
        /// </summary>
        public bool isGiveProps = false;
        /// <summary>
        /// Per supply RPC, supply_num supplies always drop. Each of act_props_num tries drops an
        /// act prop when a 0-99 roll is below drop_act_props_percent (60 means rolls 0-59).
        /// </summary>
        public int supply_num = 5;
        public int act_props_num = 2;
        public int drop_act_props_percent = 60;
        /// <summary>
        /// Values are saved as one decimal digit, FirstMeetTalk 0 through EndTalk 4, so their order
        /// matters.
        /// </summary>
        private enum TalkingState
        {
            FirstMeetTalk,
            SecondTimeTalk,
            ThirdTimeTalk,
            DefaultTalk,
            EndTalk
        }
        /// <summary>
        /// Packed progress: the ten-thousands digit is the state to resume, the thousands digit the
        /// props flag, and the value mod 1000 a bit mask of heroes who finished the first meeting.
        /// For example, 21003 means ThirdTimeTalk, props given, heroes 0 and 1.
        /// </summary>
        private int hero_data; // 保存 hero 
        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        private int m_firstMeetIndex;
        public List<DictionaryOfGameLanguageAndString> second_times_dialog;
        private int m_secondTimeDialogIndex;

        public List<DictionaryOfGameLanguageAndString> third_times_dialog;
        private int m_thirdTimeDialogIndex;
        /// <summary>
        /// m_currentState drives the current Talking call; m_lastState is what EndTalking restores,
        /// so it is where the next conversation starts.
        /// </summary>
        private TalkingState m_currentState;
        private TalkingState m_lastState;

        /// <summary>
        /// The NPC exists from round showMinGameRound on, and up to showMaxGameRound unless that is
        /// -1 for no upper bound.
        /// </summary>
        public int showMinGameRound = 3;
        public int showMaxGameRound = -1;

        public override void Start()
        {
            base.Start();
            talk_hero_list = new List<Hero>();
            if (GameSettingMgr.singleton.isLoadProfile)
            {
                int profile = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
                // Decodes the saved value; 31001, for example, restores DefaultTalk, props given
                // and hero 0 as already met.
                m_currentState = (TalkingState)((profile / 10000) % 10);
                if (((profile / 1000) % 10) == 0)
                {
                    isGiveProps = false;
                }
                else
                {
                    isGiveProps = true;
                }
                m_lastState = m_currentState;
                Debug.LogWarning("isLoadProfile " + m_currentState.ToString());
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    Hero hero = ddSystem.heros[i];
                    // Bit i of the mask marks the hero at position i of ddSystem.heros.
                    int data = (int)Mathf.Pow(2, i);
                    if (((profile % 1000) & data) > 0)
                    {
                        talk_hero_list.Add(hero);
                    }
                }
                hero_data = profile;
            }
            int gameRound = ddSystem.gameDataMgr.GetGameRound();
            // Outside the allowed rounds the NPC destroys itself: with min 3 and max -1, round 2
            // is removed and round 3 onward kept.
            if (gameRound >= showMinGameRound)
            {
                if (showMaxGameRound != -1 && gameRound > showMaxGameRound)
                {
                    npc.DestorySelf();
                    return;
                }
            }
            else
            {
                npc.DestorySelf();
                return;
            }
        }

        [PunRPC]
        public void RpcGetSupply()
        {
            // Every client receives the RPC, but only the master spawns drops.
            if (PhotonNetwork.IsMasterClient)
            {
                for (int i = 0; i < supply_num; i++)
                {
                    ddSystem.itemDropSys.supply_dropSys.GetSupply(transform.position);
                }
                for (int i = 0; i < act_props_num; i++)
                {
                    if (Random.Range(0, 100) < drop_act_props_percent)
                    {
                        ddSystem.itemDropSys.props_dropSys.GetActProps(transform.position);
                    }
                }
            }
        }
        [PunRPC]
        public void RpcGetProps()
        {
            // Set on all clients, so every client's Talking sees the props as given.
            isGiveProps = true;
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.LogWarning("OnEventGetProps");
                ddSystem.itemDropSys.props_dropSys.GetTreaturePropsByType(transform.position, Props.TreasureCategory.SoulsGem);
            }
        }
        private void EndFirstMeeting()
        {
            // Tops the hero up to half max HP: maxHp 100 and CurrentHp 30 give lessor_hp 50 and
            // add 20; above half, nothing changes.
            int lessor_hp = (int)(0.5f * focus_hero.propertiesInspector.maxHp);
            int cur_hp = focus_hero.propertiesInspector.CurrentHp;
            if (lessor_hp > cur_hp)
            {
                int add_hp = lessor_hp - cur_hp;
                focus_hero.propertiesInspector.CurrentHp += add_hp;
            }

            BornSupply();
            // Marks this hero's bit by PlayerIndex and saves it at once, before the state digit is
            // rewritten below.
            int data = (int)Mathf.Pow(2, focus_hero.PlayerIndex);
            hero_data += data;
            ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);
            talk_hero_list.Add(focus_hero);
            // 本地双人模式
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                if (talk_hero_list.Count >= GameSettingMgr.singleton.player_num) // 所有人都谈论过
                {
                    // The next conversation starts with the second dialog on Nightmare before the
                    // props were given, otherwise with the default talk.
                    if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare && isGiveProps == false)
                    {
                        m_lastState = TalkingState.SecondTimeTalk;
                    }
                    else
                    {
                        m_lastState = TalkingState.DefaultTalk;
                    }

                    m_currentState = TalkingState.EndTalk;
                    // mod 10000 drops the old state digit but keeps the props digit and the hero
                    // mask. The new state is then added back, e.g. 1 + 3 × 10000 = 30001.
                    hero_data = hero_data % 10000;
                    hero_data = hero_data + ((int)m_lastState) * 10000;
                    Debug.LogWarning("FirstMeetTalk " + hero_data.ToString());
                    ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);

                }
                else // 有人没有过
                {
                    // Until every local player has talked, the state stays FirstMeetTalk and the
                    // index rewinds, so the next hero hears the dialog from the start.
                    m_lastState = TalkingState.FirstMeetTalk;
                    m_currentState = TalkingState.EndTalk;
                    ResetFirstMeet();
                }
            }
            else  // 单人模式 多人模式
            {
                if(GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare && isGiveProps == false)
                {
                    m_lastState = TalkingState.SecondTimeTalk;
                }
                else  // 普通 困难模式
                {
                    m_lastState = TalkingState.DefaultTalk;
                }
                
                m_currentState = TalkingState.EndTalk;
                hero_data = hero_data % 10000;
                hero_data = hero_data + ((int)m_lastState) * 10000;
                Debug.LogWarning("FirstMeetTalk " + hero_data.ToString());
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);
            }
        }
        private void BornSupply()
        {
            photonView.RPC("RpcGetSupply", RpcTarget.All);
        }
        public override bool Talking(bool isNeedTurn = false)
        {
            // A hero already in talk_hero_list who would get the first meeting again is moved on
            // to the second or default talk. A hero not in the list always gets the first meeting.
            npc.m_isTalking = true;
            // 判断当前状态
            if (talk_hero_list.Contains(focus_hero))
            {
                if (m_currentState == TalkingState.FirstMeetTalk)
                {
                    if(GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare && isGiveProps == false)
                    {
                        m_currentState = TalkingState.SecondTimeTalk;
                    }
                    else
                    {
                        m_currentState = TalkingState.DefaultTalk;
                    }
                }
            }
            else
            {
                m_currentState = TalkingState.FirstMeetTalk;
            }

            // The end checks come before the switch, so the call that finds a list exhausted
            // closes the chain with EndTalk instead of speaking another sentence.
            if(m_currentState == TalkingState.FirstMeetTalk)
            {
                if (IsEndFirstMeetDialog())
                {
                    EndFirstMeeting();
                }
            }
            // After the second dialog, the next conversation is the third one.
            if (m_currentState == TalkingState.SecondTimeTalk && IsEndSecondDialog())
            {
                m_lastState = TalkingState.ThirdTimeTalk;
                m_currentState = TalkingState.EndTalk;
                hero_data = hero_data % 10000;
                hero_data = hero_data + ((int)m_lastState) * 10000;
                Debug.LogWarning("SecondTimeTalk " + hero_data.ToString());
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);
            }
            if (m_currentState == TalkingState.ThirdTimeTalk && IsEndThirdDialog())
            {
                // Finishing the third dialog gives the props and adds 1000 to set the props digit,
                // so the saved value decodes with isGiveProps true.
                m_lastState = TalkingState.DefaultTalk;
                GiveItem();
                m_currentState = TalkingState.EndTalk;
                hero_data = hero_data % 10000;
                hero_data = hero_data + ((int)m_lastState) * 10000;
                hero_data = hero_data + 1000;
                Debug.LogWarning("ThirdTimeTalk " + hero_data.ToString());
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);
            }
            switch (m_currentState)
            {
                case TalkingState.FirstMeetTalk:
                    FirstMeetTalking(isNeedTurn);
                    break;
                case TalkingState.SecondTimeTalk:
                   SecondTimeDialog(isNeedTurn);
                    break;
                case TalkingState.ThirdTimeTalk:
                    ThirdTimeDialog(isNeedTurn);
                    break;
                case TalkingState.DefaultTalk:
                   DefaultTalking(isNeedTurn);
                    break;
                case TalkingState.EndTalk:
                   EndTalking();
                    break;
            }
            return true;
        }

        private void DefaultTalking(bool isNeedTurn = false)
        {
            npc.Talking(isNeedTurn);
            npcAnim.talking();
            ShowTip();
        }
        public override void EndTalking()
        {
            // Restoring m_lastState is how EndTalk hands over to the state the next conversation
            // begins with.
            npc.m_isTalking = false;
            base.EndTalking();
            m_currentState = m_lastState;
      
        }
        private void FirstMeetTalking(bool isNeedTurn = false)
        {
            // Speaks the next sentence when no dialog box exists or the previous one has finished.
            // A press while the box is still running calls EndTaking on it instead of advancing.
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
        public string NextFirstMeetSentence()
        {
            // Post-increments the index, so each call uses up one sentence; indexing past the end
            // of the list throws ArgumentOutOfRangeException.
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
        public void ResetFirstMeet()
        {
            m_firstMeetIndex = 0;
        }

        public string NextSecondDialogSentence()
        {
            return second_times_dialog[m_secondTimeDialogIndex++][GameSettingMgr.singleton.language];
        }
        public bool IsEndSecondDialog()
        {
            if (m_secondTimeDialogIndex >= second_times_dialog.Count)
            {
                return true;
            }
            return false;
        }
        public bool IsHasSecondDialog()
        {
            return second_times_dialog.Count > 0;
        }
        public string NextThirdDialogSentence()
        {
            return third_times_dialog[m_thirdTimeDialogIndex++][GameSettingMgr.singleton.language];
        }
        public bool IsEndThirdDialog()
        {
            if (m_thirdTimeDialogIndex >= third_times_dialog.Count)
            {
                return true;
            }
            return false;
        }
        public bool IsHasThirdDialog()
        {
            return third_times_dialog.Count > 0;
        }
        private bool SecondTimeDialog(bool isNeedTurn = false)
        {
            // Same sentence stepping as FirstMeetTalking, over the second dialog list.
            if (!IsEndSecondDialog() || !npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextSecondDialogSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextSecondDialogSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
            return true;
        }
        private bool ThirdTimeDialog(bool isNeedTurn = false)
        {
            // Same sentence stepping, over the third dialog list.
            if (!IsEndThirdDialog() || !npc.dialogBox.isTalkingEnd)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextThirdDialogSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextThirdDialogSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
            return true;
        }

        private void GiveItem()
        {
            Debug.LogWarning("GiveItem");
            // Broadcast so each client sets isGiveProps, while only the master drops the SoulsGem.
            photonView.RPC("RpcGetProps", RpcTarget.All);

        }
    }
}
