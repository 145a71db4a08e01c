/*
 * Closes the gate at start, waits three seconds, and then opens it once every PedestalForDailyTask
 * in the current stage's other layer has its item, or at once if there are none.
 */
using UnityEngine;

namespace Solvenex
{
public class GateOpenInDailyTask : MonoBehaviour
{
	private Gate _gate;

	private DDSystem _ddSystem;

	private PedestalForDailyTask[] pedestal_list;

	private float _delayCheckTimer = 3f;

	private bool _stopCheck;

	private void Start()
	{
		_gate = GetComponent<Gate>();
		_ddSystem = DDSystem.Instance;
		_gate.CloseGate();
	}

	private void Update()
	{
		if (_delayCheckTimer > 0f)
		{
			_delayCheckTimer -= Time.deltaTime;
		}
		else
		{
			if (_stopCheck)
			{
				return;
			}
			if (pedestal_list == null)
			{
				// The pedestal list is fetched once and cached, so pedestals added after the first
				// check are not counted.
				pedestal_list = _ddSystem.stageCtrl.cur_stage.other_layer.GetComponentsInChildren<PedestalForDailyTask>();
			}
			if (pedestal_list == null)
			{
				if (!_gate.isOpen)
				{
					_gate.OpenGate();
				}
				// After _stopCheck is set, later frames return at once, so the gate is opened at
				// most once by this script.
				_stopCheck = true;
				return;
			}
			if (pedestal_list.Length == 0)
			{
				if (!_gate.isOpen)
				{
					_gate.OpenGate();
				}
				_stopCheck = true;
			}
			else if (pedestal_list.Length != 0)
			{
				bool allPedestalsHaveItem = true;
				for (int i = 0; i < pedestal_list.Length; i++)
				{
					if (!pedestal_list[i].b_get_item)
					{
						allPedestalsHaveItem = false;
					}
				}
				if (allPedestalsHaveItem)
				{
					_stopCheck = true;
					if (!_gate.isOpen)
					{
						_gate.OpenGate();
					}
				}
			}
		}
	}
}
}
