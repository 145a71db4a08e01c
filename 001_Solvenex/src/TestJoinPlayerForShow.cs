/*
 * Lets extra local players drop in or out of a running game by pressing button chords on
 * controllers. Each frame Update scans InControl devices and treats device position i as
 * ControllerType i. An unmapped device joins with Action3+Action4+LeftBumper, and a mapped one
 * leaves with Action1+Action2+LeftBumper. Joining loads a show-join record, registers the
 * controller with GameSettingMgr, spawns a networked character and applies talents one second
 * later. Removing reverses that bookkeeping, destroys the hero and renumbers the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;

namespace Solvenex
{
    public class TestJoinPlayerForShow : MonoBehaviour
    {
        DDSystem ddSystem;

        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            // Unity's object bool check: nothing happens until an input controller exists.
            if (!ddSystem.inputCtrl)
            {
                return;
            }

            // Stops only once more than four heroes exist, so a join is still allowed at four.
            if(ddSystem.heros.Count > 4)
            {
                return;
            }

            for (int i = 0; i < InputManager.Devices.Count; i++)
            {
                InputDevice device = InputManager.Devices[i];
                if (ddSystem.inputCtrl.input_map.Contains((ControllerType)i))
                {
                    if ((device.Action1.IsPressed && device.Action2.IsPressed && device.LeftBumper.IsPressed))
                    {
                        RemovePlayer(ddSystem.inputCtrl.input_map.IndexOf((ControllerType)i), (ControllerType)i);
                        // The break limits each frame to a single join or removal.
                        break;
                    }
                    else
                    {
                        continue;
                    }
                   
                }
                else
                {
                    if (device.Action3.IsPressed && device.Action4.IsPressed && device.LeftBumper.IsPressed)
                    {
                        JoinPlayer((ControllerType)i);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        void JoinPlayer(ControllerType controlType)
        {
            // Record data is loaded first, before the new index and seed are picked.
            ddSystem.gameDataMgr.LoadRecordForShowJoin();

            ddSystem.inputCtrl.input_map.Add(controlType);
            GameSettingMgr.singleton.player_num++;
            GameSettingMgr.singleton.type_list.Add(controlType);
            GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
            // Hero count before spawning picks this player's preset seed; the new player spawns at
            // the first hero's position.
            int index = ddSystem.heros.Count;
            Transform sercins_pos = ddSystem.heros[0].transform;

            string user_unique_id = NetworkMgr.gameLobbyCtrl.UniqueId;
            HeroToken heroToken = new HeroToken();
            heroToken.unique_id = user_unique_id;
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            heroToken.sync_seed = GameSettingMgr.singleton.player_seed_list[index];

            Debug.LogWarning("Spawn player id : " + user_unique_id + " seed " + heroToken.sync_seed);
            // The character prefab is created over Photon with the token's data passed as
            // instantiation data.
            GameObject player_character = Photon.Pun.PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_prefab_name, sercins_pos.position, Quaternion.identity,0, heroToken.data);
            var scale = player_character.transform.localScale;
            player_character.transform.localScale = scale;

            ddSystem.inputCtrl.SetInputDevice(controlType,false);

            StartCoroutine(DelayTriggerGenius());
        }

        System.Collections.IEnumerator DelayTriggerGenius()
        {
            // After one second the newest hero, taken as the last one in heros, gets the genius of
            // the save slot at the same index; this relies on the spawned hero having been added
            // by then.
            yield return new WaitForSeconds(1);
            int index = ddSystem.heros.Count;

            ddSystem.gameDataMgr.recordMgr_list[index - 1].geniusMgr.TakeEffect(ddSystem.heros[index - 1]);

            UIMgr.Instance.tipBoxMgr.AddTipsBoxOnJoin();
        }

        void RemovePlayer(int player_index,ControllerType controlType)
        {
            ddSystem.inputCtrl.RemoveInputType(player_index);
            GameSettingMgr.singleton.type_list.Remove(controlType);
            GameSettingMgr.singleton.player_num--;
            List<Hero> heroes = new List<Hero>();
            Hero player = null;
            // Guards against an index past the hero list; a found hero loses its status panel and
            // is destroyed at once.
            if(ddSystem.heros.Count > player_index)
            {
                player = ddSystem.heros[player_index];
            }
            if(player != null)
            {
                if(UIMgr.Instance.gameUI != null)
                {
                    UIMgr.Instance.gameUI.RemoveCharacterStatus(player.name);
                }
                
                DestroyImmediate(player.gameObject);
                
            }

            // Back to one player: switch to single-player, stop voice recording and reset the
            // local hero to index 0.
            if(GameSettingMgr.singleton.player_num == 1)
            {
                GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
                VoiceChatMgr.Instance.StopVoiceRecord();

                Hero sercir = ddSystem.GetLocalPlayer();
                if (sercir != null)
                {
                    sercir.PlayerIndex = 0;
                }
            }
            else
            {
                // Otherwise each hero listed at player_index or later has its PlayerIndex lowered
                // by one.
                for (int i = player_index; i < ddSystem.heros.Count; i++)
                {
                    ddSystem.heros[i].PlayerIndex--;
                }
            }

            // The slot's player data is deleted last.
            ddSystem.gameDataMgr.DeletePlayerDataForShow(player_index);
            Debug.LogError("RPCConfirm  player_num "+ GameSettingMgr.singleton.player_num);
        }
    }
}
