/*
 * Drives a gate's animator and two colliders: move_collide blocks passage while the gate is shut,
 * and the stageWay collider, switched off in Awake, is enabled once the gate counts as open. Start
 * chooses the first animation and collider state from gateType. After that, the gate scripts call
 * OpenGate, then HasOpened once the open animation has run, or CloseGate. OpenGate saves
 * move_collide's size and offset, HasOpened shrinks the collider and moves it away, and CloseGate
 * restores those values half a second later. While enabled the gate registers with LudeoManager,
 * which saves and restores its animator state and isOpen.
 */
using System;
using System.Collections;
using ND;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
public class Gate : MonoBehaviour, IStateSaveable
{
	public enum GateType
	{
		Opened,
		Closed,
		Locked,
		Closing
	}

	public DLCType dlcType;

	public StageWay stageWay;

	public GateType gateType;

	public BoxCollider2D move_collide;

	[NonSerialized]
	public bool isOpen;

	private Animator animator;

	/// <summary>
	/// Countdown in seconds read by Update; a Closing gate shows its opened frame until the
	/// countdown runs out, then plays close.
	/// </summary>
	private float respond_time = 0.3f;

	private bool isInit;

	private Vector2 oldMoveSize;

	private Vector2 oldMoveOffset;

	private void Awake()
	{
		if (null != stageWay)
		{
			stageWay.GetComponent<Collider2D>().enabled = false;
		}
	}

	private void Start()
	{
		animator = GetComponent<Animator>();
		if (gateType == GateType.Opened)
		{
			isOpen = true;
			animator.Play("opened", 0, 0f);
			if (null != stageWay)
			{
				stageWay.GetComponent<Collider2D>().enabled = true;
			}
			if (null != move_collide)
			{
				move_collide.enabled = false;
			}
		}
		else if (gateType == GateType.Closed)
		{
			isOpen = false;
			animator.Play("closed", 0, 0f);
			if (stageWay != null)
			{
				stageWay.GetComponent<Collider2D>().enabled = false;
			}
			if (null != move_collide)
			{
				move_collide.enabled = true;
			}
		}
		else if (gateType == GateType.Locked)
		{
			isOpen = false;
			animator.Play("locked", 0, 0f);
			if (null != stageWay)
			{
				stageWay.GetComponent<Collider2D>().enabled = false;
			}
			if (null != move_collide)
			{
				move_collide.enabled = true;
			}
		}
		else if (gateType == GateType.Closing)
		{
			isOpen = false;
			// A Closing gate already blocks movement but still looks open at this point; Update
			// switches it to the close animation later.
			animator.Play("opened", 0, 0f);
			if (null != stageWay)
			{
				stageWay.GetComponent<Collider2D>().enabled = false;
			}
			if (null != move_collide)
			{
				move_collide.enabled = true;
			}
		}
		StartCoroutine(SetCollideWallDelay());
	}

	private void Update()
	{
		if (!isInit)
		{
			respond_time -= Time.deltaTime;
			if (respond_time < 0f)
			{
				isInit = true;
				if (gateType == GateType.Closing)
				{
					animator.Play("close", 0, 0f);
				}
			}
		}
	}

	/// <summary>
	/// After two seconds, a child named moveCollider is tagged wall if it exists.
	/// </summary>
	private IEnumerator SetCollideWallDelay()
	{
		yield return new WaitForSeconds(2f);
		Transform moveCollider = base.transform.Find("moveCollider");
		if (moveCollider != null)
		{
			moveCollider.tag = "wall";
		}
	}

	public void OpenGate()
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		// Repeated calls do nothing while the gate is open, so the collider size is saved once per
		// opening.
		if (isOpen)
		{
			return;
		}
		isOpen = true;
		if (gateType == GateType.Closed || gateType == GateType.Closing)
		{
			if (null != move_collide)
			{
				// Saved here because HasOpened later overwrites size and offset, and
				// SetOldGateSize puts them back when the gate closes.
				oldMoveSize = move_collide.size;
				oldMoveOffset = move_collide.offset;
			}
			animator.Play("open", 0, 0f);
		}
		else if (gateType == GateType.Locked)
		{
			// A Locked gate plays unlock instead and saves no collider size.
			animator.Play("unlock", 0, 0f);
		}
	}

	public void CloseGate()
	{
		if (null == animator)
		{
			animator = GetComponent<Animator>();
		}
		if (isOpen)
		{
			isOpen = false;
			animator.Play("close", 0, 0f);
			// The type becomes Closed, so the next OpenGate plays open rather than unlock.
			gateType = GateType.Closed;
			StartCoroutine(SetOldGateSize());
		}
	}

	public bool IsCanOpen()
	{
		bool result = true;
		// Only a stageWay that leads to a DLC layer needs a check; any other gate returns true.
		if (stageWay != null && stageWay.isToDLCLayer)
		{
			result = CanOpenDLCGate();
		}
		Debug.Log("DLCGate: IsCanOpen: " + result.ToString());
		return result;
	}

	private bool CanOpenDLCGate()
	{
		// Single player asks ContentUnlockCtrl; any other game type asks the network lobby flag.
		if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
		{
			if (ContentUnlockCtrl.Instance.isCanPlayDLC)
			{
				return true;
			}
		}
		else if (NetworkMgr.punGameLobbyCtrl.canPlay_dlc)
		{
			return true;
		}
		return false;
	}

	private IEnumerator SetOldGateSize()
	{
		yield return new WaitForSeconds(0.5f);
		move_collide.enabled = true;
		// A zero vector means no value was saved, so the current size or offset is kept.
		if (oldMoveSize != Vector2.zero)
		{
			move_collide.size = oldMoveSize;
		}
		if (oldMoveOffset != Vector2.zero)
		{
			move_collide.offset = oldMoveOffset;
		}
	}

	/// <summary>
	/// Jumps straight to the opened animation without playing open or unlock, and leaves both
	/// colliders as they are.
	/// </summary>
	public void ToOpenedState()
	{
		Debug.Log("ToOpenedState");
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		if (isOpen)
		{
			return;
		}
		isOpen = true;
		if (gateType == GateType.Closed || gateType == GateType.Closing)
		{
			animator.Play("opened", 0, 0f);
		}
		else if (gateType == GateType.Locked)
		{
			animator.Play("opened", 0, 0f);
		}
	}

	private void OnEnable()
	{
		// The call is skipped when no LudeoManager instance exists.
		LudeoManager.Instance?.RegisterStateSaveable(this);

		// An open gate reapplies its opened animation and collider state each time it is enabled.
		if (isOpen)
		{
			animator.Play("opened", 0, 0f);
			if (null != stageWay)
			{
				stageWay.GetComponent<Collider2D>().enabled = true;
			}
			if (null != move_collide)
			{
				move_collide.enabled = false;
			}
		}
	}

	private void OnDisable()
	{
		LudeoManager.Instance?.DeregisterStateSaveable(this);
	}

	public void HasOpened()
	{
		if (!this.enabled)
		{
			return;
		}
		if (null != stageWay)
		{
			stageWay.GetComponent<Collider2D>().enabled = true;
		}
		if (null != move_collide)
		{
			// The collider stays enabled but is made tiny and moved 100 units away, which is why
			// OpenGate stored the old values.
			move_collide.size = new Vector2(0.01f, 0.01f);
			move_collide.offset = new Vector2(100f, 100f);
		}
	}

	public void SetSaveState(TorritroStateObject saveDict)
	{
		// Layer 0's current state hash, time and loop flag are stored so RestoreState can resume a
		// closed or closing animation.
		saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
		saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
		saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
		saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(base.gameObject, true, false)));
		saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(GetKey()));
		saveDict.SetAttribute("isOpen", isOpen);
	}

	public void PreRestoreState(TorritroStateObjectRestore saveDict)
	{
	}

	public void RestoreState(TorritroStateObjectRestore saveDict)
	{
		// An open gate needs only the opened pose; the saved animation fields are read only for a
		// gate that is not open.
		saveDict.TryGetAttribute("isOpen", out isOpen);
		if (isOpen)
		{
			animator.Play("opened", 0, 0f);
			if (null != stageWay)
			{
				stageWay.GetComponent<Collider2D>().enabled = true;
			}
			if (null != move_collide)
			{
				move_collide.enabled = false;
			}
		}
		else
		{
			int animHash = 0;
			float normalizedTime = 0f;
			bool isLoop = false;
			saveDict.TryGetAttribute("animFullPathHash", out animHash);
			saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
			saveDict.TryGetAttribute("loop", out isLoop);
			// A time past the end, for example 2.4, is replayed at the state's final point, 1.
			if (normalizedTime > 1f)
			{
				animator.Play(animHash, 0, 1f);
				return;
			}
			if (isLoop)
			{
				// For a looping state the time is wrapped into the range 0 to 1.
				normalizedTime %= 1f;
			}
			animator.Play(animHash, 0, normalizedTime);
		}
	}

	public GameObject GetRootObject()
	{
		return base.gameObject;
	}

	public string GetKey()
	{
		// Serves as the saved key; SetSaveState stores the same path with a different last flag
		// under "path".
		return ND.Utility.GetGameObjectPath(base.gameObject, true, true);
	}
}
}
