/*
 * Drives a knight NPC that can be rescued, talks through staged dialog and may hand over its
 * weapon once. DelayInit seeds Random with the synced FightingNpc seed, so the choice of whether
 * the item can drop comes out the same on every client with that seed. It then reads the saved
 * profile state, whose ones digit marks the item as given and whose tens digit marks the knight as
 * dead. Talking runs a state machine that goes from the first-meet lines to either the give-item
 * or the no-item lines, then to EndTalk and DefaultTalk, and InterruptTalking rewinds unfinished
 * parts. Interaction, on the master client only, drops the weapon and saves the state, and
 * SaveIsDead records death once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;

namespace Solvenex
{
    public class FightingKnightNpcFunction : NpcFunction
    {
        /// <summary>
        /// Line spoken when interaction is enabled while the stage still has monsters, looked up by
        /// the current game language.
        /// </summary>
        public DictionaryOfGameLanguageAndString beSavedDialog;
        private FightingKnightAI fightingKnightAI;
        private FightingNpc fightingNpc;
        /// <summary>
        /// Read in order through m_firstMeetIndex; each entry is indexed by
        /// GameSettingMgr.singleton.language.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        private int m_firstMeetIndex;
        public List<DictionaryOfGameLanguageAndString> m_giveItemDialog;
        private int m_giveItemIndex;
        public DictionaryOfGameLanguageAndString notGiveItemDialog;
        /// <summary>
        /// Decided in DelayInit from the seeded roll; isHadDropItem then records that the drop
        /// happened, so the weapon is given at most once.
        /// </summary>
        private bool isCanDropItem;
        private bool isHadDropItem;
        private bool isShowDefaultDialog;
        private bool isHadDead;
        /// <summary>
        /// Percent chance: Random.Range(0, 100) yields 0 to 99, so a value of 30 lets 30 of the 100
        /// results through.
        /// </summary>
        public int give_item_prob = 30;
        /// <summary>
        /// Profile state saved under this object's name. It starts at 100 or the sync seed, gains 1
        /// when the item is given and 10 on death, so a saved 12311 decodes as item given and
        /// knight dead.
        /// </summary>
        private int saveData = 100;
        private enum TalkingState
        {
            FirstMeetTalk,
            GiveItemTalk,
            NotGiveItemTalk,
            EndTalk,
            DefaultTalk
        }
        /// <summary>
        /// m_lastState is where EndTalking returns to, so a later conversation resumes at the
        /// give-item or no-item stage unless isShowDefaultDialog forces DefaultTalk.
        /// </summary>
        private TalkingState m_currentState;
        private TalkingState m_lastState;

        /// <summary>
        /// Reads the line, then advances the index, so each call returns the next line;
        /// FirstMeetTalking calls it only while lines remain.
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
        /// Same stepping as NextFirstMeetSentence, over the give-item lines.
        /// </summary>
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

        public override void Start()
        {
            base.Start();
            fightingKnightAI = GetComponent<FightingKnightAI>();
            fightingNpc = GetComponent<FightingNpc>();
            StartCoroutine(DelayInit());
        }

        /// <summary>
        /// The one-second wait lets Sync_Seed be set first. A seed of 0 means it has not arrived,
        /// so the roll waits three more seconds and uses whatever value is there by then. Seeding
        /// Random right before Range(0, 100) gives the same drop decision on every client that has
        /// the same seed.
        /// </summary>
        private IEnumerator DelayInit()
        {
            yield return new WaitForSeconds(1.0f);
            if (fightingNpc.Sync_Seed != 0)
            {               
                Random.InitState(fightingNpc.Sync_Seed);
                saveData = fightingNpc.Sync_Seed;
                if (Random.Range(0, 100) < give_item_prob)
                {
                    isCanDropItem = true;
                }
            }
            else
            {
                yield return new WaitForSeconds(3.0f);
                Random.InitState(fightingNpc.Sync_Seed);
                if (Random.Range(0, 100) < give_item_prob)
                {
                    isCanDropItem = true;
                }
            }
            // A nonzero saved entry overrides the seed and becomes saveData. For example, 12310
            // has a ones digit of 0, so the item has not been given, and a tens digit of 1, so the
            // knight is dead and its object is deactivated.
            if (GameSettingMgr.singleton.isLoadProfile)
            {
                int nodeState = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
                if (nodeState != 0)
                {
                    saveData = nodeState;
                    isHadDropItem = nodeState % 10 == 0 ? false : true;
                    bool isDead = nodeState / 10 % 10 == 0 ? false : true;
                    if (isDead)
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
            // A knight that has already given its item goes straight to DefaultTalk.
            if (isHadDropItem)
            {
                isShowDefaultDialog = true;
                m_currentState = TalkingState.DefaultTalk;
            }
        }

        //骑士NPC不需要动画，直接禁用物体即可
        public override void SetIsCanInteraction(bool isCanInteraction = false)
        {
            // When interaction turns on and monsters remain, the knight speaks beSavedDialog, and
            // BeSaveDialogEnd restarts its AI four seconds later. With all monsters killed, or
            // with a stage object that has no GameStage, the AI is stopped instead. Without a
            // "stage" object none of this runs.
            base.SetIsCanInteraction(isCanInteraction);
            GameObject objStage = GameObject.Find("stage");
            if (objStage != null)
            {
                GameStage gameStage = objStage.GetComponent<GameStage>();
                if (isCanInteraction && fightingNpc != null)
                {
                    //美术那边的检测
                    Transform players = fightingNpc.transform.Find("detection");
                    if (players != null)
                    {
                        players.gameObject.SetActive(false);
                    }
                    if (gameStage != null && !gameStage.isAllMonserKill)
                    {
                        fightingNpc.Talking(beSavedDialog[GameSettingMgr.singleton.language], true);
                        StartCoroutine(BeSaveDialogEnd());
                    }
                    else
                    {
                        fightingKnightAI.StopAI();
                    }
                }
            }
        }

        private IEnumerator BeSaveDialogEnd()
        {
            yield return new WaitForSeconds(4.0f);
            fightingKnightAI.StartAI();
        }

        /// <summary>
        /// Transitions run only after the dialog box has finished its current line. They are
        /// checked before the switch, so the same call already acts in the new state. The first
        /// block must come first: it moves a give-item talk to DefaultTalk when the item is already
        /// given, before the end-of-give-item check below can trigger OwnerInteractionWithNpc
        /// again.
        /// </summary>
        public override bool Talking(bool isNeedTurn = false)
        {
            npc.m_isTalking = true;
            if (npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
            {
                if (m_currentState == TalkingState.GiveItemTalk)
                {
                    if (isHadDropItem)
                    {
                        isShowDefaultDialog = true;
                        m_currentState = TalkingState.DefaultTalk;
                    }
                }
            } 
            if (npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
            {
                // After the last give-item line, the hero's interaction with this NPC is
                // triggered, and the switch below then runs EndTalking.
                if (IsEndGiveItemDialog() && m_currentState == TalkingState.GiveItemTalk)
                {
                    m_currentState = TalkingState.EndTalk;
                    focus_hero.OwnerInteractionWithNpc();
                }
                if (m_currentState == TalkingState.NotGiveItemTalk)
                {
                    isShowDefaultDialog = true;
                    m_lastState = TalkingState.DefaultTalk;
                    m_currentState = TalkingState.EndTalk;
                }
                // Once the first-meet lines are exhausted, the seeded drop decision picks the next
                // stage. m_lastState is set as well, so a later conversation returns to that
                // stage.
                if (IsEndFirstMeetDialog() && m_currentState == TalkingState.FirstMeetTalk)
                {
                    if (isCanDropItem)
                    {
                        m_currentState = TalkingState.GiveItemTalk;
                        m_lastState = TalkingState.GiveItemTalk;
                    }
                    else
                    {
                        m_currentState = TalkingState.NotGiveItemTalk;
                        m_lastState = TalkingState.NotGiveItemTalk;
                    }
                }
            }
            switch (m_currentState)
            {
                case TalkingState.FirstMeetTalk:
                    FirstMeetTalking(isNeedTurn);
                    break;
                case TalkingState.GiveItemTalk:
                    GiveItemTalking(isNeedTurn);
                    break;
                case TalkingState.EndTalk:
                    EndTalking();
                    break;
                case TalkingState.NotGiveItemTalk:
                    NotGiveItemTalking();
                    break;
                case TalkingState.DefaultTalk:
                    npc.Talking();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Runs while lines remain or the box is still typing. A null or finished box gets the next
        /// line, while a box in the middle of a line is finished at once by EndTaking. So one press
        /// skips the typing and the next press advances.
        /// </summary>
        private void FirstMeetTalking(bool isNeedTurn = false)
        {
            if (!IsEndFirstMeetDialog() || npc.dialogBox.isTalkingEnd == false)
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
        /// Same stepping as FirstMeetTalking, over the give-item lines.
        /// </summary>
        private void GiveItemTalking(bool isNeedTurn = false)
        {
            if (!IsEndGiveItemDialog() || npc.dialogBox.isTalkingEnd == false)
            {
                if (null == npc.dialogBox)
                {
                    npc.Talking(NextGiveItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextGiveItemSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
        }

        /// <summary>
        /// The first press shows the single no-item line, and a press while it is still typing
        /// finishes it and moves to EndTalk. If the line has already finished typing, Talking has
        /// switched to EndTalk before this method can run.
        /// </summary>
        private void NotGiveItemTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                npc.Talking(notGiveItemDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }

        /// <summary>
        /// Returns to m_lastState, or to DefaultTalk once isShowDefaultDialog is set, so a repeat
        /// talk does not restart the first-meet lines.
        /// </summary>
        public override void EndTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            m_currentState = m_lastState;
            if (isShowDefaultDialog)
            {
                m_currentState = TalkingState.DefaultTalk;
            }
        }

        /// <summary>
        /// Only the master client gives items. The flag and the +1 on saveData are set and saved
        /// before GiveItem runs, so any later interaction finds isHadDropItem set and does nothing.
        /// </summary>
        public override void Interaction(int hero_id)
        {
            base.Interaction(hero_id);
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            string heroName = PhotonView.Find(hero_id).gameObject.name;
            if (isCanDropItem & !isHadDropItem)
            {
                isHadDropItem = true;
                saveData += isHadDropItem ? 1 : 0;
                ddSystem.profileMgr.profileHolder.SetCurStageNPC(this.transform.name, saveData);
                GiveItem(heroName);
            }
        }
        /// <summary>
        /// The isHadDead guard records death at most once, so 10 is added to the tens digit only a
        /// single time; a call with false still uses up the guard.
        /// </summary>
        public void SaveIsDead(bool isDead)
        {
            if (isHadDead)
            {
                return;
            }
            isHadDead = true;
            saveData += isDead ? 10 : 0;
            ddSystem.profileMgr.profileHolder.SetCurStageNPC(this.transform.name, saveData);
        }
        /// <summary>
        /// Spawns a copy of the knight's current weapon at its local position, then tells every
        /// client to empty the knight's hands.
        /// </summary>
        private void GiveItem(string playerName)
        {
            ddSystem.itemDropSys.equip_dropSys.GetEquipByName(fightingNpc.Weapon.itemName, base.transform.localPosition);

            this.photonView.RPC("NpcEmptyHand", RpcTarget.All);
        }

        /// <summary>
        /// Prefers FightingNpc.EmptyHand and falls back to a plain Npc component; with neither
        /// component present, nothing happens.
        /// </summary>
        [PunRPC]
        public void NpcEmptyHand()
        {

            if (null != fightingNpc)
            {
                fightingNpc.EmptyHand();
                return;
            }
            Npc Npc = GetComponent<Npc>();
            if (null != Npc)
            {
                Npc.EmptyHand();
            }

        }

        /// <summary>
        /// An interrupted first-meet talk restarts from its first line. Once the first-meet lines
        /// are done, an interrupted give-item talk restarts only while the item is still pending.
        /// </summary>
        public override void InterruptTalking()
        {
            base.InterruptTalking();
            if (IsEndFirstMeetDialog())
            {
                if (isCanDropItem)
                {
                    if (!isHadDropItem)
                    {
                        m_giveItemIndex = 0;
                    }
                }
            }
            else
            {
                m_firstMeetIndex = 0;
            }
        }
    }
}
