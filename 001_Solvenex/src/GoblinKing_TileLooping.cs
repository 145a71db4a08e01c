/*
 * Runs the goblin-king boss stretch as a strip of four ground tiles that are recycled leftward as
 * heroes advance. Each recycled tile gets a seeded random layout of scene items. While the boss's
 * tank is intact, Update, gated by isNeedUpdate and isStartUpdate, removes objects and items near
 * the boss, keeps heroes in bounds relative to it, and hides dead heroes close to it. Only the
 * PhotonView owner decides when to recycle a tile; it then calls OnEventChangeTiles on the other
 * clients, which repeat the same rotation, and the shared seed makes their spawned items match.
 * Once the tank breaks, the end section and chest are placed on the leftmost tile and hidden
 * heroes are shown again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ND;
using DrareRix;
using Photon.Pun;

namespace Solvenex {
	public class GoblinKing_TileLooping : Photon.Pun.MonoBehaviourPun, IStateSaveable {

		/// <summary>
		/// The four tile slots are ordered right to left: after each rotation tile3 is the leftmost
		/// tile and tile2 the one next to it.
		/// </summary>
		public Transform Goblin_King ;
		public Transform tile0 ;
		public Transform tile1 ;
		public Transform tile2 ;
		public Transform tile3 ;

		public Transform WinWay ;
		/// <summary>
		/// An owned hero this many units or more to the left of the boss loses the ability to move
		/// left until it comes back closer.
		/// </summary>
		public float maxHeroDis = 14.5f ;

		public List<Transform> things_prefab_list ;
		public List<GameObject> sceneItem_prefab_list ;

		private DDSystem ddSystem ;
		private GoblinKing_AI boss_ai ;

		/// <summary>
		/// Owned heroes currently blocked from moving left; Update reapplies canLeft = false to
		/// them every frame.
		/// </summary>
		private List<Hero> confirmNotMoveLeft ;

		/// <summary>
		/// isNeedUpdate enables the loop at all. isStartUpdate turns true only once every client
		/// has loaded. isInstantiateWinWay makes the end-section coroutine start once.
		/// </summary>
		private bool isNeedUpdate ;
		private bool isStartUpdate ;
		private int random_seed ;
		private bool isInstantiateWinWay ;

		/// <summary>
		/// Dead heroes hidden near the boss; they are parked on a living hero until the tank
		/// breaks, then reshown.
		/// </summary>
		private List<Hero> hasDiedHero_list ;

		void OnEnable()
		{
			LudeoManager.Instance?.RegisterStateSaveable(this);
		}

		void OnDisable()
		{
			LudeoManager.Instance?.DeregisterStateSaveable(this);
		}

		void Start () {
			ddSystem = GameObject.Find("system").GetComponent<DDSystem> ();
			boss_ai = Goblin_King.GetComponent<GoblinKing_AI> () ;
			confirmNotMoveLeft = new List<Hero> () ;
			hasDiedHero_list = new List<Hero> () ;
			// The seed comes from the object's name, which lets every client derive the same item
			// layouts.
			random_seed = ddSystem.GetSyncSeed (transform.name);
			
			// 如果击杀了关底怪物，且加载存档中，直接安排关底宝箱后面的内容
			if (GameSettingMgr.singleton.isLoadProfile && ddSystem.profileMgr.IsKillMonster) {
				// When a saved game is loaded with the boss already killed, single-player lays out
				// the end section directly. In multiplayer neither coroutine starts and
				// isNeedUpdate stays false, so Update does nothing.
				if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer && GameSettingMgr.singleton.gameType != GameType.LanMutilPlayer) {
					StartCoroutine(InitWinWay()) ;
					isNeedUpdate = false ;
				}
			} else {
				StartCoroutine(CheckStartProcess()) ;
				isNeedUpdate = true ;
			}
			
			// Lowers a position limit on DDSystem while this object exists; OnDestroy sets it back
			// to -60.
			ddSystem.PositionMinXValue = -2000 ;
		}

		void OnDestroy() {
			if (ddSystem != null) {
				ddSystem.PositionMinXValue = -60 ;
			}
		}

		IEnumerator InitWinWayDelay() {
			yield return new WaitForSeconds(2.0f) ;
			StartCoroutine(InitWinWay()) ;
		}

		/// <summary>
		/// Polls once a second until every client has loaded the scene, then waits one more second,
		/// so Update starts at least 2 s after Start; the first item layout goes on tile3.
		/// </summary>
		IEnumerator CheckStartProcess() {
			yield return new WaitForSeconds(1.0f) ;
			while (true) {
				if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver) {
					break ;
				}
				yield return new WaitForSeconds(1.0f) ;
			}
			yield return new WaitForSeconds(1.0f) ;
			isStartUpdate = true ;
			instantiateThings (tile3.localPosition) ;
		}

		IEnumerator InitWinWay() {
			yield return new WaitForSeconds(2.5f);

			// 安排关底宝箱后面的内容
			if (tile3 != null) {
				Vector3 pos = tile3.localPosition ;
				WinWay.transform.localPosition = pos ;

				// 删除关底前生成的内容
				for (int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; ++i) {
					Transform child = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild (i) ;
					// Removes temporary objects lying more than 10 units to the left of the x
					// value from GetLeftHeroPos.
					if (ddSystem.GetLeftHeroPos ().x > child.localPosition.x + 10) {
						Destroy (child.gameObject) ;
					}
				}


				// 恢复关底宝箱
				Vector3 target = WinWay.transform.Find("gold_chest_pos").position;
				Chest chest = ddSystem.stageCtrl.cur_stage.other_layer.GetComponentInChildren<Chest>() ;
				if (chest != null) {
					// Every item is shifted by the chest's offset so it keeps its place relative
					// to the chest: chest x 50, target x 20, offset 30, so an item at 52 moves to
					// 22.
					Vector3 off = chest.transform.position - target ;
					chest.transform.position = target ;
					foreach(Item item in ddSystem.stageCtrl.cur_stage.item_layer.GetComponentsInChildren<Item>()) {
						Component com = item as Component;
						Vector3 chest_pos = com.transform.position - off ;
						com.transform.position = chest_pos ;
					}
				}

				// The end section now occupies tile3's place, so the tile is removed.
				DestroyImmediate (tile3.gameObject) ;
			}
		}

		IEnumerator InstantiateWinWayAfterTankBroken() {
			// 插入关底最后一块地图
			yield return new WaitForSeconds(2.0f);
			Vector3 pos = tile3.localPosition ;
			WinWay.transform.localPosition = pos ;

			// 删除关底前生成的内容
			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; ++i) {
				Transform child = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild (i) ;
				if (ddSystem.GetLeftHeroPos ().x > child.localPosition.x + 10) {
					Destroy (child.gameObject) ;
				}
			}

			// 处理被隐藏的玩家
			for (int i = 0; i < hasDiedHero_list.Count; ++i) {
				Vector3 rePos = WinWay.transform.position ;
				// Reshown heroes are spread one unit apart: the first lands 4 units right of the
				// end section, the second 5, and so on.
				rePos.x += 4 + i;
				if (hasDiedHero_list[i] != null) {
					hasDiedHero_list[i].transform.position = rePos ;
					// Waits one frame between moving a hero and reshowing it.
					yield return new WaitForEndOfFrame () ;
					var hide = hasDiedHero_list[i].GetComponent<EntityHide>() ;
					if (hide != null) {
						hide.ReShow () ;
					}
					GameObject.Find("UI_Root").GetComponent<UIMgr>().reviveUIMgr.GetReviveUI(hasDiedHero_list[i].name).ShowTips(hasDiedHero_list[i]);
				}
			}
			hasDiedHero_list.Clear () ;

			// 把隐藏的玩家安排到旁边侧
			for (int i = 0; i < ddSystem.heros.Count; ++i) {
				Vector3 rePos = WinWay.transform.position ;
				rePos.x += 4 ;
				Hero hero = ddSystem.heros[i] ;
				if (hero != null && !hero.IsAlive && Mathf.Abs (hero.transform.position.x - Goblin_King.transform.position.x) < 4) {
					hero.transform.position = rePos ;
				}
			}

			DestroyImmediate (tile3.gameObject) ;
		}

	
		void Update () {
			if (!isNeedUpdate) {
				return ;
			}
			if (!isStartUpdate) {
				return ;
			}


			// Once the tank is broken, the end-section coroutine starts a single time, and every
			// later frame returns here, skipping all the checks below.
			if (boss_ai.isTankBroken()) {
				if (!isInstantiateWinWay) {
					isInstantiateWinWay = true ;
					StartCoroutine(InstantiateWinWayAfterTankBroken()) ;
				}
				return ;
			}

			// Rotates when the x from GetRightHeroPos plus 3 is below the second-leftmost tile:
			// with tile2 at -10 and that hero at -14, -11 < -10 triggers it. The old tile0 goes
			// one tile width, 15.36, left of tile3, e.g. tile3 at -30.72 puts it at -46.08, and
			// then becomes tile3.
			if (photonView.isActived && photonView.IsMine && ddSystem.GetRightHeroPos().x + 3 < tile2.localPosition.x) {
				//把tile3移动到地图最左边
				Vector3 pos = tile3.localPosition;
				pos.x = pos.x - 15.36f;
				tile0.localPosition = pos;
				//变换tile
				Transform tem = tile0;
				tile0 = tile1;
				tile1 = tile2;
				tile2 = tile3;
				tile3 = tem;

				instantiateThings(pos);
				// The owner has already rotated and spawned locally; OnEventChangeTiles returns
				// early for it and repeats both on the other clients.
				ChangeTiles () ;
			}	

			if (Goblin_King == null) {
				return ;
			}

			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; ++i) {
				Transform temp_child = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild (i) ;
				if (!temp_child.name.Contains ("Bomb") && !temp_child.name.Contains ("skill") && temp_child.localPosition.x > Goblin_King.localPosition.x - 3.8f) {
					Destroy (temp_child.gameObject) ;
				}
			}

			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.item_layer.childCount; ++i) {
				Transform item = ddSystem.stageCtrl.cur_stage.item_layer.GetChild (i) ;
				if (item.localPosition.x > Goblin_King.localPosition.x - 3.2f) {
					// Items are moved out of view at once. Networked ones are destroyed only by
					// their owner through PhotonNetwork.Destroy; items without a PhotonView are
					// destroyed locally.
					item.transform.position = new Vector3(0, 100, 0) ;
					PhotonView pun = item.GetComponent<PhotonView>() ;
					if (pun != null) {
						if (pun.isActived && pun.IsMine) {
							PhotonNetwork.Destroy (pun);
						}
					} else {
						Destroy (item.gameObject) ;
					}
				}
			}

			//如果英雄离boss过远，则不允许向左移动
			for (int i = 0; i < ddSystem.heros.Count; ++i) {
				Hero hero = ddSystem.heros[i] ;
				if (hero.IsOwner) {
					// With the boss at x 0, an owned hero at -15 is 15 units away, which is at
					// least 14.5, so it is blocked from moving left.
					if (Goblin_King.transform.localPosition.x - hero.transform.localPosition.x >= maxHeroDis) {
						if (!confirmNotMoveLeft.Contains(hero)) {
							confirmNotMoveLeft.Add(hero) ;
						}
					} else if (confirmNotMoveLeft.Contains(hero)) {
						confirmNotMoveLeft.Remove(hero) ;
						hero.moveHandler.canLeft = true ;
					}
				}
			}

			for (int i = 0; i < confirmNotMoveLeft.Count; ++i) {
				if (confirmNotMoveLeft[i] != null) {
					confirmNotMoveLeft[i].moveHandler.canLeft = false ;
				}
			}

			// 限定最左边位置
			for (int i = 0; i < ddSystem.heros.Count; ++i) {
				Hero hero = ddSystem.heros[i] ;
				// By operator precedence this skips a living hero at x 1990 or beyond, or every
				// hero once the boss reaches 1990.
				if (hero.IsAlive && hero.transform.position.x >= 1990 || Goblin_King.transform.position.x >= 1990) continue ;
				// Living heroes are kept at least 5 units left of the boss: with the boss at 10, a
				// hero at 7 is moved back to 5.
				if (hero.IsAlive && hero.transform.position.x >= Goblin_King.transform.position.x - 5) {
					Vector3 pos = hero.transform.position ;
					pos.x = Goblin_King.transform.position.x - 5 ;
					hero.transform.position = pos ;
				}
			}

			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i) {
				Transform child = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild (i) ;
				// Summoned monsters within 3.5 units of the boss are moved far away to (1000,
				// 1000) instead of being destroyed.
				if (child != null && child.GetComponent<AI_CharacterSummon_Monster>() != null && Mathf.Abs(child.position.x - Goblin_King.transform.position.x) < 3.5f) {
					child.position = new Vector3 (1000, 1000, 0) ;
				}
			}

			// 检测玩家死亡时候隐藏
			checkPlayerDieAndDisappear() ;
			
		}

		private void instantiateThings(Vector3 to_pos) {
			// Reseeds Unity's global random generator and advances the seed. Each client that
			// makes the same sequence of calls picks the same template.
			UnityEngine.Random.InitState (random_seed);
			random_seed++;
			int rand = UnityEngine.Random.Range(0,things_prefab_list.Count); 

			Transform t = things_prefab_list [rand];
			
			// Each child of the chosen template names a prefab and marks a position offset from
			// to_pos; a child whose name matches no prefab is skipped.
			for (int i = 0; i < t.childCount; ++i) {
				Transform child = t.GetChild(i) ;
				GameObject prefab = null ;
				foreach (GameObject pb in sceneItem_prefab_list) {
					if (pb.name.Equals(child.name)) {
						prefab = pb ;
						break ;
					}
				}


				if (prefab == null) {
					continue ;
				}
				GameObject thing_obj = Instantiate (prefab) as GameObject;
				thing_obj.transform.position = child.transform.localPosition + to_pos;
				thing_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				thing_obj.name = thing_obj.name.Replace ("(Clone)", "");

			}
		}

		/// <summary>
		/// Runs only while at least one hero lives. A dead hero within 5 units of the boss is
		/// hidden, marked revived in the UI, and announced to all clients; the RPC handler skips
		/// heroes already in the list. Every hidden hero is then moved onto the first living hero
		/// each frame.
		/// </summary>
		void checkPlayerDieAndDisappear() {
			// 如果有英雄死亡，但没有全灭，则把死亡的英雄隐藏起来
			if (!ddSystem.isHerosDie()) {
				Hero living_hero = null ;
				for (int i = 0; i < ddSystem.heros.Count; ++i) {
					Hero hero = ddSystem.heros[i];
					if (hero != null && hero.IsAlive) {
						living_hero = hero ;
						break ;
					}
				}

				for (int i = 0; i < ddSystem.heros.Count; ++i) {
					Hero hero = ddSystem.heros[i];
					if (hero == null || hero.IsAlive) continue ;
					if (Mathf.Abs(hero.transform.position.x - Goblin_King.transform.position.x) < 5 && !hasDiedHero_list.Contains(hero)) {
						hasDiedHero_list.Add(hero) ;
						hero.gameObject.AddComponent<EntityHide>() ;
						GameObject.Find("UI_Root").GetComponent<UIMgr>().reviveUIMgr.GetReviveUI(hero.name).ReviveSucceed();
						photonView.RPC ("OnEventOnePlayerDisappear", RpcTarget.All, hero.photonView.ViewID) ;
					} 
				}

				for (int i = 0; i < hasDiedHero_list.Count; ++i) {
					Hero hero = hasDiedHero_list[i] ;
					if (hero != null) {
						hero.transform.position = living_hero.transform.position ;
					}
				}
			}
		}

		void ChangeTiles () {
			photonView.RPC ("OnEventChangeTiles", RpcTarget.All) ;
		}

		[Photon.Pun.PunRPC]
		protected void OnEventChangeTiles() {
			if (photonView.IsMine) {
				return ;
			}
			//把tile3移动到地图最左边
			Vector3 pos = tile3.localPosition;
			pos.x = pos.x - 15.36f;
			tile0.localPosition = pos;
			//变换tile
			Transform tem = tile0;
			tile0 = tile1;
			tile1 = tile2;
			tile2 = tile3;
			tile3 = tem;
			instantiateThings(pos);

		}

		[Photon.Pun.PunRPC]
		protected void OnEventOnePlayerDisappear(int netId) {
			// Ignored once the end section has been started, because the reshow step has already
			// run or is running.
			if (isInstantiateWinWay) return ;
			var view = Photon.Pun.PhotonView.Find(netId) ;
			if (view != null) {
				var doge = view.GetComponent<Hero>() ;
				if (!hasDiedHero_list.Contains(doge)) {
					hasDiedHero_list.Add(doge) ;
					doge.gameObject.AddComponent<EntityHide>() ;
					GameObject.Find("UI_Root").GetComponent<UIMgr>().reviveUIMgr.GetReviveUI(doge.name).ReviveSucceed();
				}
			}
		}
		
		public void SetSaveState(TorritroStateObject saveDict)
		{
			// The Unity null checks skip a tile that has been destroyed by DestroyImmediate.
			// Positions are stored per slot, so after rotations a key names a slot, not a
			// particular tile object.
			if (tile0)
			{
				saveDict.SetAttribute("tile0.localPosition", tile0.localPosition);
			}
			if (tile1)
			{
				saveDict.SetAttribute("tile1.localPosition", tile1.localPosition);
			}
			if (tile2)
			{
				saveDict.SetAttribute("tile2.localPosition", tile2.localPosition);
			}
			if (tile3)
			{
				saveDict.SetAttribute("tile3.localPosition", tile3.localPosition);
			}
			saveDict.SetAttribute("isNeedUpdate", isNeedUpdate);
			saveDict.SetAttribute("isStartUpdate", isStartUpdate);
			saveDict.SetAttribute("random_seed", random_seed);
			saveDict.SetAttribute("isInstantiateWinWay", isInstantiateWinWay);
			saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject())));
			saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
		}
		
		public void PreRestoreState(TorritroStateObjectRestore saveDict)
		{
		}
		
		/// <summary>
		/// Restores each remaining slot's local position from its key, then the flags and the seed,
		/// so later layouts continue the saved sequence.
		/// </summary>
		public void RestoreState(TorritroStateObjectRestore saveDict)
		{
			
			if (tile0)
			{
				Vector3 value = tile0.position;
				saveDict.TryGetAttribute("tile0.localPosition", ref value);
				tile0.localPosition = value;
			}
			if (tile1)
			{
				Vector3 value = tile1.position;
				saveDict.TryGetAttribute("tile1.localPosition", ref value);
				tile1.localPosition = value;
			}
			if (tile2)
			{
				Vector3 value = tile2.position;
				saveDict.TryGetAttribute("tile2.localPosition", ref value);
				tile2.localPosition = value;
			}
			if (tile3)
			{
				Vector3 value = tile3.position;
				saveDict.TryGetAttribute("tile3.localPosition", ref value);
				tile3.localPosition = value;
			}
			saveDict.TryGetAttribute("isNeedUpdate", out isNeedUpdate);
			saveDict.TryGetAttribute("isStartUpdate", out isStartUpdate);
			saveDict.TryGetAttribute("random_seed", out random_seed);
			saveDict.TryGetAttribute("isInstantiateWinWay", out isInstantiateWinWay);
		}
		
		public GameObject GetRootObject()
		{
			return gameObject;
		}
		
		public string GetKey()
		{
			return Utility.GetGameObjectPath(gameObject, true, true);
		}
		
		
	}
}
