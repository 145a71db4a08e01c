/*
 * Restores a saved multiplayer session after players reconnect, coordinating all clients through
 * Photon RPCs on one networked object. Start prepares the scene and reports to the master client.
 * Once all players have reported, the master broadcasts its offline save (single-player starts at
 * once), each client answers with its own save record, and ReconnectProcess then runs on every
 * client. That process either sends everyone to a suitable scene or rebuilds heroes step by step
 * (spawn, bag, base attributes, equipment, properties, stage), with the master waiting on counters
 * that the RPC handlers raise. Every timeout ends in ReconnectFail, which runs once.
 */
using MiniJSON;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    /// <summary>
    /// Every RPC below is sent and received through the photonView inherited from MonoBehaviourPun,
    /// so all clients must hold the same networked instance of this object.
    /// </summary>
    public class ReconnectCtrl : MonoBehaviourPun
    {
        /// <summary>
        /// Cached in Start; all restore steps reach heroes, bags, input and the stage through it,
        /// so nothing here works before Start has run.
        /// </summary>
        DDSystem ddSystem;

        /// <summary>
        /// Set on the first run of ReconnectProcess, which can be started from two RPC paths, so a
        /// second start returns without doing anything.
        /// </summary>
        private bool isStartReconnect;
        /// <summary>
        /// Guards ReconnectFail so its sound, message and lobby exit happen only once, even when
        /// several timeout checks fire.
        /// </summary>
        private bool isHadFail;
        /// <summary>
        /// Seconds allowed for most polling waits in ReconnectProcess; the equipment wait and the
        /// scene-load wait in LoadOfflineSceneOver use a fixed 5 instead.
        /// </summary>
        private float reconnect_time_out = 10;

        /// <summary>
        /// Raised only on the master, once per client that reports its scene loaded, and compared
        /// with the room's player count.
        /// </summary>
        private int m_loadReconnectSceneOver_num = 0;
        /// <summary>
        /// Raised on every client once per RpcGetOfflineDataOver call, so it reaches the room size
        /// when all clients have sent their record.
        /// </summary>
        private int getDataOverNum = 0;
        /// <summary>
        /// Save record JSON per user unique id, filled by RpcGetOfflineDataOver and read by
        /// LoadRecord; a repeated id overwrites the older string.
        /// </summary>
        private Dictionary<string, string> gameRecordDataDict;
        /// <summary>
        /// Runs when this object appears in the reconnect scene: resets the UI, hooks up the system
        /// and stage, blocks input, then reports to the master; the rest of the restore is driven
        /// by the RPCs that follow.
        /// </summary>
        private void Start()
        {
            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();
            UIMgr.Instance.sceneChange.Default();
            UIMgr.Instance.gameUI.Hide();
            UIMgr.Instance.tipBoxMgr.Hide();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            GameStage stage = GameObject.Find("stage").GetComponent<GameStage>();
            // Makes the reconnect scene's stage current so stageCtrl calls made during the restore
            // act on it.
            ddSystem.stageCtrl.setCurrentStage(stage);
            // Keeps this object alive across the PhotonNetwork.LoadLevel calls made later, so its
            // coroutines and RPC handlers survive the scene change until DelayDeleteSelf removes
            // it.
            DontDestroyOnLoad(gameObject);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            // Input stays ignored while data is restored; LoadOfflineSceneOver sets the GAME layer
            // again at the end, and ReconnectFail switches it to IGNORE.
            ddSystem.inputCtrl.IgnoreInput(true);
            GameSettingMgr.singleton.isTest = false;
            gameRecordDataDict = new Dictionary<string, string>();
            // Sent after the dictionary is created, because the replies this report eventually
            // triggers are written into gameRecordDataDict.
            LoadReconnectSceneOver();
        }

        #region reconnect_process
        /// <summary>
        /// Runs on every client once all save records have arrived (or directly in single-player).
        /// After one end-of-frame wait it chooses between sending everyone to a scene and a full
        /// in-place restore. In the full restore the master drives each step, while other clients
        /// spawn their own hero, run the shared tail at the end and answer the RPCs.
        /// </summary>
        private IEnumerator ReconnectProcess()
        {
            Debug.LogWarning("ReconnectProcess");
            yield return new WaitForEndOfFrame();

            // A second start returns here, so the steps below run at most once per client.
            if (isStartReconnect)
            {
                yield break;
            }

            isStartReconnect = true;

            // Started by name, like ReconnectProcess, so the string form of StopCoroutine can
            // reach both: this 100-second limit is cancelled at the end of the process, and when
            // it fires it stops ReconnectProcess.
            StartCoroutine("ReconnectProcessTimeOutCheck");

            ddSystem.stageCtrl.EveryClientsLoadSceneOver();

            // The profile saved before the disconnect; in multiplayer, clients other than the
            // master have already replaced it with the master's copy in RpcSendDataToAll.
            ProfileHolder offlineProfile = OffLineDataMgr.singleton.offlineDataHolder;

            // system
            GameSettingMgr.singleton.type_list = offlineProfile.type_list;

            // The scene recorded at disconnect decides the path. For this group the records are
            // loaded, and if at least one record manager per player is present everyone reloads
            // the same scene; with 2 players and only 1 record loaded, all go to LoadData instead.
            string scene_name = OffLineDataMgr.singleton.cur_stage_name;
            if (scene_name.Equals("GeniusUI") || scene_name.Equals("chapter0_scene1_dukeSecretRoom") || scene_name.Equals("chapter2_scene1_tutor") || scene_name.Equals("LoadData"))
            {
                yield return StartCoroutine(LoadRecord());
                yield return new WaitForSeconds(0.3f);

                if (ddSystem.gameDataMgr.recordMgr_list.Count >= GameSettingMgr.singleton.player_num)
                {
                    // Every client sends this to all, so each client counts player_num calls in
                    // RpcReconnectLoadDataOver before loading the level.
                    photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, scene_name);
                }
                else
                {
                    photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, "LoadData");
                }
                yield break;
            }
            else if (scene_name.Equals("chapter1_scene1_bgIntro"))
            {
                yield return StartCoroutine(LoadRecord());
                yield return new WaitForSeconds(0.3f);
                photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, "chapter0_scene1_dukeSecretRoom");
                yield break;
            }
            else if (scene_name.Contains("chapterFinal") || scene_name.Equals("chapter3_scene1_imperialWar") || scene_name.Equals("StartStage") || scene_name.Equals("StatisticUI") || scene_name.Contains("test"))
            {
                yield return StartCoroutine(LoadRecord());
                yield return new WaitForSeconds(0.3f);

                if (ddSystem.gameDataMgr.recordMgr_list.Count >= GameSettingMgr.singleton.player_num)
                {
                    photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, "GeniusUI");
                }
                else
                {
                    photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, "LoadData");
                }
                yield break;
            }
            
            // Collects the unique ids of players still in the room from the GameRecordData in each
            // TagObject; in multiplayer RpcGetOfflineDataOver set that object.
            List<string> sync_unique_list = new List<string>();

            int player_num = GameSettingMgr.singleton.player_num;


            foreach (Player p in PhotonNetwork.PlayerList)
            {
                string unique_id = ((GameRecordData)p.TagObject).user_unique_id;
                sync_unique_list.Add(unique_id);
            }

            // check is all dead
            bool isAllDead = true;

            // Only heroes of players who are present count, and one with CurrentHp above 0 is
            // enough to resume. If none qualifies, including when no saved hero belongs to a
            // present player, the party goes to GeniusUI.
            for (int i = 0; i < offlineProfile.hero_list.Count; i++)
            {
                ProfileHolder.HeroData heroData = offlineProfile.hero_list[i];
                if (!sync_unique_list.Contains(heroData.unique_id))
                {
                    continue;
                }
                if (heroData.properties.CurrentHp > 0)
                {
                    isAllDead = false;
                    break;
                }
            }

            if (isAllDead)
            {
                yield return StartCoroutine(LoadRecord());
                yield return new WaitForSeconds(0.3f);
                photonView.RPC("RpcReconnectLoadDataOver", RpcTarget.All, "GeniusUI");
                yield break;
            }


            // Muted during the rebuild; LoadOfflineSceneOver or ReconnectFail set the volume back
            // to 1.
            AudioListener.volume = 0;

            ddSystem.inputCtrl.ClearBind(true);
            // Stays true until LoadOfflineSceneOver finishes, or until starting it throws in
            // RpcLoadStage; the saved stage seed goes to both the sync setup and the profile
            // manager.
            GameSettingMgr.singleton.isLoadProfile = true;
            ddSystem.SetSyncOnLoadProfile(offlineProfile.stageSeed);
            ddSystem.profileMgr.SyncSeed = offlineProfile.stageSeed;
            ddSystem.stageCtrl.LoadBGM(false);

            yield return StartCoroutine(LoadRecord());


            ddSystem.SetDifficultyModeBeforeGame();

            // Each client spawns only its own hero, found by matching its lobby unique id in the
            // saved hero list; the token carries that id and the saved sync seed as instantiation
            // data. With no match nothing spawns, and the wait below runs out.
            string local_player_unique_id = NetworkMgr.gameLobbyCtrl.UniqueId;
            Debug.LogWarning(offlineProfile.hero_list.Count);
            for (int m = 0; m < offlineProfile.hero_list.Count; m++)
            {
                ProfileHolder.HeroData heroData = offlineProfile.hero_list[m];
                if (heroData.unique_id != local_player_unique_id)
                {
                    continue;
                }

                HeroToken token = new HeroToken();
                token.unique_id = local_player_unique_id;
                token.sync_seed = heroData.sync_seed;
                PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_prefab_name, Vector3.zero, Quaternion.identity, 0, token.data);
                break;
            }

            // wait create hero over
            float waitingTimer = 0;
            int heroSpawnNum;
            // Polls every frame, adding real frame time, until at least player_num heroes exist
            // and each has armor, a weapon and a bag; only then are heroes moved under the system
            // object and the master told. Past reconnect_time_out (10 s) the restore fails.
            while (true)
            {
                waitingTimer += Time.deltaTime;
                heroSpawnNum = ddSystem.heros.Count;
                Debug.LogWarning(heroSpawnNum + " " + player_num);
                if (ddSystem.heros.Count >= player_num)
                {
                    bool isnull = false;
                    for (int j = 0; j < ddSystem.heros.Count; j++)
                    {
                        Hero hero = ddSystem.heros[j];
                        if (hero.Armor == null || hero.Weapon == null)
                        {
                            isnull = true;
                        }

                        if (!ddSystem.bagMgr.IsHadBag(hero.NetId))
                        {
                            isnull = true;
                        }
                    }
                    if (!isnull)
                    {
                        for (int j = 0; j < ddSystem.heros.Count; j++)
                        {
                            ddSystem.heros[j].transform.parent = ddSystem.transform;
                        }
                        // One report per client; the master counts them in heroSpawnOverNum.
                        photonView.RPC("RpcHeroSpawnOver", RpcTarget.MasterClient);
                        break;
                    }
                }
                if (waitingTimer >= reconnect_time_out)
                {
                    ReconnectFail();
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }

            waitingTimer = 0;
            Debug.LogWarning("OnEventHeroSpawnOver");
            // Only the master runs the restore steps in this block; other clients go straight to
            // the shared tail and act only through the RPC handlers.
            if (PhotonNetwork.IsMasterClient)
            {
                // The timer rises by 0.1 per 0.1-second wait, so 100 unsuccessful checks reach the
                // 10-second limit.
                while (heroSpawnOverNum < player_num)
                {
                    waitingTimer += 0.1f;
                    if (waitingTimer >= reconnect_time_out)
                    {
                        ReconnectFail();
                        yield break;
                    }
                    yield return new WaitForSeconds(0.1f);
                }

                waitingTimer = 0;
                // set bag
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    // Finds the saved entry by the hero's unique id; with no match the freshly
                    // created empty HeroData is used.
                    Hero hero = ddSystem.heros[i];
                    ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();
                    foreach (ProfileHolder.HeroData hd in offlineProfile.hero_list)
                    {
                        if (hd.unique_id == hero.UserUniqueID)
                        {
                            heroData = hd;
                            break;
                        }
                    }

                    // Only a surplus is added: with 50 souls saved and 30 in the loaded record's
                    // genius data, AddSoul gets 20; if the record already holds 50 or more,
                    // nothing is added.
                    int soulNum = ddSystem.gameDataMgr.GetRecordMgr(heroData.unique_id).geniusMgr.SoulNum;

                    BagSystem bag = ddSystem.bagMgr.GetBagSystem(hero.NetId);

                    if (heroData.soulNum > soulNum)
                    {
                        int _soul_num = heroData.soulNum - soulNum;
                        bag.AddSoul(_soul_num);
                    }
                    hero.GetComponent<HumanAppearance>().ResetAppearent(heroData.sync_seed);

                    hero.IsFreeToBuy = heroData.isFreeToBuy;



                    // Each saved item name maps to a count whose meaning depends on the item kind:
                    // a stored value for the big egg treasure, a level for props that carry a
                    // value, and a number of copies otherwise.
                    foreach (string itemName in heroData.item_dict.Keys)
                    {
                        int number = heroData.item_dict[itemName];

                        // One instance is fetched first to learn the item's kind; an empty result
                        // means the name is unknown, and the entry is skipped.
                        List<Item> item_list = ddSystem.itemDropSys.GetItemByName(itemName, 1);
                        if (item_list.Count == 0)
                        {
                            Debug.LogError("wrong item name " + itemName);
                            continue;
                        }

                        if (item_list[0] is Props)
                        {
                            Props p = (Props)item_list[0];
                            // Big egg treasure: the prop is given first, the code waits until it
                            // reports ready, and then the saved count becomes its value and feeds
                            // the hero's dinosaur summon.
                            if (p.props_type == Props.PropsType.Passive && p.passive_type == Props.PassiveType.Treasure && p.treasure_category == Props.TreasureCategory.BigEgg)
                            {
                                yield return null;
                                yield return null;
                                p.GetWithoutPickOnServer(hero.NetId);
                                while (!p.IsReadyForEachClients_AlwaysTrueOnOthers)
                                {
                                    yield return null;
                                }
                                yield return null;
                                yield return null;
                                p.curValue = number;
                                // Up to two growth passes, each using the first summon of this
                                // hero below height 500. With number 5 and eatMeat_2_grow at 3
                                // both times, the first pass grows it and leaves 2; the second
                                // stores 2 as eaten meat and sets k to 3 to end the loop.
                                for (int k = 0; k < 2; k++)
                                {
                                    AI_CharacterSummon_DinosaurA[] dino_list = ddSystem.stageCtrl.cur_stage.hero_layer.GetComponentsInChildren<AI_CharacterSummon_DinosaurA>();
                                    foreach (AI_CharacterSummon_DinosaurA dino in dino_list)
                                    {
                                        if (dino.transform.position.y < 500 && dino.master == hero)
                                        {
                                            if (number >= dino.eatMeat_2_grow)
                                            {
                                                dino.BroadcastMessage("EvtGrowUp");
                                                number -= dino.eatMeat_2_grow;
                                                yield return null;
                                                yield return null;
                                                yield return null;
                                                yield return null;
                                            }
                                            else
                                            {
                                                k = 3;
                                                dino.SetEatedMeatNum(number);
                                            }
                                            break;
                                        }
                                    }
                                }
                                continue;
                            }
                            // Props that carry a current value are given once, and the saved count
                            // becomes their level through SetLevel.
                            if (p.isHadCurValue)
                            {
                                yield return null;
                                yield return null;
                                p.GetWithoutPickOnServer(hero.NetId);
                                while (!p.IsReadyForEachClients_AlwaysTrueOnOthers)
                                {
                                    yield return null;
                                }
                                yield return null;
                                yield return null;
                                p.SetLevel(number);
                                continue;
                            }
                        }

                        // For other items the count is a number of copies: the first instance is
                        // given, then number - 1 more are fetched and each is given once it
                        // reports ready. With number 3, one copy comes from the first lookup and
                        // two from the second.
                        if (number > 1)
                        {
                            yield return null;
                            yield return null;
                            item_list[0].GetWithoutPickOnServer(hero.NetId);
                            item_list = ddSystem.itemDropSys.GetItemByName(itemName, number - 1);
                            foreach (Item item in item_list)
                            {
                                while (!item.IsReadyForEachClients_AlwaysTrueOnOthers)
                                {
                                    yield return null;
                                }
                                yield return null;
                                yield return null;
                                item.GetWithoutPickOnServer(hero.NetId);
                            }
                        }
                        else
                        {
                            yield return null;
                            yield return null;
                            item_list[0].GetWithoutPickOnServer(hero.NetId);
                        }
                    }
                }

                // Every 0.1 s checks every Item in the scene; once all report ready it waits 0.5 s
                // and tells all clients to set base attributes. Ten seconds of not-ready checks
                // fail the restore.
                while (true)
                {
                    yield return new WaitForSeconds(0.1f);
                    Item[] items = FindObjectsOfType<Item>();
                    bool isAllReceive = true;
                    foreach (Item item in items)
                    {
                        if (!item.IsReadyForEachClients_AlwaysTrueOnOthers)
                        {
                            isAllReceive = false;
                            break;
                        }
                    }
                    if (isAllReceive)
                    {
                        yield return new WaitForSeconds(0.5f);
                        photonView.RPC("RpcBagPickUpOver", RpcTarget.All);
                        break;
                    }
                    else
                    {
                        waitingTimer += 0.1f;
                        if (waitingTimer >= reconnect_time_out)
                        {
                            ReconnectFail();
                            yield break;
                        }
                    }
                }

                waitingTimer = 0;
                Debug.LogWarning("bag");
                // Waits for one RpcBaseAttributeSetupOver per player.
                while (baseAttributeSetupOverNum < player_num)
                {
                    yield return new WaitForSeconds(0.1f);
                    waitingTimer += 0.1f;
                    if (waitingTimer >= reconnect_time_out)
                    {
                        ReconnectFail();
                        yield break;
                    }
                }

                Debug.LogWarning("baseAttributeSetupOverNum");

                waitingTimer = 0;
                // Weapon and armor are rebuilt from the saved name, seed and enchant index.
                // ReInitAttribute runs after the seed is set and before the enchant index, and
                // each piece is handed out four frames later; the pieces are kept in equip_list
                // for the readiness wait.
                List<Equipment> equip_list = new List<Equipment>();
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    Hero hero = ddSystem.heros[i];
                    ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();
                    foreach (ProfileHolder.HeroData hd in offlineProfile.hero_list)
                    {
                        if (hd.unique_id == hero.UserUniqueID)
                        {
                            heroData = hd;
                            break;
                        }
                    }
                    Equipment clone_weapon = ddSystem.equipMgr.getEquipmentCloneAndInit(heroData.weapon.name);
                    clone_weapon.Sync_Seed = heroData.weapon.seed;
                    clone_weapon.ReInitAttribute();
                    clone_weapon.EnchantAttributeIndex = heroData.weapon.enchant_attr_index;
                    yield return null;
                    yield return null;
                    yield return null;
                    yield return null;
                    clone_weapon.GetWithoutPickOnServer(hero.NetId);

                    Equipment clone_armor = ddSystem.equipMgr.getEquipmentCloneAndInit(heroData.armor.name);
                    clone_armor.Sync_Seed = heroData.armor.seed;
                    clone_armor.ReInitAttribute();
                    clone_armor.EnchantAttributeIndex = heroData.armor.enchant_attr_index;
                    yield return null;
                    yield return null;
                    yield return null;
                    yield return null;
                    clone_armor.GetWithoutPickOnServer(hero.NetId);

                    equip_list.Add(clone_weapon);
                    equip_list.Add(clone_armor);
                }

                // Same readiness wait as for bag items, but only over the new equipment and with a
                // 5-second limit; on success all clients apply the saved properties.
                while (true)
                {
                    yield return new WaitForSeconds(0.1f);

                    bool isAllReceive = true;
                    foreach (Equipment equip in equip_list)
                    {
                        if (!equip.IsReadyForEachClients_AlwaysTrueOnOthers)
                        {
                            isAllReceive = false;
                            break;
                        }
                    }

                    if (isAllReceive)
                    {
                        yield return new WaitForSeconds(0.5f);
                        photonView.RPC("RpcEquipPickUpOver", RpcTarget.All);
                        break;
                    }
                    else
                    {
                        waitingTimer += 0.1f;
                        if (waitingTimer >= 5)
                        {
                            ReconnectFail();
                            yield break;
                        }
                    }
                }

                waitingTimer = 0;

                Debug.LogWarning("equip");
                // Waits for one RpcPropertiesSetupOver per player.
                while (propertiesSetupOverNum < player_num)
                {
                    yield return new WaitForSeconds(0.1f);
                    waitingTimer += 0.1f;
                    if (waitingTimer >= reconnect_time_out)
                    {
                        ReconnectFail();
                        yield break;
                    }
                }

                waitingTimer = 0;

                Debug.LogWarning("propertiesSetupOverNum");
                // load stage data

                string cur_stage_name = offlineProfile.curStage;
                // The stage index sent is one less than the saved stageIndex, and one less again
                // when the save was made inside a room, in which case the previous stage's name is
                // used: a saved index of 4 inside a room sends 2.
                int stage_level = (int)offlineProfile.stageLevel;
                int stage_type = (int)offlineProfile.stageType;
                int stage_index = offlineProfile.stageIndex - 1;
                int room_index = offlineProfile.roomIndex;

                ddSystem.profileMgr.IsKillMonster = false;

                if (offlineProfile.curStage.Contains("room"))
                {
                    cur_stage_name = offlineProfile.lastStage;
                    stage_index--;
                }

                // Sent to all, so every client, the master included, sets the stage and starts
                // LoadOfflineSceneOver.
                photonView.RPC("RpcLoadStage", RpcTarget.All, cur_stage_name, stage_level, stage_type, stage_index, room_index);
                Debug.LogWarning("Load stage over");
            }

            // Shared tail: on the master it runs after the stage RPC, on other clients right after
            // their hero report. It marks used potions, rebinds input from the saved controller
            // types, starts scene music and clears each hero's focused ground item.
            ddSystem.potionMgr.SetHadDrinkPotion(offlineProfile.usedPotionList);

            GameSettingMgr.singleton.type_list = offlineProfile.type_list;
            List<ControllerType> type_list = GameSettingMgr.singleton.type_list;
            ddSystem.inputCtrl.ClearBind(true);
            for (int i = 0; i < type_list.Count; i++)
            {
                // With more than one controller type, each device is bound with the extra false
                // argument. A single type passes true.
                if (type_list.Count > 1)
                {
                    ddSystem.inputCtrl.SetInputDevice(type_list[i],false);
                }
                else
                {
                    ddSystem.inputCtrl.SetInputDevice(type_list[i], true);
                }
            }
            ddSystem.stageCtrl.PlaySceneBGM();
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                ddSystem.heros[i].FocusItemOnGround = null;
            }
            // Reached only when no step failed; cancels the overall limit started by name at the
            // top.
            StopCoroutine("ReconnectProcessTimeOutCheck");

        }

        /// <summary>
        /// Overall limit: if ReconnectProcess has not finished 100 seconds after starting, it is
        /// stopped and the restore fails.
        /// </summary>
        private IEnumerator ReconnectProcessTimeOutCheck()
        {
            yield return new WaitForSeconds(100);
            StopCoroutine("ReconnectProcess");
            ReconnectFail();
        }

        /// <summary>
        /// Loads the save record of every player in the room. It only yields through yield break,
        /// so it completes in the same frame it starts. A player without GameRecordData in
        /// TagObject, without a stored record string, or whose string deserializes to null ends the
        /// restore through ReconnectFail.
        /// </summary>
        private IEnumerator LoadRecord()
        {
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                GameRecordData data = (GameRecordData)player.TagObject;
                if (data == null)
                {
                    ReconnectFail();
                    yield break;
                }
                object parsedRecord = null;
                string record_data;
                if (gameRecordDataDict.TryGetValue(data.user_unique_id, out record_data))
                {
                    parsedRecord = Json.Deserialize(gameRecordDataDict[data.user_unique_id]);
                }
                if (parsedRecord == null)
                {
                    ReconnectFail();
                    yield break;
                }
                ddSystem.gameDataMgr.LoadRecordReconnect(parsedRecord, data.record_index, data.user_unique_id);
            }
        }


        /// <summary>
        /// The isHadFail check lets it run once. StopAllCoroutines halts every coroutine on this
        /// behaviour, including ReconnectProcess and the timeout checks. ReconnectFailTimer is
        /// started afterwards so that it is not stopped too. The volume muted during the rebuild is
        /// restored, and the error text is chosen by the current language index.
        /// </summary>
        public void ReconnectFail()
        {
            if (isHadFail)
            {
                return;
            }
            Debug.LogError("ReconnectFail");
            StopAllCoroutines();
            isHadFail = true;

            AudioListener.volume = 1;

            ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString());
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.reconnecting_error_str[GameSettingMgr.singleton.language], Color.red);
            StartCoroutine(ReconnectFailTimer());
        }


        /// <summary>
        /// Leaves the lobby first, then loads the main menu half a second later.
        /// </summary>
        private IEnumerator ReconnectFailTimer()
        {
            NetworkMgr.gameLobbyCtrl.LeaveLobby();
            yield return new WaitForSeconds(0.5f);
            UIMgr.Instance.sceneChange.LoadMainMenu();
        }

        #endregion

        #region rpc
        /// <summary>
        /// Each client reports to the master client once, from Start.
        /// </summary>
        private void LoadReconnectSceneOver()
        {
            photonView.RPC("RpcLoadReconnectSceneOver", RpcTarget.MasterClient);
        }

        /// <summary>
        /// Master side: counts reports until they reach the room's player count; with 3 players the
        /// third call triggers. Single-player restores straight from local data, while multiplayer
        /// broadcasts the master's offline save string to every client.
        /// </summary>
        [PunRPC]
        protected void RpcLoadReconnectSceneOver()
        {
            m_loadReconnectSceneOver_num++;
            Debug.LogWarning("RpcLoadReconnectSceneOver " + m_loadReconnectSceneOver_num);
            if (m_loadReconnectSceneOver_num >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
                {
                    StartCoroutine("ReconnectProcess");
                }
                else
                {
                    //偷偷的换掉存档数据
                    string data = OffLineDataMgr.singleton.ToDataString();
                    photonView.RPC("RpcSendDataToAll", RpcTarget.All, data);
                }
            }
        }

        /// <summary>
        /// Runs on every client, the master included; non-master clients adopt the master's save.
        /// The client's own GameRecordData is looked up by lobby unique id in the broadcast list,
        /// falling back to the local TagObject. Its record_index picks an entry from the local
        /// save's "record" list; with neither, entry 0 and a blank GameRecordData are used.
        /// </summary>
        [PunRPC]
        protected void RpcSendDataToAll(string data)
        {

            if (!PhotonNetwork.IsMasterClient)
            {
                OffLineDataMgr.singleton.GetDataFromString(data);
            }

            StartCoroutine("CheckOtherIsReceiveDataTimeOut");

            GameRecordData offline_data = null;
            Debug.LogWarning("RpcSendDataToAll " + OffLineDataMgr.singleton.gameRecordDataList.Count);
            foreach (GameRecordData gd in OffLineDataMgr.singleton.gameRecordDataList)
            {
                Debug.LogWarning(gd.user_unique_id);
                if (gd.user_unique_id == NetworkMgr.gameLobbyCtrl.UniqueId)
                {
                    offline_data = gd;
                    break;
                }
            }
            if (offline_data == null)
            {
                offline_data =(GameRecordData) PhotonNetwork.LocalPlayer.TagObject;
            }

            object local_key = Json.Deserialize(GameDataPersistance.GetRecordData());
            var dict = local_key as Dictionary<string, object>;
            List<object> record_list = (List<object>)dict["record"];
            object rd = "";
            if (offline_data != null)
            {
                rd = record_list[offline_data.record_index];
            }
            else
            {
                rd = record_list[0];
                offline_data = new GameRecordData();
            }
            Debug.LogWarning("RpcSendDataToAll  self_record : " + offline_data);
            string s = Json.Serialize(rd);
            photonView.RPC("RpcGetOfflineDataOver", RpcTarget.All, PhotonNetwork.LocalPlayer, NetworkMgr.gameLobbyCtrl.UniqueId, offline_data.record_index, offline_data.record_level, offline_data.gameRound,s);
        }

        /// <summary>
        /// After 20 seconds the restore fails unless at least player_num replies were counted; the
        /// check is stopped early once all replies arrive.
        /// </summary>
        private IEnumerator CheckOtherIsReceiveDataTimeOut()
        {
            yield return new WaitForSeconds(20);
            if (getDataOverNum < GameSettingMgr.singleton.player_num)
            {
                ReconnectFail();
            }
        }

        /// <summary>
        /// Runs on every client for every reply, so each client gathers all players' records. The
        /// counter is raised before the empty-string check. Once it reaches the room's player
        /// count, the 20-second check is stopped and ReconnectProcess starts on this client.
        /// </summary>
        [PunRPC]
        protected void RpcGetOfflineDataOver(Player player, string unique_id, int record_index, int record_level,int gameRound, string record_data)
        {
            getDataOverNum++;
            Debug.LogWarning("getDataOverNum " + getDataOverNum);
            if (record_data == "")
            {
                ReconnectFail();
                return;
            }

            GameRecordData game_record_data = new GameRecordData();
            game_record_data.user_unique_id = unique_id;
            game_record_data.record_index = record_index;
            game_record_data.record_level = record_level;
            game_record_data.gameRound = gameRound;
            if (gameRecordDataDict.ContainsKey(unique_id))
            {
                gameRecordDataDict[unique_id] = record_data;
            }
            else
            {
                gameRecordDataDict.Add(unique_id, record_data);
            }
            // This TagObject is what LoadRecord and ReconnectProcess later read for the player.
            player.TagObject = game_record_data;
            Debug.LogWarning("RpcGetOfflineDataOver get record , unique_id : " + unique_id + " record_index : " + game_record_data.record_index);
            if (getDataOverNum >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                try
                {
                    StopCoroutine("CheckOtherIsReceiveDataTimeOut");
                    StartCoroutine("ReconnectProcess");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    ReconnectFail();
                }
            }
        }

        /// <summary>
        /// Each client sends this to all, so every client receives one call per sender. At
        /// player_num calls the counter resets to 0 and Photon loads the scene; with 2 players each
        /// client loads on the second call.
        /// </summary>
        [PunRPC]
        protected void RpcReconnectLoadDataOver(string load_scene_name)
        {
            reconnectLoadDataOver++;
            if (reconnectLoadDataOver >= GameSettingMgr.singleton.player_num)
            {
                reconnectLoadDataOver = 0;
                PhotonNetwork.LoadLevel(load_scene_name);
            }
        }


        /// <summary>
        /// Step counters. The last three are raised only on the master, because their handlers
        /// return early elsewhere, and are read by the master's waiting loops in ReconnectProcess.
        /// </summary>
        private int reconnectLoadDataOver = 0;
        private int heroSpawnOverNum = 0;
        private int baseAttributeSetupOverNum = 0;
        private int propertiesSetupOverNum = 0;

        [PunRPC]
        protected void RpcHeroSpawnOver()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            heroSpawnOverNum++;
        }

        /// <summary>
        /// On every client: applies the saved attack, defence, critical and base HP to each hero,
        /// matched by unique id (blank data if none), then reports to the master.
        /// </summary>
        [PunRPC]
        protected void RpcBagPickUpOver()
        {
            ProfileHolder offlineProfile = OffLineDataMgr.singleton.offlineDataHolder;
            // set base attribute
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();
                foreach (ProfileHolder.HeroData hd in offlineProfile.hero_list)
                {
                    if (hd.unique_id == hero.UserUniqueID)
                    {
                        heroData = hd;
                        break;
                    }
                }
                hero.Attribute.Attack = heroData.properties.attack;
                hero.Attribute.Defence = heroData.properties.defence;
                hero.Attribute.Critical = heroData.properties.critical;
                hero.Attribute.HP = heroData.base_hp;
            }
            photonView.RPC("RpcBaseAttributeSetupOver", RpcTarget.MasterClient);
        }

        [PunRPC]
        protected void RpcBaseAttributeSetupOver()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            baseAttributeSetupOverNum++;
        }

        /// <summary>
        /// On every client: applies the saved max, current and white HP, cooldown reduction and
        /// money. Heroes saved with zero or less current HP die here, and then the client reports
        /// to the master.
        /// </summary>
        [PunRPC]
        protected void RpcEquipPickUpOver()
        {
            ProfileHolder offlineProfile = OffLineDataMgr.singleton.offlineDataHolder;
            // set properties
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();
                foreach (ProfileHolder.HeroData hd in offlineProfile.hero_list)
                {
                    if (hd.unique_id == hero.UserUniqueID)
                    {
                        heroData = hd;
                        break;
                    }
                }
                hero.propertiesInspector.maxHp = heroData.properties.maxHp;
                hero.propertiesInspector.CurrentHp = heroData.properties.CurrentHp;
                hero.propertiesInspector.WhiteHp = heroData.properties.WhiteHp;
                hero.CD_Reduction = heroData.cd;
                ddSystem.bagMgr.GetBagSystem(hero.NetId).AddMoneyOnServer(heroData.money, true);
                if (hero.propertiesInspector.CurrentHp <= 0)
                {
                    hero.die();
                }
            }
            photonView.RPC("RpcPropertiesSetupOver", RpcTarget.MasterClient);
        }

        [PunRPC]
        protected void RpcPropertiesSetupOver()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            propertiesSetupOverNum++;
        }

        /// <summary>
        /// On every client: sets the room index and profile scene, then restores each hero's skill
        /// charge from the saved weapon cooldown. Here heroes and saved entries are paired by list
        /// position, not by unique id. If starting LoadOfflineSceneOver throws, isLoadProfile is
        /// cleared.
        /// </summary>
        [PunRPC]
        protected void RpcLoadStage(string stage_name, int stage_level, int stage_type, int stage_index, int room_index)
        {
            Debug.LogWarning(stage_name);
            ddSystem.profileMgr.RoomIndex = room_index;
            ddSystem.stageCtrl.SetProfileScene(stage_name, (StageLevel)stage_level, (StageType)stage_type, stage_index);
            ProfileHolder offlineProfile = OffLineDataMgr.singleton.offlineDataHolder;
            // 武器cd
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                ProfileHolder.HeroData heroData = offlineProfile.hero_list[i];
                if (hero.Skill != null)
                {
                    hero.Skill.CurChargeValue = heroData.weapon.cur_cd;
                }
            }

            try
            {
                StartCoroutine(LoadOfflineSceneOver());
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                GameSettingMgr.singleton.isLoadProfile = false;
            }
        }

        /// <summary>
        /// Waits up to 5 s for all clients to load, then kills heroes at zero HP again. After 1 s
        /// it restores volume and shows the game UI except in StartStage. After another 0.5 s it
        /// uncovers the screen, re-enables game input, clears isLoadProfile and stores the active
        /// scene name. Only the view's owner schedules its destruction.
        /// </summary>
        private IEnumerator LoadOfflineSceneOver()
        {
            float waitingTimer = 0;
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;

                }
                yield return new WaitForSeconds(0.1f);
                waitingTimer += 0.1f;
                if (waitingTimer >= 5)
                {
                    ReconnectFail();
                    yield break;
                }
            }

            waitingTimer = 0;

            // check is dead
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero != null && hero.propertiesInspector!=null && hero.propertiesInspector.CurrentHp<=0)
                {
                    hero.die();
                }
            }

            yield return new WaitForSeconds(1f);


            

            try
            {
                AudioListener.volume = 1;
                if (!SceneManager.GetActiveScene().name.Equals("StartStage"))
                {
                    UIMgr.Instance.gameUI.Show();
                    UIMgr.Instance.tipBoxMgr.Show();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            yield return new WaitForSeconds(0.5f);
            UIMgr.Instance.sceneChange.UnCover();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            GameSettingMgr.singleton.isLoadProfile = false;
            ddSystem.profileMgr.StageName = SceneManager.GetActiveScene().name;

            if (photonView.IsMine)
            {
                StartCoroutine(DelayDeleteSelf());
            }
        }

        /// <summary>
        /// Destroys the networked object 10 seconds later, which removes it on every client;
        /// ownership is checked again because it may have changed during the wait.
        /// </summary>
        private IEnumerator DelayDeleteSelf()
        {
            yield return new WaitForSeconds(10);
            if (photonView.IsMine)
            {
                PhotonNetwork.Destroy(photonView);
            }
        }


        #endregion

    }
}
