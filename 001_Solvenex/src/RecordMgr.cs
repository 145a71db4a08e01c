/*
 * Holds one save record's progression: the normal and nightmare round counters, flags, difficulty,
 * lists of unlocked equipment, props and entity names, genius data and a small extra data block.
 * LoadRecord reads these from a string-keyed dictionary, fills defaults for optional keys that are
 * missing, and passes the unlocked lists to the equipment and props managers. GetRecord writes the
 * same keys back, plus a formatted time. The UnLock methods add names without duplicates, and
 * ReloadData passes the current lists to the managers again. The unlock lists are only created by
 * LoadRecord, so it has to run before the UnLock methods, ReloadData or GetRecord.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex;

public class RecordMgr : MonoBehaviour
{
	/// <summary>
	/// Extra per-record data stored as a nested dictionary under "recordGameDataInfo".
	/// </summary>
	public class RecordGameDataInfo
	{
		public int evilHunterAppearanceSeed;

		public RecordGameDataInfo()
		{
			evilHunterAppearanceSeed = 0;
		}

		/// <summary>
		/// A null argument leaves the seed at its default of 0. Otherwise the argument must be a
		/// dictionary that contains "evilHunterAppearanceSeed".
		/// </summary>
		public RecordGameDataInfo(object dataObj)
		{
			if (dataObj != null)
			{
				Dictionary<string, object> dictionary = dataObj as Dictionary<string, object>;
				evilHunterAppearanceSeed = Convert.ToInt32(dictionary["evilHunterAppearanceSeed"]);
			}
		}

		public object GetRecordGamedataInfo()
		{
			return new Dictionary<string, object>
			{
				{ "evilHunterAppearanceSeed", evilHunterAppearanceSeed }
			};
		}
	}

	private DDSystem ddSystem;

	/// <summary>
	/// Starts at 1, the same floor that LoadRecord applies; nightmare rounds start at 0.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt gameRound_secret = 1;

	[NonSerialized]
	public bool isGameRoundUp;

	[NonSerialized]
	public bool isFirstTime = true;

	[NonSerialized]
	public GeniusMgr geniusMgr;

	[NonSerialized]
	public GameDifficultyMode.DifficultyMode gamemode;

	[NonSerialized]
	public bool isFirstDeath;

	[NonSerialized]
	public bool isHadFortuneGenius;

	[NonSerialized]
	public RecordGameDataInfo recordGameDataInfo;

	protected List<string> unLockEquipList;

	protected List<string> unLockPropsList;

	protected List<string> unLockEntity;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nightmare_gameRound_secret = 0;

	public int gameRound
	{
		get
		{
			return gameRound_secret;
		}
		set
		{
			gameRound_secret = value;
		}
	}

	public int record_index { get; protected set; }

	public int nightmare_gameRound
	{
		get
		{
			return nightmare_gameRound_secret;
		}
		set
		{
			nightmare_gameRound_secret = value;
		}
	}

	public string ownerUniqueId { get; protected set; }

	/// <summary>
	/// Compares the stored id with the lobby's current UniqueId; it is false until LoadRecord has
	/// set an id.
	/// </summary>
	public bool IsOwner()
	{
		return ownerUniqueId == NetworkMgr.gameLobbyCtrl.UniqueId;
	}

	/// <summary>
	/// LoadRecord and RecoverGeniusToSoul repeat these lookups because they can be called before
	/// Start has run.
	/// </summary>
	private void Start()
	{
		if (ddSystem == null)
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}
		if (geniusMgr == null)
		{
			geniusMgr = base.transform.Find("GeniusMgr").GetComponent<GeniusMgr>();
		}
	}

	public void LoadRecord(object record_obj, string unique_id, int record_index)
	{
		if (geniusMgr == null)
		{
			geniusMgr = base.transform.Find("GeniusMgr").GetComponent<GeniusMgr>();
		}
		if (ddSystem == null)
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}
		ownerUniqueId = unique_id;
		this.record_index = record_index;
		Dictionary<string, object> dictionary = record_obj as Dictionary<string, object>;
		// Values of zero or below are raised to 1; a stored 0 or −3 loads as 1.
		gameRound = Convert.ToInt32(dictionary["gameRound"]);
		if (gameRound <= 0)
		{
			gameRound = 1;
		}
		isFirstTime = Convert.ToBoolean(dictionary["isFirstTime"]);
		isGameRoundUp = Convert.ToBoolean(dictionary["isGameRoundUp"]);
		// Older records may lack this key and "DifficultyMode", so they default to true and
		// Normal.
		if (dictionary.ContainsKey("isFirstDeath"))
		{
			isFirstDeath = Convert.ToBoolean(dictionary["isFirstDeath"]);
		}
		else
		{
			isFirstDeath = true;
		}
		if (dictionary.ContainsKey("DifficultyMode"))
		{
			gamemode = (GameDifficultyMode.DifficultyMode)Convert.ToInt32(dictionary["DifficultyMode"]);
		}
		else
		{
			gamemode = GameDifficultyMode.DifficultyMode.Normal;
		}
		// The list can arrive as a List<string> (held in memory) or a List<object> (read from
		// storage). In the second case null items are dropped and the rest are converted with
		// ToString.
		if (dictionary["unLockEquip"] is List<string>)
		{
			unLockEquipList = dictionary["unLockEquip"] as List<string>;
		}
		else
		{
			List<object> rawEquipList = dictionary["unLockEquip"] as List<object>;
			unLockEquipList = new List<string>();
			foreach (object item in rawEquipList)
			{
				if (item != null)
				{
					unLockEquipList.Add(item.ToString());
				}
			}
		}
		// A non-empty list is passed to the manager. An empty one is replaced with a new empty
		// list, so no caller-owned list is kept.
		if (unLockEquipList.Count > 0)
		{
			ddSystem.equipMgr.UnLockEquip(unLockEquipList);
		}
		else
		{
			unLockEquipList = new List<string>();
		}
		if (dictionary["unLockProps"] is List<string>)
		{
			unLockPropsList = dictionary["unLockProps"] as List<string>;
		}
		else
		{
			List<object> rawPropsList = dictionary["unLockProps"] as List<object>;
			unLockPropsList = new List<string>();
			foreach (object item in rawPropsList)
			{
				if (item != null)
				{
					unLockPropsList.Add(item.ToString());
				}
			}
		}
		if (unLockPropsList.Count > 0)
		{
			ddSystem.propsMgr.UnLockProps(unLockPropsList);
		}
		else
		{
			unLockPropsList = new List<string>();
		}
		// A missing key clears the list and a List<string> replaces it. A List<object> is merged
		// into any list already held, skipping entries that are already present, so entities from
		// an earlier load are kept.
		if (!dictionary.ContainsKey("unLockEntity"))
		{
			unLockEntity = new List<string>();
		}
		else if (dictionary["unLockEntity"] is List<string>)
		{
			unLockEntity = dictionary["unLockEntity"] as List<string>;
		}
		else
		{
			if (unLockEntity == null)
			{
				unLockEntity = new List<string>();
			}
			List<object> rawEntityList = dictionary["unLockEntity"] as List<object>;
			foreach (object item in rawEntityList)
			{
				if (item != null)
				{
					string entityName = item.ToString();
					if (!unLockEntity.Contains(entityName))
					{
						unLockEntity.Add(entityName);
					}
				}
			}
		}
		// "genius" is required, like "gameRound" and the unlock keys; the other keys are optional.
		geniusMgr.LoadGeniusData(dictionary["genius"]);
		if (dictionary.ContainsKey("recordGameDataInfo"))
		{
			recordGameDataInfo = new RecordGameDataInfo(dictionary["recordGameDataInfo"]);
		}
		else
		{
			recordGameDataInfo = new RecordGameDataInfo();
		}
		if (dictionary.ContainsKey("nightmareGameRound"))
		{
			nightmare_gameRound = Convert.ToInt32(dictionary["nightmareGameRound"]);
		}
		else
		{
			nightmare_gameRound = 0;
		}
	}

	/// <summary>
	/// Passes the current lists to the managers again; empty lists are replaced rather than passed.
	/// </summary>
	public void ReloadData()
	{
		if (unLockPropsList.Count > 0)
		{
			ddSystem.propsMgr.UnLockProps(unLockPropsList);
		}
		else
		{
			unLockPropsList = new List<string>();
		}
		if (unLockEquipList.Count > 0)
		{
			ddSystem.equipMgr.UnLockEquip(unLockEquipList);
		}
		else
		{
			unLockEquipList = new List<string>();
		}
	}

	public object GetRecord()
	{
		// The lists are stored by reference, so later unlocks also change a dictionary that
		// GetRecord has already returned. The time uses the local clock in "yyyy/MM/dd HH:mm"
		// format.
		return new Dictionary<string, object>
		{
			{ "gameRound", gameRound },
			{ "isFirstTime", isFirstTime },
			{ "time", DateTime.Now.ToString("yyyy/MM/dd HH:mm") },
			{ "isGameRoundUp", isGameRoundUp },
			{ "unLockEquip", unLockEquipList },
			{ "unLockProps", unLockPropsList },
			{ "unLockEntity", unLockEntity },
			{ "DifficultyMode", (int)gamemode },
			{ "isFirstDeath", isFirstDeath },
			{ "genius", geniusMgr.GetGeniusData() },
			{ "nightmareGameRound", nightmare_gameRound },
			{ "recordGameDataInfo", recordGameDataInfo.GetRecordGamedataInfo() }
		};
	}

	/// <summary>
	/// Reads only the "genius" entry of the given record and passes it to GeniusMgr, without
	/// loading the record into this instance.
	/// </summary>
	public int RecoverGeniusToSoul(object record_obj)
	{
		if (geniusMgr == null)
		{
			geniusMgr = base.transform.Find("GeniusMgr").GetComponent<GeniusMgr>();
		}
		if (ddSystem == null)
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}
		Dictionary<string, object> dictionary = record_obj as Dictionary<string, object>;
		return geniusMgr.RecoverGeniusToSoul(dictionary["genius"]);
	}

	/// <summary>
	/// Skips null or empty names and duplicates; it records names only and does not call the
	/// equipment manager.
	/// </summary>
	public void UnLockEquip(List<string> equip_list)
	{
		for (int i = 0; i < equip_list.Count; i++)
		{
			if (!string.IsNullOrEmpty(equip_list[i]) && !unLockEquipList.Contains(equip_list[i]))
			{
				unLockEquipList.Add(equip_list[i]);
			}
		}
	}

	public void UnLockEquip(List<Equipment> equip_list)
	{
		for (int i = 0; i < equip_list.Count; i++)
		{
			if (!(null == equip_list[i]) && !unLockEquipList.Contains(equip_list[i].itemName))
			{
				unLockEquipList.Add(equip_list[i].itemName);
			}
		}
	}

	public void UnLockEquip(List<EquipmentInfo> equip_list)
	{
		for (int i = 0; i < equip_list.Count; i++)
		{
			if (equip_list[i] != null && !unLockEquipList.Contains(equip_list[i].itemName))
			{
				unLockEquipList.Add(equip_list[i].itemName);
			}
		}
	}

	public object GetUnLockEquip()
	{
		return unLockEquipList;
	}

	public void UnLockProps(List<string> props_list)
	{
		for (int i = 0; i < props_list.Count; i++)
		{
			// Unlike the equipment string overload, only null is skipped here, so an empty string
			// can be added once.
			if (props_list[i] != null && !unLockPropsList.Contains(props_list[i]))
			{
				unLockPropsList.Add(props_list[i]);
			}
		}
	}

	public void UnLockProps(List<Props> props_list)
	{
		for (int i = 0; i < props_list.Count; i++)
		{
			if (!(null == props_list[i]) && !unLockPropsList.Contains(props_list[i].itemName))
			{
				unLockPropsList.Add(props_list[i].itemName);
			}
		}
	}

	public void UnLockProps(List<PropsInfo> props_list)
	{
		for (int i = 0; i < props_list.Count; i++)
		{
			if (props_list[i] != null && !unLockPropsList.Contains(props_list[i].itemName))
			{
				unLockPropsList.Add(props_list[i].itemName);
			}
		}
	}

	public object GetUnLockProps()
	{
		return unLockPropsList;
	}

	public void UnLockEntityByName(string entity_name)
	{
		if (!unLockEntity.Contains(entity_name))
		{
			unLockEntity.Add(entity_name);
		}
	}

	/// <summary>
	/// Needs an exact match. GetIsHadContainsUnLock below matches substrings instead: an entry
	/// "Goblin_King" matches "Goblin" there but not here.
	/// </summary>
	public bool GetIsHadUnLock(string entity_name)
	{
		for (int i = 0; i < unLockEntity.Count; i++)
		{
			if (unLockEntity[i].Equals(entity_name))
			{
				return true;
			}
		}
		return false;
	}

	public bool GetIsHadContainsUnLock(string entity_name)
	{
		for (int i = 0; i < unLockEntity.Count; i++)
		{
			if (unLockEntity[i].Contains(entity_name))
			{
				return true;
			}
		}
		return false;
	}
}
