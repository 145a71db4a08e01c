/*
 * Runs the challenge prompt opened from an NPC: it lists the current daily tasks and lets the
 * player pick one of two options. Show fills up to three task slots, picks the initial option from
 * DailyTaskMgr.IsAgree, adds a GraphicRaycaster to the parent if missing, subscribes to input
 * events and switches the input layer to Listener. Keyboard or controller input arrives through
 * onNotify and HandleInput, and pointer input through MenuOver and MenuClick. Confirming restores
 * the input layer, unsubscribes, removes any raycaster Show added and sends ClickDialog with the
 * choice to talker.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class NpcChallengeIntroUI : MonoBehaviour, Observer
	{
		private void Awake()
		{
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.name_text = base.transform.Find("name").GetComponent<TextMeshProUGUI>();
			this.name_text.text = UITextCtrl.Instance.challenge_str[GameSettingMgr.singleton.language];
			this.intro_1 = base.transform.Find("intro/intro/intro_1");
			this.intro_1_icon = base.transform.Find("intro/intro/intro_1/intro_icon").GetComponent<Image>();
			this.intro_1_text = base.transform.Find("intro/intro/intro_1/intro_text").GetComponent<TextMeshProUGUI>();
			this.intro_2 = base.transform.Find("intro/intro/intro_2");
			this.intro_2_icon = base.transform.Find("intro/intro/intro_2/intro_icon").GetComponent<Image>();
			this.intro_2_text = base.transform.Find("intro/intro/intro_2/intro_text").GetComponent<TextMeshProUGUI>();
			this.intro_3 = base.transform.Find("intro/intro/intro_3");
			this.intro_3_icon = base.transform.Find("intro/intro/intro_3/intro_icon").GetComponent<Image>();
			this.intro_3_text = base.transform.Find("intro/intro/intro_3/intro_text").GetComponent<TextMeshProUGUI>();
			this.agree_text = base.transform.Find("Save/action_name").GetComponent<TextMeshProUGUI>();
			this.back_text = base.transform.Find("Back/action_name").GetComponent<TextMeshProUGUI>();
		}

		public void Show()
		{
			this.InitTaskList();
			this.ContentUnlock();
			this.ShowSelectItem();
			// A canvas needs a GraphicRaycaster for pointer events, so the MenuOver and MenuClick
			// hooks can fire; the flag records that this object added it.
			if (!base.transform.parent.GetComponent<GraphicRaycaster>())
			{
				base.transform.parent.gameObject.AddComponent<GraphicRaycaster>();
				this.bAddGraphicRaycaster = true;
			}
			this.isCanInput = true;
			InputListeningSub.GetInstance().addObserver(this);
			// Saved so that ComfirmItem can restore the previous layer.
			this.old_inputLayer = this.ddSystem.inputCtrl.inputLayer;
			this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
		}

		private void InitTaskList()
		{
			List<int> localTaskList = DailyTaskMgr.Instance.GetLocalTaskList();
			// With no list, a single placeholder entry for task 0 is used so the first slot is
			// still filled.
			if (localTaskList == null)
			{
				localTaskList = new List<int>();
				localTaskList.Add(0);
			}
			// One task hides slots 2 and 3, two tasks hide slot 3, and any other count fills all
			// three from the first three entries.
			if (localTaskList.Count == 1)
			{
				DailyTaskMgr.DailyTaskInfo firstTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
				this.intro_1_icon.sprite = firstTask.icon;
				this.intro_1_text.text = firstTask.intro[GameSettingMgr.singleton.language];
				this.intro_2.gameObject.SetActive(false);
				this.intro_3.gameObject.SetActive(false);
			}
			else if (localTaskList.Count == 2)
			{
				DailyTaskMgr.DailyTaskInfo firstTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
				this.intro_1_icon.sprite = firstTask.icon;
				this.intro_1_text.text = firstTask.intro[GameSettingMgr.singleton.language];
				DailyTaskMgr.DailyTaskInfo secondTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[1]];
				this.intro_2_icon.sprite = secondTask.icon;
				this.intro_2_text.text = secondTask.intro[GameSettingMgr.singleton.language];
				this.intro_3.gameObject.SetActive(false);
			}
			else
			{
				DailyTaskMgr.DailyTaskInfo firstTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
				this.intro_1_icon.sprite = firstTask.icon;
				this.intro_1_text.text = firstTask.intro[GameSettingMgr.singleton.language];
				DailyTaskMgr.DailyTaskInfo secondTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[1]];
				this.intro_2_icon.sprite = secondTask.icon;
				this.intro_2_text.text = secondTask.intro[GameSettingMgr.singleton.language];
				DailyTaskMgr.DailyTaskInfo thirdTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[2]];
				this.intro_3_icon.sprite = thirdTask.icon;
				this.intro_3_text.text = thirdTask.intro[GameSettingMgr.singleton.language];
			}
		}

		private void ContentUnlock()
		{
			this.back_text.text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
			// If already agreed, the selection starts on index 1 and the Save button label shows
			// the disagree text. Otherwise it starts on 0 with the agree text.
			if (DailyTaskMgr.Instance.IsAgree)
			{
				this.m_index = 1;
				this.agree_text.text = UITextCtrl.Instance.challenge_disagree_str[GameSettingMgr.singleton.language];
				return;
			}
			this.m_index = 0;
			this.agree_text.text = UITextCtrl.Instance.challenge_agree_str[GameSettingMgr.singleton.language];
		}

		public void HandleInput(InputController.KeyType input)
		{
			if (!this.isCanInput)
			{
				return;
			}
			switch (input)
			{
			case InputController.KeyType.Left:
				this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
				if (this.m_index == 0)
				{
					// Left wraps from the first item to the last. Otherwise the index only
					// decreases, so with two items 0→1 and 1→0.
					this.m_index = this.menu_list.Count - 1;
				}
				else
				{
					this.m_index = (this.m_index - 1) % this.menu_list.Count;
				}
				this.ShowSelectItem();
				break;
			case InputController.KeyType.Right:
				this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
				// Right wraps past the end: with two items, 1 becomes 0.
				this.m_index = (this.m_index + 1) % this.menu_list.Count;
				this.ShowSelectItem();
				break;
			case InputController.KeyType.PickUp:
				this.ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
				this.ComfirmItem();
				break;
			}
		}

		private void ShowSelectItem()
		{
			for (int i = 0; i < this.menu_list.Count; i++)
			{
				// Exactly the selected highlight object is active.
				if (i == this.m_index)
				{
					this.menu_list[i].SetActive(true);
				}
				else
				{
					this.menu_list[i].SetActive(false);
				}
			}
		}

		private void ComfirmItem()
		{
			// Input routing is restored before the result is sent, so the talker handles it with
			// normal input.
			this.ddSystem.inputCtrl.inputLayer = this.old_inputLayer;
			InputListeningSub.GetInstance().removeObserver(this);
			this.isCanInput = false;
			// Index 0 sends ClickDialog 0 and index 1 sends 1. Any other index sends nothing, but
			// input is still released.
			switch (this.m_index)
			{
			case 0:
				this.Confirm();
				break;
			case 1:
				this.Cancel();
				break;
			}
			// Only removes a raycaster that Show added itself.
			if (this.bAddGraphicRaycaster)
			{
				this.bAddGraphicRaycaster = false;
				UnityEngine.Object.Destroy(base.transform.parent.gameObject.GetComponent<GraphicRaycaster>());
			}
		}

		private void Confirm()
		{
			// RequireReceiver makes Unity log an error if talker has no ClickDialog receiver.
			this.talker.SendMessage("ClickDialog", 0, SendMessageOptions.RequireReceiver);
		}

		private void Cancel()
		{
			this.talker.SendMessage("ClickDialog", 1, SendMessageOptions.RequireReceiver);
		}

		public void MenuOver(int index)
		{
			if (!this.isCanInput)
			{
				return;
			}
			// The sound plays only when hovering actually changes the selection.
			if (this.m_index != index)
			{
				this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
			}
			this.m_index = index;
			this.ShowSelectItem();
		}

		public void MenuClick(int index)
		{
			if (!this.isCanInput)
			{
				return;
			}
			this.ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
			this.m_index = index;
			this.ShowSelectItem();
			this.ComfirmItem();
		}

		public void onNotify(ObEvent obEvent)
		{
			// Only button-press events are handled; the key comes from the InputListeningData
			// payload.
			if (obEvent.type == ObEventType.ButtomWasPressed)
			{
				this.HandleInput(((InputListeningData)obEvent.obj).input_key);
			}
		}

		public void ClearSelfFromSub()
		{
			InputListeningSub.GetInstance().removeObserver(this);
		}

		private void OnDestroy()
		{
			this.ClearSelfFromSub();
		}

		private DDSystem ddSystem;

		private TextMeshProUGUI name_text;

		private Transform intro_1;

		private Image intro_1_icon;

		private TextMeshProUGUI intro_1_text;

		private Transform intro_2;

		private Image intro_2_icon;

		private TextMeshProUGUI intro_2_text;

		private Transform intro_3;

		private Image intro_3_icon;

		private TextMeshProUGUI intro_3_text;

		private int m_index;

		public List<GameObject> menu_list;

		/// <summary>
		/// Must be set before a choice is confirmed, since Confirm and Cancel send ClickDialog to
		/// it.
		/// </summary>
		[HideInInspector]
		public GameObject talker;

		private InputController.InputLayer old_inputLayer;

		private bool bAddGraphicRaycaster;

		private TextMeshProUGUI agree_text;

		private TextMeshProUGUI back_text;

		/// <summary>
		/// Gates HandleInput, MenuOver and MenuClick. Show sets it and ComfirmItem clears it, so
		/// input after a choice is ignored.
		/// </summary>
		private bool isCanInput = true;
	}
}
