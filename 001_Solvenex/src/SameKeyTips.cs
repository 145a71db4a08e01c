/*
 * Runs a two-choice dialog where index 0 is the no button and index 1 is the yes button. Show
 * fills the texts and starts on no. Keyboard input through HandleInput, message input through
 * HandleInputOnNet and mouse input all move the highlight. Confirming hides the dialog and
 * broadcasts ChoiceEnd with the choice to sendMsgObj, which defaults to the parent when the caller
 * left it unset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class SameKeyTips : MonoBehaviour
	{
		[System.NonSerialized] public string tips_string;
		[System.NonSerialized] public string no_string;
		[System.NonSerialized] public string yes_string;
		[System.NonSerialized] public Transform sendMsgObj;
		private TextMeshProUGUI tips_text;
		private TextMeshProUGUI no_text;
		private TextMeshProUGUI yes_text;
		private int current_index;
		private DDSystem ddSystem;
		private bool isInitTextStr;
		private bool isCanInput = true;

		private void Start()
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			if (sendMsgObj == null)
			{
				sendMsgObj = transform.parent;
			}
		}

		/// <summary>
		/// Runs once, so the yes and no strings are read in the language active at the first Show
		/// and reused afterwards.
		/// </summary>
		private void InitTextStr()
		{
			if (isInitTextStr)
			{
				return;
			}
			isInitTextStr = true;
			tips_text = transform.Find("tips_str").GetComponent<TextMeshProUGUI>();
			no_text = transform.Find("no_text/Text").GetComponent<TextMeshProUGUI>();
			yes_text = transform.Find("yes_text/Text").GetComponent<TextMeshProUGUI>();
			no_string = UITextCtrl.Instance.no_str[GameSettingMgr.singleton.language];
			yes_string = UITextCtrl.Instance.yes_str[GameSettingMgr.singleton.language];
		}

		public void HandleInputOnNet(UIInputEventMessage uiInputEvent)
		{
			// The key is matched by name, so input_key must print as a KeyType member name, and
			// Enum.Parse throws otherwise. The selection is copied from the message instead of
			// toggled, so the highlight matches the index the message carries.
			InputController.KeyType m = (InputController.KeyType) System.Enum.Parse(typeof(InputController.KeyType), uiInputEvent.input_key.ToString());
			switch (m)
			{
				case InputController.KeyType.Left:
				case InputController.KeyType.Right:
					ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
					current_index = uiInputEvent.selected_index;
					ShowSelected();
					break;
			}
		}

		/// <summary>
		/// Left and Right both toggle between the two buttons, and EXIT forces no before
		/// confirming. The method returns the index after handling, so a caller can read the choice
		/// made by PickUp or EXIT. isCanInput is not checked here.
		/// </summary>
		public int HandleInput(InputController.KeyType input)
		{
			switch (input)
			{
				case InputController.KeyType.Left:
					ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
					if (current_index == 0)
					{
						current_index = 1;
					}
					else
					{
						current_index = 0;
					}
					ShowSelected();
					break;
				case InputController.KeyType.Right:
					ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
					if (current_index == 0)
					{
						current_index = 1;
					}
					else
					{
						current_index = 0;
					}
					ShowSelected();
					break;
				case InputController.KeyType.PickUp:
					ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
					Confirm();
					break;
				case InputController.KeyType.EXIT:
					current_index = 0;
					Confirm();
					break;
			}
			return current_index;
		}

		private void ShowSelected()
		{
			// Each button's highlight is the first Image found under its button object, which is
			// the parent of its text.
			if (current_index == 0)
			{
				no_text.transform.parent.GetComponentInChildren<Image>().enabled = true;
				yes_text.transform.parent.GetComponentInChildren<Image>().enabled = false;
			}
			else
			{
				no_text.transform.parent.GetComponentInChildren<Image>().enabled = false;
				yes_text.transform.parent.GetComponentInChildren<Image>().enabled = true;
			}
		}

		private void Confirm()
		{
			bool isYes = false;
			if (current_index == 0)
			{
				isYes = false;
			}
			else
			{				
				isYes = true;
			}
			Hide();
			// BroadcastMessage reaches sendMsgObj and all of its children, so every ChoiceEnd
			// receiver below it gets the bool.
			sendMsgObj.BroadcastMessage("ChoiceEnd", isYes);
		}

		public void Show(bool isCanInput = true)
		{
			this.isCanInput = isCanInput;
			InitTextStr();
			gameObject.SetActive(true);
			current_index = 0;
			ShowSelected();
			tips_text.text = tips_string;
			no_text.text = no_string;
			yes_text.text = yes_string;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void MouseOver(int index)
		{
			if (!isCanInput) return;
			// The sound plays only when the hovered index changes. The index is then forwarded to
			// sendMsgObj, which does not need a receiver.
			if (current_index != index)
			{
				ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
			}
			current_index = index;
			ShowSelected();
			sendMsgObj.SendMessage("HandleMouseOverInputFromChild", index, SendMessageOptions.DontRequireReceiver);
		}

		public void MouseClick()
		{
			if (!isCanInput) return;
			ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
			sendMsgObj.SendMessage("HandleMouseClickInputFromChild", current_index, SendMessageOptions.DontRequireReceiver);
			Confirm();
		}
	}
}
