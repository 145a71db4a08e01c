/*
 * Shows icons for up to three local daily tasks, plus a hover tooltip with the hovered task's
 * intro in the current language. Awake caches the child widgets and one tooltip anchor per slot.
 * Start fills the icon slots once from DailyTaskMgr, and OnMouseEnter and OnMouseExit toggle the
 * tooltip. Show and Hide move the panel instead of deactivating it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Solvenex;
using UnityEngine.UI;

public class ChallengeTipsUI : MonoBehaviour
{
	private Transform icon_1;

	private Image icon_1_icon;

	private Transform icon_2;

	private Image icon_2_icon;

	private Transform icon_3;

	private Image icon_3_icon;

	private Transform intro;

	private TextMeshProUGUI intro_text;

	/// <summary>
	/// Tooltip anchor for each icon slot, indexed like the slots. Awake adds three entries 100
	/// units apart in x, so OnMouseEnter only accepts indexes 0 to 2.
	/// </summary>
	private List<Vector3> intro_pos_list = new List<Vector3>();

	private Vector3 tarPos = Vector3.zero;

	/// <summary>
	/// Off-screen position used by Hide. The GameObject stays active while hidden.
	/// </summary>
	private Vector3 farPos = new Vector3(-10000f, -10000f, 0f);

	private void Awake()
	{
		icon_1 = base.transform.Find("icon_1");
		icon_1_icon = icon_1.Find("icon").GetComponent<Image>();
		icon_2 = base.transform.Find("icon_2");
		icon_2_icon = icon_2.Find("icon").GetComponent<Image>();
		icon_3 = base.transform.Find("icon_3");
		icon_3_icon = icon_3.Find("icon").GetComponent<Image>();
		intro = base.transform.Find("intro");
		intro_text = intro.Find("intro_text").GetComponent<TextMeshProUGUI>();
		intro_pos_list.Add(new Vector3(30f, 310f, 0f));
		intro_pos_list.Add(new Vector3(130f, 310f, 0f));
		intro_pos_list.Add(new Vector3(230f, 310f, 0f));
	}

	private void Start()
	{
		// Each entry is an index into dailyTaskInfoList. Slots without a task are deactivated, and
		// with more than three tasks only the first three get a slot.
		List<int> localTaskList = DailyTaskMgr.Instance.GetLocalTaskList();
		if (localTaskList.Count == 0)
		{
			icon_1.gameObject.SetActive(false);
			icon_2.gameObject.SetActive(false);
			icon_3.gameObject.SetActive(false);
		}
		else if (localTaskList.Count == 1)
		{
			DailyTaskMgr.DailyTaskInfo dailyTaskInfo = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
			icon_1_icon.sprite = dailyTaskInfo.icon;
			// SetNativeSize resizes the Image to the sprite's own pixel size.
			icon_1_icon.SetNativeSize();
			icon_2.gameObject.SetActive(false);
			icon_3.gameObject.SetActive(false);
		}
		else if (localTaskList.Count == 2)
		{
			DailyTaskMgr.DailyTaskInfo firstTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
			icon_1_icon.sprite = firstTask.icon;
			icon_1_icon.SetNativeSize();
			DailyTaskMgr.DailyTaskInfo secondTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[1]];
			icon_2_icon.sprite = secondTask.icon;
			icon_2_icon.SetNativeSize();
			icon_3.gameObject.SetActive(false);
		}
		else
		{
			DailyTaskMgr.DailyTaskInfo firstTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[0]];
			icon_1_icon.sprite = firstTask.icon;
			icon_1_icon.SetNativeSize();
			DailyTaskMgr.DailyTaskInfo secondTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[1]];
			icon_2_icon.sprite = secondTask.icon;
			icon_2_icon.SetNativeSize();
			DailyTaskMgr.DailyTaskInfo thirdTask = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[2]];
			icon_3_icon.sprite = thirdTask.icon;
			icon_3_icon.SetNativeSize();
		}
		intro.gameObject.SetActive(false);
	}

	public void Show()
	{
		base.transform.localPosition = tarPos;
	}

	public void Hide()
	{
		base.transform.localPosition = farPos;
	}

	/// <summary>
	/// The task list is fetched again instead of cached. index must be below both the task count
	/// and three, or a list lookup throws.
	/// </summary>
	public void OnMouseEnter(int index)
	{
		intro.gameObject.SetActive(true);
		List<int> localTaskList = DailyTaskMgr.Instance.GetLocalTaskList();
		DailyTaskMgr.DailyTaskInfo dailyTaskInfo = DailyTaskMgr.Instance.dailyTaskInfoList[localTaskList[index]];
		intro_text.text = dailyTaskInfo.intro[GameSettingMgr.singleton.language];
		intro.transform.localPosition = intro_pos_list[index];
	}

	public void OnMouseExit()
	{
		intro.gameObject.SetActive(false);
	}
}
