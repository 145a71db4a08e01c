using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using MiniJSON;

namespace Solvenex
{
    /// <summary>
    /// Mid-run save ("Continue"): keeps the run state in profileHolder, writes it to the stored
    /// profile as {"profile":{...}} and reads it back in the LoadProfile scene. Lives on
    /// system/GameDataMgr/ProfileMgr.
    /// </summary>
    public class ProfileMgr : MonoBehaviour
    {
        public ProfileHolder profileHolder = new ProfileHolder();

        private bool isLoadEnd;
        private DDSystem ddSystem;

        public bool IsLoadEnd
        {
            get { return isLoadEnd; }
        }

        public int SyncSeed
        {
            get { return profileHolder.stageSeed; }
            set { profileHolder.stageSeed = value; }
        }

        public int RoomIndex
        {
            get { return profileHolder.roomIndex; }
            set { profileHolder.roomIndex = value; }
        }

        public bool IsKillMonster
        {
            get { return profileHolder.isKillMonster; }
            set { profileHolder.isKillMonster = value; }
        }

        /// <summary>
        /// Entering another stage moves the current one to lastStage and forgets the chests and
        /// NPCs of the stage left. Setting the same name again changes nothing.
        /// </summary>
        public string StageName
        {
            get { return profileHolder.curStage; }
            set
            {
                if (value == profileHolder.curStage)
                {
                    return;
                }
                profileHolder.lastStage = profileHolder.curStage;
                profileHolder.curStage = value;
                profileHolder.stage_chest_state.Clear();
                profileHolder.stage_npc_state.Clear();
            }
        }

        /// <summary>
        /// True once a chest of the current stage has been recorded, so a loaded stage does not
        /// drop it again.
        /// </summary>
        public bool isHadDropChest
        {
            get { return profileHolder.stage_chest_state.Count > 0; }
        }

        private DDSystem DDSys
        {
            get
            {
                if (ddSystem == null)
                {
                    ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                }
                return ddSystem;
            }
        }

        public void SaveProfile(bool isCanLoadProfile = false)
        {
            CollectHeroes();
            GameDataPersistance.SetProfile(Json.Serialize(profileHolder.GetProfile(isCanLoadProfile)));
        }

        /// <summary>
        /// The current run as the stored profile text, for the replay state object.
        /// </summary>
        public string GetLudeoProfileSaveState()
        {
            CollectHeroes();
            return Json.Serialize(profileHolder.GetProfile(true));
        }

        public void LoadProfile()
        {
            isLoadEnd = false;
            StartCoroutine(LoadProfileProcess());
        }

        private void CollectHeroes()
        {
            DDSystem sys = DDSys;
            profileHolder.hero_list.Clear();
            profileHolder.type_list = GameSettingMgr.singleton.type_list;
            if (sys == null || sys.heros == null)
            {
                return;
            }
            for (int i = 0; i < sys.heros.Count; i++)
            {
                ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();
                profileHolder.hero_list.Add(heroData);
                Hero hero = sys.heros[i];
                if (hero == null)
                {
                    continue;
                }
                heroData.properties.maxHp = hero.propertiesInspector.maxHp;
                heroData.properties.CurrentHp = hero.propertiesInspector.CurrentHp;
                heroData.properties.WhiteHp = hero.propertiesInspector.WhiteHp;
                heroData.properties.attack = hero.Attribute.Attack;
                heroData.properties.defence = hero.Attribute.Defence;
                heroData.properties.critical = hero.Attribute.Critical;
                heroData.base_hp = hero.Attribute.HP;
                heroData.unique_id = hero.UserUniqueID;
                heroData.isFreeToBuy = hero.IsFreeToBuy;
                heroData.sync_seed = hero.GetComponent<HumanAppearance>().DNA;
                heroData.cd = hero.CD_Reduction;
                if (hero.Weapon != null)
                {
                    float charge_value = hero.Skill != null ? hero.Skill.CurChargeValue : 0.0f;
                    heroData.weapon = new ProfileHolder.EquipmentData(hero.Weapon.itemName, hero.Weapon.Sync_Seed, hero.Weapon.EnchantAttributeIndex, charge_value);
                }
                if (hero.Armor != null)
                {
                    heroData.armor = new ProfileHolder.EquipmentData(hero.Armor.itemName, hero.Armor.Sync_Seed, hero.Armor.EnchantAttributeIndex, 0f);
                }
                BagSystem bagSystem = sys.bagMgr.IsHadBag(hero.NetId) ? sys.bagMgr.GetBagSystem(hero.NetId) : null;
                if (bagSystem != null)
                {
                    heroData.money = bagSystem.GetMoney();
                    heroData.item_dict = bagSystem.GetAllItemList();
                    heroData.soulNum = bagSystem.GetSoul();
                    if (i < sys.gameDataMgr.recordMgr_list.Count)
                    {
                        heroData.recordIndex = sys.gameDataMgr.recordMgr_list[i].record_index;
                    }
                }
            }
            profileHolder.isInRoom = sys.stageCtrl.IsInRoom();
            profileHolder.usedPotionList = sys.potionMgr.GetHadDrinkPotion();
        }

        /// <summary>
        /// Reads the stored profile, spawns one hero per saved entry with its appearance seed,
        /// gives back money, souls and HP, then sends the stage controller to the saved stage.
        /// </summary>
        private IEnumerator LoadProfileProcess()
        {
            DDSystem sys = DDSys;
            profileHolder = new ProfileHolder();
            profileHolder.SetProfile(Json.Deserialize(GameDataPersistance.GetProfile()));

            GameSettingMgr.singleton.isLoadProfile = true;
            GameSettingMgr.singleton.type_list = profileHolder.type_list;
            sys.SetSyncOnLoadProfile(profileHolder.stageSeed);
            sys.SetDifficultyModeBeforeGame();

            foreach (ProfileHolder.HeroData heroData in profileHolder.hero_list)
            {
                HeroToken token = new HeroToken();
                token.unique_id = heroData.unique_id;
                token.sync_seed = heroData.sync_seed;
                PhotonNetwork.Instantiate(sys.prefabsInNet.character_prefab_name, Vector3.zero, Quaternion.identity, 0, token.data);
            }

            float timer = 0;
            while (sys.heros.Count < profileHolder.hero_list.Count && timer < 10f)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            for (int i = 0; i < sys.heros.Count && i < profileHolder.hero_list.Count; i++)
            {
                Hero hero = sys.heros[i];
                ProfileHolder.HeroData heroData = profileHolder.hero_list[i];
                hero.IsFreeToBuy = heroData.isFreeToBuy;
                hero.propertiesInspector.CurrentHp = heroData.properties.CurrentHp;
                if (hero.Skill != null)
                {
                    hero.Skill.CurChargeValue = heroData.weapon.cur_cd;
                }
                if (sys.bagMgr.IsHadBag(hero.NetId))
                {
                    BagSystem bag = sys.bagMgr.GetBagSystem(hero.NetId);
                    bag.AddMoneyOnServer(heroData.money - bag.GetMoney(), true);
                    if (heroData.soulNum > bag.GetSoul())
                    {
                        bag.AddSoul(heroData.soulNum - bag.GetSoul());
                    }
                }
                hero.transform.parent = sys.transform;
            }

            sys.stageCtrl.SetProfileScene(profileHolder.curStage, profileHolder.stageLevel, profileHolder.stageType, profileHolder.stageIndex);
            isLoadEnd = true;
        }
    }
}
