/*
 * Runs a challenge NPC's dialog as a state machine that moves on with each Talking call: intro
 * lines, a choice prompt, an on-screen yes/no panel, then an agree or refuse reply. Each Talking
 * call first uses the finished dialog box to advance the state, then hands off to one per-state
 * method. HandleInput, Confirm and Cancle set isConfirm, and the next Talking call reads it.
 * EndTalking and InterruptTalking reset the shared flags. After a yes, they either send play
 * through a stage exit to the challenge scene or restart the game. Start picks an animation from
 * the daily task's agree flag. Once game data has loaded, it keeps the NPC only for a lone player
 * on game round 1 or later.
 */
using UnityEngine;

namespace Solvenex
{
    public class ChallengeNpcFunction : NpcFunction
    {
        [HideInInspector]
        public System.Collections.Generic.List<DictionaryOfGameLanguageAndString> m_introDialog;
        /// <summary>
        /// Index of the next intro sentence. NextIntroSentence post-increments it, so
        /// IsEndIntroDialog turns true as soon as the last line has been handed out; an intro that
        /// restarts sets it back to 0.
        /// </summary>
        int m_introIndex = 0;
        [HideInInspector]
        public DictionaryOfGameLanguageAndString m_refuseDialog;
        [HideInInspector]
        public DictionaryOfGameLanguageAndString m_agreeDialog;
        [HideInInspector]
        public DictionaryOfGameLanguageAndString m_choiceDiaolog;
        [HideInInspector]
        public DictionaryOfGameLanguageAndString m_backDialog;
        /// <summary>
        /// Current yes/no pick, flipped by Left/Right and set by Confirm/Cancle; it starts false,
        /// so the panel's first pick is a no.
        /// </summary>
        bool isConfirm = false;

        bool isTalkStart = true;
        Animator anim;

        StageWay startStageWay;
        public string NextIntroSentence()
        {
            return m_introDialog[m_introIndex++][GameSettingMgr.singleton.language];
        }

        public bool IsEndIntroDialog()
        {
            if (m_introIndex >= m_introDialog.Count)
            {
                return true;
            }
            return false;
        }

        public bool IsHasIntroDialog()
        {
            return m_introDialog.Count > 0;
        }

        enum TalkingState
        {
            IntroTalk,            //第一次对话，简介
            ChoiceTalk,           //第二次对话，选项
            ConfirmTalk,          //第三次对话，承诺
            RefuseTalk,           //不承诺
            EndTalk,              //结束对话
        }

        /// <summary>
        /// m_lastState is where EndTalking and an interrupt return to. It starts as IntroTalk, the
        /// enum default, and becomes ChoiceTalk once a refuse or confirm reply finishes, so later
        /// talks skip the intro.
        /// </summary>
        TalkingState m_currentState;
        TalkingState m_lastState;
        /// <summary>
        /// Choice-phase flags: isHadChoiceDialog marks the prompt as spoken, endChoiceDialog makes
        /// ChoiceTalking open the panel instead of speaking, and isShowChoice marks the panel as
        /// open. All three are cleared when a talk ends or is interrupted.
        /// </summary>
        bool endChoiceDialog = false;
        bool isHadChoiceDialog = false;
        bool isShowChoice = false;

        NpcChallengeIntroUI challengeIntroUI;
        public override void Start()
        {
            base.Start();
            anim = GetComponent<Animator>();
            StartCoroutine(InitDelay());
            if (DailyTaskMgr.Instance.IsAgree)
            {
                m_currentState = TalkingState.ChoiceTalk;
                anim.Play("active", 0, 0);
            }

            else
            {
                anim.Play("challenge_cancel", 0, 0);
            }
        }

        void Init()
        {
            ddSystem.gameDataMgr.GetGameRound();
            Debug.Log("gameround : " + ddSystem.gameDataMgr.GetGameRound());
            // Any other case lifts the NPC 1000 units in y instead of deactivating it.
            if (Photon.Pun.PhotonNetwork.PlayerList.Length == 1 && ddSystem.gameDataMgr.GetGameRound() >= 1) // 0:round 1  1:round 1 2:round 2
            {
                this.gameObject.SetActive(true);
            }
            else
            {
                Vector3 pos = this.transform.position;
                pos.y = pos.y + 1000;
                this.transform.position = pos;
            }
        }

        System.Collections.IEnumerator InitDelay()
        {
            yield return new WaitForSeconds(1); // waiting Pun.PlayerList ready
            // The do-while waits at least one 0.5 s step even when the data is already loaded,
            // then polls until isLoadDataEnd is true, so Init reads the game round only after
            // loading.
            do
            {
                yield return new WaitForSeconds(0.5f); // waiting gameData complete
            } while (!ddSystem.gameDataMgr.isLoadDataEnd());
            Init();
        }
        public override bool Talking(bool isNeedTurn = false)
        {
            if (isTalkStart)
            {
                isTalkStart = false;
                anim.CrossFade("talk_start", 0.1f);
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
                //如果介绍语句说完直接跳转到选择语句
                if (m_currentState == TalkingState.IntroTalk && IsEndIntroDialog())
                {
                    m_currentState = TalkingState.ChoiceTalk;
                }


                // Refuse and confirm are checked before the choice below. A pick made in this call
                // is therefore dispatched as its reply at once, and it reaches EndTalk only on a
                // later call, after that reply has finished.
                if (m_currentState == TalkingState.RefuseTalk)
                {
                    m_lastState = TalkingState.ChoiceTalk;
                    m_currentState = TalkingState.EndTalk;
                }

                if (m_currentState == TalkingState.ConfirmTalk)
                {
                    m_lastState = TalkingState.ChoiceTalk;
                    m_currentState = TalkingState.EndTalk;
                }

                //选项被选择
                if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
                {
                    HideChoiceDialog();
                    if (isConfirm)
                    {
                        m_currentState = TalkingState.ConfirmTalk;
                        DailyTaskMgr.Instance.AgreeDailyTask();
                    }
                    else
                    {
                        m_currentState = TalkingState.RefuseTalk;
                    }
                }
            }
            switch (m_currentState)
            {
                case TalkingState.IntroTalk:
                    IntroTalking(isNeedTurn);
                    break;
                case TalkingState.ChoiceTalk:
                    ChoiceTalking(isNeedTurn);
                    break;
                case TalkingState.RefuseTalk:
                    RefuseTalking(isNeedTurn);
                    break;
                case TalkingState.ConfirmTalk:
                    ConfirmTalking(isNeedTurn);
                    break;
                case TalkingState.EndTalk:
                    EndTalking();
                    break;
            }
            return true;
        }

        public override void EndTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            isHadChoiceDialog = false;
            endChoiceDialog = false;
            isShowChoice = false;
            // After a finished refuse or confirm this is ChoiceTalk, so the next talk opens at the
            // prompt.
            m_currentState = m_lastState;
            if (!DailyTaskMgr.Instance.IsAgree)
            {
                isTalkStart = true;
                anim.Play("challenge_cancel", 0, 0);
            }
            
            // isConfirm still holds the last pick here. A yes goes to the challenge stage when the
            // task counts as agreed, and back to the start stage otherwise.
            if (isConfirm)
            {
                if (DailyTaskMgr.Instance.IsAgree)
                {
                    ChangeToChallengeStage();
                }
                else
                {
                    ChangeToStartStage();
                }
            }
        }

        private void IntroTalking(bool isNeedTurn = false)
        {
            // A finished (or empty) intro is not repeated: with no dialog box the talk goes on to
            // the choice.
            if (IsEndIntroDialog() && null == npc.dialogBox)
            {
                m_currentState = TalkingState.ChoiceTalk;
                ChoiceTalking(isNeedTurn);
            }
            else if (!(IsEndIntroDialog() && npc.dialogBox.isTalkingEnd))
            {
                if (null == npc.dialogBox)
                {
                    m_introIndex = 0;
                    npc.Talking(NextIntroSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(NextIntroSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.dialogBox.EndTaking();
                }
            }
        }

        /// <summary>
        /// Reads npc.dialogBox, so a box must exist. A no given after the task was already agreed
        /// speaks the back line; otherwise the refuse line is spoken. If text is still showing, it
        /// is ended and the talk goes to EndTalk, with ChoiceTalk as the next start.
        /// </summary>
        private void RefuseTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                if (DailyTaskMgr.Instance.IsAgree)
                {
                    npc.Talking(m_backDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                }
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_lastState = TalkingState.ChoiceTalk;
                m_currentState = TalkingState.EndTalk;
            }
        }

        /// <summary>
        /// Speaks the agree line if the task now counts as agreed, and the refuse line otherwise.
        /// Ending text that is still showing goes straight to EndTalk, and Talking's pre-step sets
        /// m_lastState.
        /// </summary>
        private void ConfirmTalking(bool isNeedTurn = false)
        {
            if (npc.dialogBox.isTalkingEnd)
            {
                if (DailyTaskMgr.Instance.IsAgree)
                {
                    npc.Talking(m_agreeDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else
                {
                    npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);

                }
                
                
                
            }
            else
            {
                npc.dialogBox.EndTaking();
                m_currentState = TalkingState.EndTalk;
            }
        }

        /// <summary>
        /// Repoints the current stage's first exit way at the ChallengeStage scene as a room way,
        /// then activates it; that exit must be a StageWay, because the as cast yields null
        /// otherwise.
        /// </summary>
        private void ChangeToChallengeStage()
        {
            startStageWay = ddSystem.stageCtrl.cur_stage.exit_ways[0] as StageWay;
            startStageWay.to_scene_name = "ChallengeStage";
            startStageWay.isRoomWay = true;
            ddSystem.stageCtrl.stageIndex = -1;
            ddSystem.stageCtrl.StageWayActive(startStageWay);
        }

        private void ChangeToStartStage()
        {
            ddSystem.stageCtrl.DestroyStageListObj();
            ddSystem.RestartGame();
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StartStage);
        }


        /// <summary>
        /// Works in two passes. The first speaks the prompt, or ends text still showing and marks
        /// the prompt as done. Once endChoiceDialog is set, the next pass opens the panel and sets
        /// isShowChoice, so the following Talking call resolves the pick.
        /// </summary>
        private void ChoiceTalking(bool isNeedTurn = false)
        {
            if (!endChoiceDialog)
            {
                isHadChoiceDialog = true;
                if (null == npc.dialogBox)
                {
                    npc.Talking(m_choiceDiaolog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
                }
                else if (npc.dialogBox.isTalkingEnd)
                {
                    npc.Talking(m_choiceDiaolog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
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

        private void ChangeChoice()
        {
            if (null != challengeIntroUI)
            {
            }
        }

        /// <summary>
        /// Left and Right both flip the pick, and only while the panel is open; other keys are
        /// ignored.
        /// </summary>
        public override void HandleInput(InputController.KeyType key)
        {
            switch (key)
            {
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    if (isShowChoice)
                    {
                        isConfirm = !isConfirm;
                        ChangeChoice();
                    }
                    break;
            }
        }

        private void ShowChoiceDialog()
        {

            // The panel is built once from a per-language prefab under the dialog layer, placed as
            // its first sibling, and reused afterwards; it is given this NPC as its talker.
            if (null == challengeIntroUI)
            {
                GameObject introUIObject = GameObject.Instantiate(Resources.Load("UI/Challenge/ChallengeIntroUI_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                introUIObject.transform.SetParent(UIMgr.Instance.dialog_layer);
                introUIObject.transform.localScale = Vector3.one;
                introUIObject.transform.localPosition = Vector3.zero;
                introUIObject.transform.SetSiblingIndex(0);
                challengeIntroUI = introUIObject.GetComponent<NpcChallengeIntroUI>();
                challengeIntroUI.talker = this.gameObject;
            }

            challengeIntroUI.gameObject.SetActive(true);
            challengeIntroUI.Show();

            // Set back to the origin because HideChoiceDialog parks the panel at 5000,5000; the
            // NPC's own speech is then ended.
            challengeIntroUI.transform.localPosition = Vector3.zero;
            npc.EndTalking();
            ChangeChoice();
        }



        private void ClickDialog(int index)
        {
            if (index == 0)
            {
                Confirm();
            }
            else
            {
                Cancle();
            }
        }

        /// <summary>
        /// Does nothing when the panel was never built, and that includes leaving isShowChoice
        /// unchanged.
        /// </summary>
        private void HideChoiceDialog()
        {
            if (null != challengeIntroUI)
            {
                isShowChoice = false;
                challengeIntroUI.transform.localPosition = new Vector3(5000, 5000, 0);
                challengeIntroUI.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The panel sits under the UI manager's dialog layer rather than under this NPC, so it has
        /// to be destroyed here explicitly.
        /// </summary>
        private void OnDestroy()
        {
            if (null != challengeIntroUI)
            {
                GameObject.Destroy(challengeIntroUI.gameObject);
            }
        }

        /// <summary>
        /// Acts only while the panel is open. It stores the pick and calls Talking, whose pre-step
        /// closes the panel and chooses the reply, provided the dialog box exists and has finished.
        /// </summary>
        private void Confirm()
        {
            if (isShowChoice)
            {
                isConfirm = true;
                Talking();//isNeedTurn
            }
        }

        private void Cancle()
        {
            if (isShowChoice)
            {
                isConfirm = false;
                Talking();//isNeedTurn
            }
        }

        /// <summary>
        /// Handles a cut-off by state. During the confirm reply the stage change still happens,
        /// chosen by the task's agree flag alone. At EndTalk the talk simply finishes. Anywhere
        /// else, the state falls back to m_lastState, an unfinished intro is rewound, the panel is
        /// hidden, and, if the task is not agreed, the talk-start animation is re-armed.
        /// </summary>
        public override void InterruptTalking()
        {
            npc.m_isTalking = false;
            base.EndTalking();
            isHadChoiceDialog = false;
            endChoiceDialog = false;
            isShowChoice = false;
            if (m_currentState == TalkingState.ConfirmTalk)
            {
                if (DailyTaskMgr.Instance.IsAgree)
                {
                    ChangeToChallengeStage();
                }
                else
                {
                    ChangeToStartStage();
                }
            }
            //已经说完所有对话
            else if (m_currentState == TalkingState.EndTalk)
            {
                EndTalking();
            }

            //n中断进介绍对话
            else
            {
                m_currentState = m_lastState;
                if (!IsEndIntroDialog())
                {
                    m_introIndex = 0;
                }
                //如果中断的时候，正处于选择对话，无法进入到确认对话，那么等同于自行结束
                if (m_currentState == TalkingState.EndTalk)
                {
                    m_lastState = TalkingState.ChoiceTalk;
                }
                HideChoiceDialog();
                if (!DailyTaskMgr.Instance.IsAgree)
                {
                    isTalkStart = true;
                    anim.Play("challenge_cancel", 0, 0);
                }
            }
        }



    }
}
