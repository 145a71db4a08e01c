/*
 * Trades a hero's HP for a permanent attack, defence or critical gain, once per altar. Start gives
 * the altar a name made from its parent, level and stage index, and uses that name as the key for
 * its used state in the profile; an altar already marked used is locked and shows its used effect.
 * Interaction locks the altar locally and broadcasts OnEventInteraction to every client. Each
 * client then checks the hero's HP, applies the gain, saves the used state, plays the effects and
 * takes the HP. If HP is too low, the altar unlocks again and the hero speaks the refusal line.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DrareRix;
using Photon.Pun;
using UnityEngine;

namespace Solvenex;

public class Altar : SceneItem
{
	public enum AltarType
	{
		HpToAtk,
		HpToDef,
		HpToCri
	}

	public AltarType alterType;

	public DictionaryOfGameLanguageAndString cannot_use_dialog;

	public int cost_value = 50;

	public int transform_value = 2;

	public GameObject use_effect_prefab;

	private bool isCanUsed = true;

	protected override void Start()
	{
		base.Start();
		string parentName = "";
		if (base.transform.parent)
		{
			parentName = base.transform.parent.name;
		}
		// Makes the key for the profile lookups at 39 and 77. For example, "Altar" under parent
		// "Room" at level 2, stage 3 becomes "Altar_Room_2_3". Without a parent the middle part is
		// empty ("Altar__2_3"). Changing this format orphans existing saved states.
		base.transform.name = base.transform.name + "_" + parentName + "_" + ddSystem.stageCtrl.level + "_" + ddSystem.stageCtrl.stageIndex;
		if (GameSettingMgr.singleton.isLoadProfile && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(base.transform.name))
		{
			isCanUsed = false;
			GameObject useEffect = Object.Instantiate(use_effect_prefab);
			useEffect.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
			Vector3 position = base.transform.position;
			position.y -= 0.01f;
			useEffect.transform.position = position;
		}
	}

	public override string GetItemIntro(string player_name)
	{
		// Placeholder {0} receives cost_value and {1} receives transform_value, so each localized
		// intro must use them in that order.
		return string.Format(itemIntro[GameSettingMgr.singleton.language], cost_value, transform_value);
	}

	public override bool IsCanInteraction()
	{
		return isCanUsed;
	}

	public override void Interaction(int playerId)
	{
		if (isCanUsed)
		{
			// Locks before the RPC is sent, so repeated local interactions cannot broadcast again
			// while the RPC is pending.
			isCanUsed = false;
			base.Interaction(playerId);
			base.photonView.RPC("OnEventInteraction", RpcTarget.All, playerId);
		}
	}

	[PunRPC]
	protected void OnEventInteraction(int playerId)
	{
		Hero hero = PhotonView.Find(playerId).GetComponent<Hero>();
		if (hero.propertiesInspector.CurrentHp >= cost_value)
		{
			isCanUsed = false;
			ddSystem.profileMgr.profileHolder.SetCurStageChest(base.transform.name, isHad: false);
			// Each case adds the same transform_value to both propertiesInspector and Attribute. A
			// new AltarType needs a case here, or it costs HP without giving any stat.
			switch (alterType)
			{
			case AltarType.HpToAtk:
				hero.propertiesInspector.attack += transform_value;
				hero.Attribute.Attack += transform_value;
				Debug.Log(hero.propertiesInspector.attack);
				break;
			case AltarType.HpToDef:
				hero.propertiesInspector.defence += transform_value;
				hero.Attribute.Defence += transform_value;
				break;
			case AltarType.HpToCri:
				hero.propertiesInspector.critical += transform_value;
				hero.Attribute.Critical += transform_value;
				break;
			}
			GameObject useEffect = Object.Instantiate(use_effect_prefab);
			useEffect.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
			Vector3 position = base.transform.position;
			position.y -= 0.01f;
			useEffect.transform.position = position;
			// Places five blood effects around the hero: left and right at x∓0.5, below at y−0.3,
			// and lower-left and lower-right at x∓0.25, y−0.15.
			GameObject bloodEffectLeft = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			Vector3 bloodPos = hero.transform.position;
			bloodPos.y -= 0.01f;
			bloodPos.x -= 0.5f;
			bloodEffectLeft.transform.position = bloodPos;
			GameObject bloodEffectRight = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			bloodPos = hero.transform.position;
			bloodPos.y -= 0.01f;
			bloodPos.x += 0.5f;
			bloodEffectRight.transform.position = bloodPos;
			GameObject bloodEffectBelow = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			bloodPos = hero.transform.position;
			bloodPos.y -= 0.3f;
			bloodEffectBelow.transform.position = bloodPos;
			GameObject bloodEffectLowerLeft = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			bloodPos = hero.transform.position;
			bloodPos.y -= 0.15f;
			bloodPos.x -= 0.25f;
			bloodEffectLowerLeft.transform.position = bloodPos;
			GameObject bloodEffectLowerRight = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			bloodPos = hero.transform.position;
			bloodPos.y -= 0.15f;
			bloodPos.x += 0.25f;
			bloodEffectLowerRight.transform.position = bloodPos;
			hero.propertiesInspector.CurrentHp -= cost_value;
			hero.GetComponent<HeroAnim>().beAttacked(1);
			// The RPC runs on every client, so only the hero's owner records the achievement,
			// once.
			if (hero.IsOwner)
			{
				ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Blood_Oath, 1);
			}
		}
		else
		{
			// Unlocks again, because Interaction locked the altar before the HP check, so a hero
			// without enough HP can try later.
			isCanUsed = true;
			hero.Talking(cannot_use_dialog[GameSettingMgr.singleton.language], true, false, false);
		}
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("cost_value", cost_value);
		saveDict.SetAttribute("transform_value", transform_value);
		saveDict.SetAttribute("alterType", (int)alterType);
		saveDict.SetAttribute("isCanUsed", isCanUsed);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("cost_value", out cost_value);
		saveDict.TryGetAttribute("transform_value", out transform_value);
		saveDict.TryGetAttribute("alterType", out int data);
		// The stored integer is cast straight to AltarType with no range check.
		alterType = (AltarType)data;
		saveDict.TryGetAttribute("isCanUsed", out isCanUsed);
	}
}
