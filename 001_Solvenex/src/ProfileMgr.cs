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
            OffLineDataMgr.SaveHeroList(sys, profileHolder);
            profileHolder.isInRoom = sys.stageCtrl.IsInRoom();
            profileHolder.usedPotionList = sys.potionMgr.GetHadDrinkPotion();
        }

        /// <summary>
        /// Reads the stored profile, spawns one hero per saved entry with its appearance seed,
        /// waits for their bags, gives back what each hero held (RestoreHeroes), then sends the
        /// stage controller to the saved stage.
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

            yield return WaitFor(() => sys.heros.Count >= profileHolder.hero_list.Count && sys.heros.TrueForAll(h => sys.bagMgr.IsHadBag(h.NetId)));
            for (int i = 0; i < sys.heros.Count; i++)
            {
                sys.heros[i].transform.parent = sys.transform;
            }
            yield return RestoreHeroes();

            sys.stageCtrl.SetProfileScene(profileHolder.curStage, profileHolder.stageLevel, profileHolder.stageType, profileHolder.stageIndex);
            isLoadEnd = true;
        }

        /// <summary>
        /// Gives the spawned heroes back what profileHolder holds, in the order the reconnect does:
        /// bag items, base attributes, weapon and armor rebuilt from name, seed and enchant, then
        /// HP, cooldown, money, souls and skill charge; the drunk potions are identified again.
        /// </summary>
        private IEnumerator RestoreHeroes()
        {
            DDSystem sys = DDSys;
            for (int i = 0; i < sys.heros.Count && i < profileHolder.hero_list.Count; i++)
            {
                Hero hero = sys.heros[i];
                ProfileHolder.HeroData heroData = profileHolder.hero_list[i];
                hero.IsFreeToBuy = heroData.isFreeToBuy;
                foreach (KeyValuePair<string, int> pair in heroData.item_dict)
                {
                    List<Item> items = sys.itemDropSys.GetItemByName(pair.Key, 1);
                    if (items.Count == 0)
                    {
                        Debug.LogError("wrong item name " + pair.Key);
                        continue;
                    }
                    yield return Grant(items[0], hero);
                    // Props that stack come once and take the saved count as their value (a big egg
                    // as its meat count); other items come as many times as saved.
                    Props props = items[0] as Props;
                    if (props != null && props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Treasure && props.treasure_category == Props.TreasureCategory.BigEgg)
                    {
                        props.curValue = pair.Value;
                    }
                    else if (props != null && props.isHadCurValue)
                    {
                        props.SetLevel(pair.Value);
                    }
                    else if (pair.Value > 1)
                    {
                        foreach (Item item in sys.itemDropSys.GetItemByName(pair.Key, pair.Value - 1))
                        {
                            yield return Grant(item, hero);
                        }
                    }
                }

                hero.Attribute.Attack = heroData.properties.attack;
                hero.Attribute.Defence = heroData.properties.defence;
                hero.Attribute.Critical = heroData.properties.critical;
                hero.Attribute.HP = heroData.base_hp;
                yield return Grant(RebuildEquipment(heroData.weapon), hero);
                yield return Grant(RebuildEquipment(heroData.armor), hero);

                hero.propertiesInspector.maxHp = heroData.properties.maxHp;
                hero.propertiesInspector.CurrentHp = heroData.properties.CurrentHp;
                hero.propertiesInspector.WhiteHp = heroData.properties.WhiteHp;
                hero.CD_Reduction = heroData.cd;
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
                if (hero.propertiesInspector.CurrentHp <= 0)
                {
                    hero.die();
                }
            }
            sys.potionMgr.SetHadDrinkPotion(profileHolder.usedPotionList);
        }

        private Equipment RebuildEquipment(ProfileHolder.EquipmentData data)
        {
            Equipment equip = DDSys.equipMgr.getEquipmentCloneAndInit(data.name);
            if (equip == null)
            {
                return null;
            }
            equip.Sync_Seed = data.seed;
            equip.ReInitAttribute();
            equip.EnchantAttributeIndex = data.enchant_attr_index;
            return equip;
        }

        /// <summary>
        /// Hands an item to the hero once every client has it, and waits until the hero owns it.
        /// A hero saved without that piece (no item) gets nothing.
        /// </summary>
        private IEnumerator Grant(Item item, Hero hero)
        {
            if (item == null)
            {
                yield break;
            }
            yield return WaitFor(() => item.IsReadyForEachClients_AlwaysTrueOnOthers);
            item.GetWithoutPickOnServer(hero.NetId);
            yield return WaitFor(() => item.Owner == hero);
        }

        private static IEnumerator WaitFor(System.Func<bool> isDone)
        {
            float timer = 0;
            while (!isDone() && timer < 10f)
            {
                timer += Time.deltaTime;
                yield return null;
            }
        }
    }
}
