/*
 * Runs a staged conversation for a gate-keeping NPC: first-meet lines, then a choice line, then a
 * two-option widget that HandleInput toggles. Accepting opens the gate when every hero has a
 * weapon and otherwise plays the no-weapon lines; refusing plays a refusal line. Each Talking call
 * first moves the state forward if the dialog box has finished, then sends the call to a helper
 * that speaks one line. The gate opens through an RPC to all clients, after which the NPC stays in
 * DefaultTalk. Init jumps straight to that end state when the round is 1 or lower and IsFirstDeath
 * is false, and moves the NPC away after round 1.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class MisteryNpcFunction : NpcFunction
	{
		public List<DictionaryOfGameLanguageAndString> m_withoutWeaponDialog;
		/// <summary>
		/// Index of the next no-weapon line; Talking resets it to 0 after the last one so the lines
		/// play again next time.
		/// </summary>
		private int m_withoutWeaponIndex;

		public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
		/// <summary>
		/// First-meet index; only InterruptTalking rewinds it, and only before the lines are
		/// finished.
		/// </summary>
		private int m_firstMeetIndex;
		
		public DictionaryOfGameLanguageAndString m_openDoorDialog;
		public DictionaryOfGameLanguageAndString m_refuseDialog;

		public DictionaryOfGameLanguageAndString m_choiceDiaolog;
		public List<DictionaryOfGameLanguageAndString> m_selectionDialog;

		public GameObject choiceObj; 
		public Gate gate;
		private bool m_confirm;
		/// <summary>
		/// Set after the gate opens; it makes EndTalking switch to DefaultTalk instead of
		/// m_lastState.
		/// </summary>
		private bool isShowDefaultDialog;
		private bool endChoiceDialog;
		private bool isShowChoice;

		private bool isHadChoiceDialog;

		private DialogBoxSelection dialogBoxSelection;

		enum TalkingState
		{
			FirstMeetTalk,
			WithoutWeaponTalk,
			ChoiceTalk,
			OpenDoorTalk,
			RefuseTalk,
			DefaultTalk,
			EndTalk,
		}
		private TalkingState m_currentState;
		/// <summary>
		/// Resume state for the next conversation: FirstMeetTalk by default, and ChoiceTalk after a
		/// refusal or the no-weapon lines.
		/// </summary>
		private TalkingState m_lastState;

		public string NextWithoutWeaponSentence()
		{
			return m_withoutWeaponDialog[m_withoutWeaponIndex++][GameSettingMgr.singleton.language];
		}

		public bool IsEndWithoutWeaponDialog()
		{
			if (m_withoutWeaponIndex >= m_withoutWeaponDialog.Count)
			{
				return true;
			}
			return false;
		}

		public bool IsHadWithoutWeaponDialog()
		{
			return m_withoutWeaponDialog.Count > 0;
		}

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

		public override void Awake()
		{
			base.Awake();
		}

		public override void Start()
		{
			base.Start();
			StartCoroutine(Init());
		}

		private IEnumerator Init()
		{
			// Waits one second, then checks once a second until game data has loaded.
			yield return new WaitForSeconds(1);
			while (true)
			{
				if (ddSystem.gameDataMgr.isLoadDataEnd())
				{
					break;
				}
				yield return new WaitForSeconds(1);
			}
			// After round 1 the NPC is moved 1000 units up.
			if (ddSystem.gameDataMgr.GetGameRound() > 1)
			{
				Vector3 pos = transform.position;
				pos.y += 1000;
				transform.position = pos;
			}
			else if (!ddSystem.gameDataMgr.IsFirstDeath())
			{
				// Both states are set, so EndTalking keeps returning to DefaultTalk.
				m_currentState = TalkingState.DefaultTalk;
				m_lastState = TalkingState.DefaultTalk;
				if (gate != null)
				{
					gate.OpenGate();
				}
			}
		}

		public override bool Talking(bool isNeedTurn = false)
		{
			npc.m_isTalking = true;
			// State changes apply only once the box has finished its text.
			if (npc.dialogBox != null && npc.dialogBox.isTalkingEnd)
			{
				if (m_currentState == TalkingState.ChoiceTalk && isHadChoiceDialog)
				{
					endChoiceDialog = true;
				}
				if (m_currentState == TalkingState.FirstMeetTalk && IsEndFirstMeetDialog())
				{
					m_currentState = TalkingState.ChoiceTalk;
				}
				if (m_currentState == TalkingState.RefuseTalk)
				{
					m_lastState = TalkingState.ChoiceTalk;
					m_currentState = TalkingState.EndTalk;
				}
				// After the last no-weapon line, rewinds the index and ends the talk, resuming at
				// the choice next time.
				if (IsEndWithoutWeaponDialog() && m_currentState == TalkingState.WithoutWeaponTalk)
				{
					m_withoutWeaponIndex = 0;
					m_lastState = TalkingState.ChoiceTalk;
					m_currentState = TalkingState.EndTalk;
				}
				// Reaching here in OpenDoorTalk means its line has finished, so the door opens
				// through the RPC.
				if (m_currentState == TalkingState.OpenDoorTalk)
				{
					OpenDoor();
					m_currentState = TalkingState.EndTalk;
					isShowDefaultDialog = true;
				}
				// Runs last, so the state chosen here is dispatched below and speaks its first
				// line in this call. Accepting while any hero lacks a weapon leads to
				// WithoutWeaponTalk rather than the gate.
				if (m_currentState == TalkingState.ChoiceTalk && isShowChoice)
				{
					HideChoiceDialog();
					if (m_confirm)
					{
						if (!ddSystem.IsAllHeroHadWeapon())
						{
							m_currentState = TalkingState.WithoutWeaponTalk;
						}
						else
						{
							m_currentState = TalkingState.OpenDoorTalk;
						}
					}
					else
					{
						m_currentState = TalkingState.RefuseTalk;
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
				case TalkingState.OpenDoorTalk:
					OpenDoorTalking(isNeedTurn);
					break;
				case TalkingState.WithoutWeaponTalk:
					WithoutWeaponTalking(isNeedTurn);
					break;
				case TalkingState.EndTalk:
					EndTalking();
					break;
				case TalkingState.DefaultTalk:
					// DefaultTalk hands the call to the NPC's own talk.
					npc.Talking(isNeedTurn);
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
			m_currentState = m_lastState;
			m_confirm = false;

			// Also hidden here, because HideChoiceDialog clears isShowChoice as well.
			HideChoiceDialog();
			if (isShowDefaultDialog)
			{
				m_currentState = TalkingState.DefaultTalk;
			}
		}

		private void FirstMeetTalking(bool isNeedTurn = false)
		{
			// Speaks the next first-meet line when the box is absent or idle; while text is
			// showing, EndTaking is called and the index stays. Once the lines are used up and the
			// box is idle, Talking has already switched to ChoiceTalk.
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

		private void ChoiceTalking(bool isNeedTurn = false)
		{
			// Same two steps as the mage: the choice line first, then the widget on the following
			// call through endChoiceDialog.
			if (!endChoiceDialog)
			{
				isHadChoiceDialog = true;
				if (npc.dialogBox.isTalkingEnd)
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
						m_confirm = !m_confirm;
						SelectChange();
					}
					break;
				default:
					break;
			}
		}

		private void SelectChange()
		{
			if (null != dialogBoxSelection)
			{
				// Option 0 is accept, highlighted when m_confirm is true; the default, false,
				// highlights option 1.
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

		private void ShowChoiceDialog()
		{
			if (null == dialogBoxSelection)
			{
				// Built once from the per-language prefab under UI/ and reused afterwards; then
				// placed over the NPC's tip through screen space.
				GameObject obj = Instantiate(Resources.Load("UI/" + choiceObj.name + "_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
				obj.transform.SetParent(UIMgr.Instance.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.SetSiblingIndex(0);

				dialogBoxSelection = obj.GetComponent<DialogBoxSelection>();
			}
			dialogBoxSelection.SetText(0, m_selectionDialog[0][GameSettingMgr.singleton.language]);
			dialogBoxSelection.SetText(1, m_selectionDialog[1][GameSettingMgr.singleton.language]);
			SelectChange();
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
				isShowChoice = false;
				// Moved far away rather than destroyed, so it can be shown again.
				dialogBoxSelection.transform.localPosition = new Vector3(5000, 5000, 0);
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

		private void OpenDoorTalking(bool isNeedTurn = false)
		{
			// Acts only while the gate is closed. The first call speaks the line; the next one
			// ends the box, destroys the widget and opens the door.
			if (!gate.isOpen)
			{
				if (npc.dialogBox.isTalkingEnd)
				{
					npc.Talking(m_openDoorDialog[GameSettingMgr.singleton.language], false, focus_hero.isUseJoystick, isNeedTurn);
				}
				else
				{
					npc.dialogBox.EndTaking();
					Destroy(dialogBoxSelection.gameObject);
					OpenDoor();
					m_currentState = TalkingState.EndTalk;
					isShowDefaultDialog = true;
				}
			}
		}

		private void WithoutWeaponTalking(bool isNeedTurn = false)
		{
			if (!IsEndWithoutWeaponDialog() || !npc.dialogBox.isTalkingEnd)
			{
				if (npc.dialogBox.isTalkingEnd)
				{
					npc.Talking(NextWithoutWeaponSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
				}
				else
				{
					npc.dialogBox.EndTaking();
				}
			}
		}

		public override void InterruptTalking()
		{
			base.InterruptTalking();
			// An interrupted first meeting restarts from its first line.
			if (!IsEndFirstMeetDialog())
			{
				m_firstMeetIndex = 0;
			}
			HideChoiceDialog();
		}

		[Photon.Pun.PunRPC]
		protected void RpcOpenGate()
		{
			if (gate != null)
			{
				gate.OpenGate();
			}
			// Runs on every client, so all of them switch the NPC to DefaultTalk.
			m_currentState = TalkingState.DefaultTalk;
		}

		public void OpenDoor()
		{
			// The RPC is sent only from the client that owns the focus hero.
			if (focus_hero.IsOwner)
			{
				photonView.RPC("RpcOpenGate", Photon.Pun.RpcTarget.All);
			}
		}
	}
}
