/*
 * Debug hotkeys for a running game. F1 to F12 and the 0 key grant money or soul, kill stage
 * monsters, start a daily task, show or hide a test panel, roll random items and lock or unlock
 * DLC content. OnGUI prints DLC state while toggled on. Start finds the DDSystem on the "system"
 * object, and Update keeps the first hero as the target of the money key.
 */
using UnityEngine;

using Solvenex;

public class TestThings : MonoBehaviour
{
	private DDSystem ddSystem;
	private Hero hero;
	
	/// <summary>
	/// Toggled by the 0 key; OnGUI draws nothing while it is false.
	/// </summary>
	private bool isShowGui = false;

	private TestSceneUI _testSceneUI;
	
	void Start()
	{
		ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
	}
	
	void Update()
	{
		// Heroes may not exist at Start, so the first hero is picked up on the first frame the
		// list is non-empty, and again only while hero is null.
		if(hero == null)
		{
			if(ddSystem.heros.Count > 0)
			{
				hero = ddSystem.heros[0];
			}
		}
		
		if(Input.GetKeyDown(KeyCode.F1))
		{
			addMoney();
		}

		if(Input.GetKeyDown(KeyCode.F2))
		{
			addSoul();
		}
		
		if(Input.GetKeyDown(KeyCode.F3))
		{
			CleanScene();
		}

		if (Input.GetKeyDown(KeyCode.F4))
		{
			DailyTaskMgr.Instance.NewDailyTask();
		}
		
		if(Input.GetKeyDown(KeyCode.F5))
		{
			ShowTestSceneUI();
		}

		if (Input.GetKeyDown(KeyCode.F6))
		{
			HideTestSceneUI();
		}
		
		if (Input.GetKeyDown(KeyCode.F7))
		{
			// F7 to F10 each roll one random item; the keys differ in item type and in the
			// ConditionLevel passed.
			ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure, ConditionLevel.StageIndex);
		}
		
		if (Input.GetKeyDown(KeyCode.F8))
        {
			ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, ConditionLevel.StageLevel);
		}
		
		if (Input.GetKeyDown(KeyCode.F9))
        {
			ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, ConditionLevel.GameRound);
		}
		
		if (Input.GetKeyDown(KeyCode.F10))
		{
			ddSystem.propsMgr.GetActivePropsByRandom();
		}

		if (Input.GetKeyDown(KeyCode.F11))
		{
			// F11 unlocks and F12 locks DLC content, and each is followed by a DDSystem recheck.
			ContentUnlockCtrl.Instance.UnlockDLCContent(true);
			DDSystem.Instance.CheckDLCContent_Test();
		}

		if (Input.GetKeyDown(KeyCode.F12))
		{
			ContentUnlockCtrl.Instance.UnlockDLCContent(false);
			DDSystem.Instance.CheckDLCContent_Test();
		}

		if (Input.GetKeyDown(KeyCode.Alpha0))
        {
			isShowGui = !isShowGui;
		}
	}

	void OnGUI()
    {
		if (!isShowGui)
        {
			return;
        }

		// The ownership line always uses the local unlock flag. The open/closed line uses the
		// lobby flag when online.
		GUILayout.Label("Owner DLC: " + (ContentUnlockCtrl.Instance.isCanPlayDLC ? "True" : "False"));
		if (GameSettingMgr.singleton.IsOnlinePlay())
		{
			GUILayout.Label("DLC: " + (NetworkMgr.punGameLobbyCtrl.canPlay_dlc ? "Open" : "Close"));
		}
        else
        {
			GUILayout.Label("DLC: " + (ContentUnlockCtrl.Instance.isCanPlayDLC ? "Open" : "Close"));
		}
		
	}
	
	private void addMoney()
	{
		// Adds 100 money only to the first hero's bag.
		ddSystem.bagMgr.GetBagSystem(hero.NetId).AddMoneyOnServer(100, true);
	}
	
	private void addSoul()
	{
		// F2 gives 1000 soul to every hero, not just the first.
		foreach(Hero h in ddSystem.heros)
		{
			ddSystem.bagMgr.GetBagSystem(h.NetId).AddSoul(1000);
		}
	}
	
	/// <summary>
	/// Outside play mode it does nothing. Otherwise it calls die() on active Monster components
	/// under the current stage's monster layer; GetComponentsInChildren skips inactive ones by
	/// default.
	/// </summary>
	public void CleanScene()
    {
		if (Application.isPlaying)
		{
			GameObject ddSystemObj = GameObject.Find("system");
			if (ddSystemObj)
			{
				DDSystem ddSystemController = ddSystemObj.GetComponent<DDSystem>();
				if (ddSystemController)
				{
					Monster[] monsters = ddSystemController.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<Monster>();
					for (int i = 0; i < monsters.Length; i++)
					{
						// Unity's null check skips entries destroyed since the array was built.
						if (monsters[i])
						{
							monsters[i].die();
						}
					}
				}
			}
		}
	}

	private void ShowTestSceneUI()
    {
		// On first use the panel is loaded from Resources under UI/TestSceneUI and parented under
		// UIMgr; later calls reuse that instance.
		if (_testSceneUI == null)
        {
			GameObject testSceneUI_Obj = Object.Instantiate(Resources.Load("UI/TestSceneUI") as GameObject) as GameObject;
			testSceneUI_Obj.transform.SetParent(UIMgr.Instance.transform);
			// SetParent keeps the world position by default, which can alter the local scale, so
			// the scale is reset to one.
			testSceneUI_Obj.transform.localScale = Vector3.one;
			_testSceneUI = testSceneUI_Obj.GetComponent<TestSceneUI>();
		}

		_testSceneUI.ShowUI();
	}

	private void HideTestSceneUI()
	{
		// Same lazy creation as ShowTestSceneUI, so pressing F6 first still creates the panel and
		// then hides it.
		if (_testSceneUI == null)
		{
			GameObject testSceneUI_Obj = Object.Instantiate(Resources.Load("UI/TestSceneUI") as GameObject) as GameObject;
			testSceneUI_Obj.transform.SetParent(UIMgr.Instance.transform);
			testSceneUI_Obj.transform.localScale = Vector3.one;
			_testSceneUI = testSceneUI_Obj.GetComponent<TestSceneUI>();
		}
		
		_testSceneUI.HideUI();
	}
	
	private void changeAppearance()
	{
		int r = Random.Range(0, 10000);
		// SendMessage calls CmdChangeAppearance with a random int on the hero's HumanAppearance
		// component.
		hero.GetComponent<HumanAppearance>().SendMessage("CmdChangeAppearance", Random.Range(int.MinValue, int.MaxValue));
	}
	private void changeEquipment()
	{
		changeWeapon();
		changeArmor();
	}
	
	private void changeWeapon()
	{
		// Random.Range with ints excludes the upper bound, so r is a valid index. An empty list
		// gives 0, and indexing it throws.
		int r = Random.Range(0, ddSystem.equipMgr.weapons.Count);
		string itemName = ddSystem.equipMgr.weapons[r].itemName;
		Equipment e = ddSystem.itemDropSys.equip_dropSys.GetEquip(itemName);
		
		// Moves the item to (0, 100, 0) before handing it to the hero.
		e.transform.position = new Vector3(0,100,0);
		hero.ChangeWeapon(e);
	}
	
	private void changeArmor()
	{
		// Same steps as changeWeapon, using the armor list and ChangeArmor.
		int r = Random.Range(0, ddSystem.equipMgr.armors.Count);
		string itemName = ddSystem.equipMgr.armors[r].itemName;
		Equipment e = ddSystem.itemDropSys.equip_dropSys.GetEquip(itemName);

		e.transform.position = new Vector3(0, 100, 0);
		hero.ChangeArmor(e);
	}
}
