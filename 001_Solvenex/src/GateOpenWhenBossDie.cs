/*
 * Opens the gate after a delay once the boss dies or its reference becomes null. A loaded profile
 * that records a monster kill opens the gate right away, and otherwise checks begin after one
 * second. DelayOpenGate gives up early when Gate.IsCanOpen refuses.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
public class GateOpenWhenBossDie : MonoBehaviour
{
	public Monster boss;

	private Gate gate;

	private DDSystem ddSystem;

	private GameStageCtrl stageCtrl;

	private bool isOpened;

	private bool isRealOpened;

	private bool beginCheck;

	public float delay_open_time = 2f;

	private void Start()
	{
		gate = GetComponent<Gate>();
		ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		if (GameSettingMgr.singleton.isLoadProfile && ddSystem.profileMgr.IsKillMonster)
		{
			StartCoroutine(DelayOpenGate());
		}
		else
		{
			StartCoroutine(BeginCheckDelay());
		}
	}

	private IEnumerator BeginCheckDelay()
	{
		yield return new WaitForSeconds(1f);
		beginCheck = true;
	}

	private void Update()
	{
		// Unity's null check is also true for a destroyed boss; this path stretches the delay to 4
		// seconds.
		if (boss == null)
		{
			if (!isOpened)
			{
				isOpened = true;
				delay_open_time = 4f;
				StartCoroutine(DelayOpenGate());
			}
		}
		else
		{
			if (isOpened)
			{
				return;
			}
			if (!beginCheck)
			{
				return;
			}
			// The boss is judged only once its photonView reports it is active.
			if (!boss.photonView.isActived)
			{
				return;
			}
			if (!boss.IsAlive)
			{
				isOpened = true;
				StartCoroutine(DelayOpenGate());
			}
		}
	}

	private IEnumerator DelayOpenGate()
	{
		// The check runs before the wait, so a refused gate never sets isRealOpened.
		if (!gate.IsCanOpen())
		{
			yield break;
		}
		isRealOpened = true;
		yield return new WaitForSeconds(delay_open_time);
		gate.OpenGate();
	}
}
}
