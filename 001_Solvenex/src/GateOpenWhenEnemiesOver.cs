/*
 * Opens the gate once all monsters in the current stage are dead, after a one-second start delay
 * and a 0.5-second confirmation. A PossibleChoiceObject in the stage holds this back until it
 * reports complete. When the gate opens, the profile's IsKillMonster is set. The coroutine then
 * waits before OpenGate and calls HasOpened three seconds after that.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
public class GateOpenWhenEnemiesOver : MonoBehaviour
{
	private Gate gate;

	private DDSystem ddSystem;

	private GameStageCtrl stageCtrl;

	private bool isOpened;

	private bool isRealOpened;

	private bool beginCheck;

	private float all_die_timer;

	private NormalSceneBornChest normalSceneBornChest;

	private PossibleChoiceObject _possibleObj;

	private void Start()
	{
		gate = GetComponent<Gate>();
		ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		_possibleObj = ddSystem.stageCtrl.cur_stage.GetComponentInChildren<PossibleChoiceObject>();
		GameObject bornChestObj = GameObject.Find("NormalSceneBornChest");
		if (bornChestObj != null)
		{
			normalSceneBornChest = bornChestObj.GetComponent<NormalSceneBornChest>();
		}
		StartCoroutine(BeginCheckDelay());
	}

	private IEnumerator BeginCheckDelay()
	{
		yield return new WaitForSeconds(1f);
		beginCheck = true;
	}

	private void Update()
	{
		if (!beginCheck)
		{
			return;
		}
		if (_possibleObj != null && !_possibleObj.IsComplete)
		{
			return;
		}
		// all_die_timer adds up frame time only while every monster is dead; it is never reset, so
		// the 0.5 seconds can be spread over separate moments.
		if (!isOpened && ddSystem.stageCtrl.cur_stage.isAllMonserKill)
		{
			if (all_die_timer < 0.5f)
			{
				all_die_timer += Time.deltaTime;
				return;
			}
			isOpened = true;
			StartCoroutine(OpenGate());
			ddSystem.profileMgr.IsKillMonster = true;
		}
	}

	private IEnumerator OpenGate()
	{
		// Without a loaded profile there is an extra wait first, 3 seconds when a
		// NormalSceneBornChest was found and 2 seconds otherwise; a loaded profile skips this
		// wait.
		if (!GameSettingMgr.singleton.isLoadProfile)
		{
			if (normalSceneBornChest != null)
			{
				yield return new WaitForSeconds(3f);
			}
			else
			{
				yield return new WaitForSeconds(2f);
			}
			if (!gate.IsCanOpen())
			{
				yield break;
			}
			isRealOpened = true;
			gate.OpenGate();
			yield return new WaitForSeconds(3f);
			gate.HasOpened();
			yield break;
		}
		if (!gate.IsCanOpen())
		{
			yield break;
		}
		isRealOpened = true;
		gate.OpenGate();
		yield return new WaitForSeconds(3f);
		gate.HasOpened();
	}
}
}
