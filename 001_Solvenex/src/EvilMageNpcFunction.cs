/*
 * Runs a staged conversation for an NPC that offers the nightmare difficulty. Each Talking call
 * first moves the TalkingState forward if the dialog box has finished its text, then sends the
 * call to a helper that speaks one line. Intro lines come first, one per call, then a choice line,
 * then a two-option selection widget that HandleInput toggles. The next call applies Nightmare or
 * Normal difficulty to the focus hero and speaks the matching reply. EndTalking resets the
 * per-conversation flags and resumes at m_lastState, which a refusal sets to ChoiceTalk.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class EvilMageNpcFunction : NpcFunction
	{
		public List<DictionaryOfGameLanguageAndString> m_introDialog;
		/// <summary>
		/// Index of the next intro line. It equals m_introDialog.Count once the intro is finished,
		/// and only InterruptTalking rewinds it.
		/// </summary>
		private int m_introIndex;

		public DictionaryOfGameLanguageAndString m_nightmareDialog;
		public DictionaryOfGameLanguageAndString m_refuseDialog;

		public DictionaryOfGameLanguageAndString m_choiceDiaolog;
		public List<DictionaryOfGameLanguageAndString> m_selectionDialog;

		public GameObject choiceObj;
		/// <summary>
		/// True highlights option 0 (accept nightmare); false, which EndTalking restores,
		/// highlights option 1.
		/// </summary>
		private bool m_confirm;
		/// <summary>
		/// endChoiceDialog marks the choice line as done so the next ChoiceTalking opens the
		/// widget; isShowChoice is set once the widget is up and makes the next Talking resolve the
		/// choice.
		/// </summary>
		private bool endChoiceDialog;
		private bool isShowChoice;

		private bool isHadChoiceDialog;

		private DialogBoxSelection dialogBoxSelection;

		enum TalkingState
		{
			IntroTalk,
			ChoiceTalk,
			NightmareTalk,
			RefuseTalk,
			EndTalk,
		}
		private TalkingState m_currentState;
		/// <summary>
		/// State the next conversation resumes at; it starts as IntroTalk, the enum's default
		/// value.
		/// </summary>
		private TalkingState m_lastState;

		public string NextIntroSentence()
		{
			// Post-increments, so each call consumes one line; callers check IsEndIntroDialog
			// before calling.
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

		public override void Start()
		{
			base.Start();
			StartCoroutine(InitDelay());
		}

		private void Init()
		{
			if (ddSystem.gameDataMgr.IsHadGameRoundUp() == false)
			{
				Vector3 pos = transform.position;
				pos.y += 1000;
				transform.position = pos;
				if (GetComponent<Entity>())
				{
					GetComponent<Entity>().DestorySelf();
				}
			}
		}

		private IEnumerator InitDelay()
		{
			// Waits one second, then polls every half second until game data has loaded, because
			// Init reads the round-up state from that data.
			yield return new WaitForSeconds(1);
			while (true)
			{
				yield return new WaitForSeconds(0.5f);
				if (ddSystem.gameDataMgr.isLoadDataEnd())
				{
					break;
				}
			}
			Init();
		}

		public override bool Talking(bool isNeedTurn = false)
		{
			npc.m_isTalking = true;
			// State changes apply only when the box exists and has finished its text, so a press
			// while text is still showing goes to the current state's helper instead.
			if (npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
			{
				// On a call after the choice line has been spoken, mark it done so ChoiceTalking
				// opens the selection widget.
				if (m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog)
				{
					endChoiceDialog = true;
				}
				if (m_currentState == TalkingState.IntroTalk && IsEndIntroDialog())
				{
					m_currentState = TalkingState.ChoiceTalk;
				}
				if (m_currentState == TalkingState.RefuseTalk)
				{
					// After a refusal the next conversation starts at the choice, skipping the
					// intro.
					m_lastState = TalkingState.ChoiceTalk;
					m_currentState = TalkingState.EndTalk;
				}
				if (m_currentState == TalkingState.NightmareTalk)
				{
					// The nightmare path leaves m_lastState as it was, so the next conversation
					// resumes wherever it last pointed.
					m_currentState = TalkingState.EndTalk;
				}
				// This check runs last, so the NightmareTalk or RefuseTalk state it sets is
				// dispatched below in the same call and speaks its line. With three intro lines:
				// calls 1–3 speak them, call 4 moves to ChoiceTalk and speaks the choice line,
				// call 5 shows the widget, call 6 applies the difficulty and speaks the reply, and
				// call 7 ends the talk.
				if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
				{
					HideChoiceDialog();
					if (m_confirm)
					{
						focus_hero.ChangeDifficultyModeInGame(GameDifficultyMode.DifficultyMode.Nightmare);
						m_currentState = TalkingState.NightmareTalk;
					}
					else
					{
						focus_hero.ChangeDifficultyModeInGame(GameDifficultyMode.DifficultyMode.Normal);
						m_currentState = TalkingState.RefuseTalk;
					}
				}
			}
			switch (m_currentState)
			{
				case TalkingState.IntroTalk:
					// IntroTalk is served by NightmareTalking, which plays the intro lines.
					NightmareTalking(isNeedTurn);
					break;
				case TalkingState.ChoiceTalk:
					ChoiceTalking(isNeedTurn);
					break;
				case TalkingState.RefuseTalk:
					RefuseTalking(isNeedTurn);
					break;
				case TalkingState.NightmareTalk:
					NightmareTalk(isNeedTurn);
					break;
				case TalkingState.EndTalk:
					EndTalking();
					break;
				default:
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
			// Resume point for the next conversation; m_confirm is reset so the widget next opens
			// on option 1.
			m_currentState = m_lastState;
			m_confirm = false;
		}

		private void NightmareTalking(bool isNeedTurn = false)
		{
			// Speaks the next intro line while lines remain and the box is absent or idle. While
			// text is still showing, EndTaking is called on the box and the index does not
			// advance.
			if (!IsEndIntroDialog() || (null != npc.dialogBox && !npc.dialogBox.isTalkingEnd))
			{
				if (null == npc.dialogBox)
				{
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
			else
			{
				// No intro lines and no dialog box yet: go straight to the choice.
				m_currentState = TalkingState.ChoiceTalk;
				ChoiceTalking(isNeedTurn);
			}
		}

		private void RefuseTalking(bool isNeedTurn = false)
		{
			if (npc.dialogBox.isTalkingEnd)
			{
				npc.Talking(m_refuseDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
			}
			else
			{
				npc.dialogBox.EndTaking();
				m_lastState = TalkingState.ChoiceTalk;
				m_currentState = TalkingState.EndTalk;
			}
		}

		private void NightmareTalk(bool isNeedTurn = false)
		{
			if (npc.dialogBox.isTalkingEnd)
			{
				npc.Talking(m_nightmareDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
			}
			else
			{
				npc.dialogBox.EndTaking();
				m_currentState = TalkingState.EndTalk;
			}
		}

		/// <summary>
		/// Option 0 is highlighted when m_confirm is true, option 1 otherwise.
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

		private void ChoiceTalking(bool isNeedTurn = false)
		{
			// The first pass speaks the choice line and sets isHadChoiceDialog. The next Talking
			// call then sets endChoiceDialog, and this method shows the widget.
			if (!endChoiceDialog)
			{
				isHadChoiceDialog = true;
				if (null == npc.dialogBox || npc.dialogBox.isTalkingEnd)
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
				ShowChoiceDialog();
				isShowChoice = true;
			}
		}

		public override void HandleInput(InputController.KeyType key)
		{
			switch (key)
			{
				case InputController.KeyType.Left:
				case InputController.KeyType.Right:
					if (isShowChoice)
					{
						// Left and Right both flip between the two options.
						m_confirm = !m_confirm;
						SelectChange();
					}
					break;
				default:
					break;
			}
		}

		private void ShowChoiceDialog()
		{
			if (null == dialogBoxSelection)
			{
				// Created once, from the per-language prefab under UI/ named after choiceObj;
				// later calls reuse it.
				GameObject selectionObj = Instantiate(Resources.Load("UI/" + choiceObj.name + "_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
				selectionObj.transform.SetParent(UIMgr.Instance.transform);
				selectionObj.transform.localScale = Vector3.one;
				selectionObj.transform.localPosition = Vector3.zero;
				selectionObj.transform.SetSiblingIndex(0);

				dialogBoxSelection = selectionObj.GetComponent<DialogBoxSelection>();
			}
			dialogBoxSelection.SetText(0, m_selectionDialog[0][GameSettingMgr.singleton.language]);
			dialogBoxSelection.SetText(1, m_selectionDialog[1][GameSettingMgr.singleton.language]);
			SelectChange();
			// Projects the NPC's tip through the main camera to screen space and back through the
			// UI camera, with z flattened to 0, so the widget sits over the NPC.
			Vector3 p = Camera.main.WorldToScreenPoint(npc.tip.position);
			Vector3 pos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(p);
			pos.z = 0;
			dialogBoxSelection.transform.position = pos;

			npc.EndTalking();
		}

		private void HideChoiceDialog()
		{
			if (dialogBoxSelection != null)
			{
				// Moved far away rather than destroyed, so ShowChoiceDialog can reuse it.
				dialogBoxSelection.transform.localPosition = new Vector3(5000, 5000, 0);
			}
		}

		private void OnDestroy()
		{
			// The widget is parented to UIMgr, not to this object, so it has to be destroyed here.
			if (dialogBoxSelection != null)
			{
				Destroy(dialogBoxSelection.gameObject);
			}
		}

		public override void InterruptTalking()
		{
			base.InterruptTalking();
			// An interrupted intro restarts from its first line; a finished intro stays finished.
			if (!IsEndIntroDialog())
			{
				m_introIndex = 0;
			}
			HideChoiceDialog();
		}
	}
}
