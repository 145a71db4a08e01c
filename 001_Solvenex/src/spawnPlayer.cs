/*
 * Spawns the local player's networked heroes at child transforms of this object once every client
 * has loaded the scene. The spawn point, seed and input binding depend on the mode. Online PVE
 * places one hero per configured controller, starting from a slot chosen by the player's place in
 * the room list. Other online modes place one hero at that place's slot, and local play places one
 * hero per controller with seeds taken from the settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;

namespace Solvenex {
	public class SpawnPlayer : MonoBehaviour {
		// Use this for initialization
		void Start () {
			StartCoroutine (DelaySpawnPlayer ());
		}

		/// <summary>
		/// Waits for three frame ends, then polls every frame until the stage controller reports
		/// that every client has loaded.
		/// </summary>
		private IEnumerator DelaySpawnPlayer()
		{
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			DDSystem ddSystem_temp = GameObject.Find ("system").GetComponent<DDSystem> ();
			while (ddSystem_temp.stageCtrl.isEveryClientsLoadSceneOver == false) {
				yield return new WaitForEndOfFrame ();
			}
			SpawnPlayerNormal ();
		}

		private void SpawnPlayerNormal()
		{
			DDSystem ddSystem_temp = GameObject.Find ("system").GetComponent<DDSystem> ();
			// Returns early when the hero list already holds as many heroes as the room has
			// players, so a second run does not spawn extra heroes.
			if (ddSystem_temp.heros.Count >= PhotonNetwork.CurrentRoom.PlayerCount) {
				return;
			}
			List<ControllerType> type_list = GameSettingMgr.singleton.type_list;
			ddSystem_temp.inputCtrl.ClearBind (true);
			Transform pl_trans = this.transform;
			string user_id = NetworkMgr.gameLobbyCtrl.UniqueId;
			if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer) {
				if (GameSettingMgr.singleton.gameMode == GameMode.PVE) {
					int player_count = PhotonNetwork.PlayerList.Length;
					int index = 0;
					// The local player's place in PlayerList, matched by the user id stored in
					// TagObject, picks the first slot: place 0 gives 0; place 1 gives 2 with four
					// players and 4 otherwise; place 2 gives 6; place 3 gives 7. No match leaves
					// 0.
					for (int i = 0; i < player_count; i++) {
						GameRecordData data = (GameRecordData)PhotonNetwork.PlayerList [i].TagObject;
						Debug.LogWarning("id : " + user_id + " " + data.user_unique_id);
						if (user_id == data.user_unique_id) {
							if (i == 0) {
								index = 0;
								break;
							}
							if (i == 1) {
								if (player_count == 4) {
									index = 2;
									break;
								} else {
									index = 4;
									break;
								}

							}
							if (i == 2) {
								index = 6;
								break;
							}
							if (i == 3) {
								index = 7;
								break;
							}
							break;
						}
					}

					// Heroes fill consecutive slots from there: place 1 of 4 players with two
					// controllers uses children 2 and 3. Each hero copies the x scale of its spawn
					// point, and SetInputDevice gets true only when there is a single controller.
					for (int i = 0; i < type_list.Count; i++) {
						HeroToken token = new HeroToken ();
						token.unique_id = user_id;
						Random.InitState(System.DateTime.Now.Millisecond);
						token.sync_seed = PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed (PhotonNetwork.LocalPlayer.ActorNumber);
						Debug.LogWarning("Spawn player id : " + user_id + " seed " + token.sync_seed);
						GameObject player = PhotonNetwork.Instantiate (ddSystem_temp.prefabsInNet.character_prefab_name, pl_trans.GetChild (index).position, Quaternion.identity, 0, token.data);
						Vector3 pos = player.transform.localScale;
						pos.x = pl_trans.GetChild (index).localScale.x;
						player.transform.localScale = pos;
						ddSystem_temp.inputCtrl.SetInputDevice (type_list [i], type_list.Count == 1);
						index++;
					}
				} else {
					int player_count = PhotonNetwork.PlayerList.Length;
					for (int i = 0; i < player_count; i++) {
						GameRecordData data = (GameRecordData)PhotonNetwork.PlayerList [i].TagObject;
						// Non-PVE online play spawns one hero at the child matching the player's
						// place and binds the first controller type.
						if (user_id == data.user_unique_id) {
							HeroToken token = new HeroToken ();
							token.unique_id = user_id;
							Random.InitState(System.DateTime.Now.Millisecond);
							token.sync_seed = PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed (PhotonNetwork.LocalPlayer.ActorNumber);
							Debug.LogWarning("Spawn player id : " + user_id + " seed " + token.sync_seed);
							GameObject player = PhotonNetwork.Instantiate (ddSystem_temp.prefabsInNet.character_prefab_name, pl_trans.GetChild (i).position, Quaternion.identity, 0, token.data);
							Vector3 pos = player.transform.localScale;
							pos.x = pl_trans.GetChild (i).localScale.x;
							player.transform.localScale = pos;
							ddSystem_temp.inputCtrl.SetInputDevice (type_list [0], true);
						}
					}
				}
			} else {
				// Local play spawns one hero per controller at children 0, 1 and so on, taking
				// each seed from player_seed_list at the same index.
				for (int i = 0; i < type_list.Count; i++) {
					HeroToken token = new HeroToken ();
					token.unique_id = user_id;
					Random.InitState(System.DateTime.Now.Millisecond);
					token.sync_seed = GameSettingMgr.singleton.player_seed_list [i];
					Debug.LogWarning("Spawn player id : " + user_id + " seed " + token.sync_seed);
					GameObject player = PhotonNetwork.Instantiate (ddSystem_temp.prefabsInNet.character_prefab_name, pl_trans.GetChild (i).position, Quaternion.identity, 0, token.data);
					Vector3 pos = player.transform.localScale;
					pos.x = pl_trans.GetChild (i).localScale.x;
					player.transform.localScale = pos;
					if (type_list.Count > 1) {
						ddSystem_temp.inputCtrl.SetInputDevice (type_list [i], false);
					} else {
						ddSystem_temp.inputCtrl.SetInputDevice (type_list [i], true);
					}
					
				}
			}
		}
	}
}
