/*
 * Acts as the scene-wide hub of a Photon PUN networked Unity game. On Awake it registers itself as
 * the static Instance, binds manager components found under named child objects, and then loads
 * eight manager prefabs from Resources one after another, rebinding after each load. It keeps the
 * list of player Hero objects, orders them for head-tip display, and answers queries about their
 * positions, life and ownership. Save, reset, restart and end methods drive a session's lifecycle,
 * and the quit hook holds back application exit in online play until saving and achievement upload
 * finish. Most other methods are PunRPC handlers that forward network events to stage, PVP, audio
 * and data managers, plus a by-name RPC relay limited to a whitelist, a shared start-up time from
 * which clients derive identical seeds, and a handshake barrier that runs an action once every
 * player in the room has reported the same action id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Threading;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using ND;
using ND.Passport;

namespace Solvenex
{
	public class DDSystem : MonoBehaviourPun
	{
		#region 单例和生命周期事件管理
		/// <summary>
		/// The manager references below are filled at runtime by InitChildObj, not by the
		/// inspector, and each stays null until a child object with the matching name and component
		/// exists under this transform.
		/// </summary>
		[NonSerialized]
		public InputController inputCtrl;
		[NonSerialized]
		public MenuInputCtrl menuInputCtrl;
		[NonSerialized]
		public SortingOrderCtrl sortingCtrl;
		[NonSerialized]
		public AnimatorCtrlSystem animatorCtrlSys;
		[NonSerialized]
		public BeAttackedColorSystem beAttackedColorSys;
		[NonSerialized]
		public GameStageCtrl stageCtrl;
		[NonSerialized]
		public DebuffMgr debuffMgr;
		[NonSerialized]
		public EquipmentMgr equipMgr;
		[NonSerialized]
		public AttributesMgr attrsMgr;
		[NonSerialized]
		public ActionMgr actionMgr;
		[NonSerialized]
		public HumanAppearanceDataMgr humanAppearanceMgr;
		[NonSerialized]
		public EffectsMgr effectsMgr;
		[NonSerialized]
		public PotionMgr potionMgr;
		[NonSerialized]
		public CoinMgr coinMgr;
		[NonSerialized]
		public PropsMgr propsMgr;
		[NonSerialized]
		public SuppliesMgr supplyMgr;
		[NonSerialized]
		public KeyMgr keyMgr;
		[NonSerialized]
		public SoulMgr soulMgr;
		[NonSerialized]
		public AudioMgr audioMgr;
		[NonSerialized]
		public ItemDropSys itemDropSys;
		[NonSerialized]
		public BagMgr bagMgr;
		[NonSerialized]
		public CameraCtrl camCtrl;
		[NonSerialized]
		public GameSceneChange gameSceneChange;
		[NonSerialized]
		public JoystickCtrl joystickCtrl;
		[NonSerialized]
		public PrefabsInNetwork prefabsInNet;
		[NonSerialized]
		public PrefabsNotInNetwork prefabsNotInNet;
		[NonSerialized]
		public InputMapping inputMapping;
		[NonSerialized]
		public GameDataMgr gameDataMgr;
		[NonSerialized]
		public AchievementMgr achievementMgr;
		[NonSerialized]
		public DamageValueMgr damageValueMgr;
		[NonSerialized]
		public ProfileMgr profileMgr;
		[NonSerialized]
		public FragmentMgr fragmentMgr;
		[NonSerialized]
		public SceneItemMgr sceneItemMgr;
		[NonSerialized]
		public PVPMgr pvpMgr;
		private CameraCtrl m_camCtrl;

		/// <summary>
		/// Awake assigns this, so it points to the most recently awoken instance; other code
		/// reaches every manager field through it.
		/// </summary>
		public static DDSystem Instance { get; protected set; }

        #region 改变主摄像机寻找查找方式 MainCamera
        private static Camera m_mainCamera;
		/// <summary>
		/// Resolves lazily and caches the result: first Camera.main, then a GameObject named "Main
		/// Camera". Unity's overloaded == treats a destroyed camera as null, so a camera lost on a
		/// scene change is looked up again on the next read; the getter returns null when neither
		/// lookup finds one.
		/// </summary>
		public static Camera MainCamera
		{
			get
			{
				if(m_mainCamera == null)
                {
					if(Camera.main != null)
                    {
						m_mainCamera = Camera.main;
                    }
                    else
                    {
						GameObject cameraObj = GameObject.Find("Main Camera");
						if (cameraObj != null)
						{
							m_mainCamera = cameraObj.GetComponent<Camera>();
						}
					}
                }
				return m_mainCamera;
			}
		}
		#endregion

		private static int gameDifficulty;
		public static int GameDifficulty
		{
			get
			{
				// Reads player_num on every get and writes it back to the static field, so the
				// result follows the current setting rather than the copy SetGameDifficulty stored
				// earlier.
				gameDifficulty = GameSettingMgr.singleton.player_num;
				return gameDifficulty;
			}
		}

		private void Awake()
		{
			Instance = this;
			// Binds whichever manager children already exist; the coroutine started by
			// SyncLoadChild binds the rest as their prefabs arrive.
			InitChildObj();
			// Needs a camera tagged MainCamera that carries a CameraCtrl at the moment this object
			// awakes.
			camCtrl = Camera.main.GetComponent<CameraCtrl>();
			heros = new List<Hero>();
            SyncLoadChild();
			// With the invariant culture on the main thread, number formatting and parsing use '.'
			// as the decimal separator whatever the player's locale is.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// Both subscriptions are removed in OnDestroy, so neither the static disconnect event
			// nor the quit hook keeps calling a destroyed instance.
			PunGameLobbyCtrl.OthersDisconnectedFromPhoton += OnPhotonPlayerDisconnectedCallBack;
			Application.wantsToQuit += WantsToQuit;

        }
		private void OnDestroy()
		{
			PunGameLobbyCtrl.OthersDisconnectedFromPhoton -= OnPhotonPlayerDisconnectedCallBack;
			Application.wantsToQuit -= WantsToQuit;
		}
		#region Quit应用逻辑
		private bool shouldQuit = false;
		public bool QuitRequested = false;
		/// <summary>
		/// Unity calls this when the application tries to quit, and a false return cancels the
		/// quit. Ludeo gameplay and an uninitialised lobby quit at once, and offline mode saves
		/// first and then quits. Online, the first call pauses the game, cancels the quit and
		/// starts OnQuitSave; that coroutine calls Application.Quit again, and this second call
		/// sees shouldQuit set and lets the application close.
		/// </summary>
		private bool WantsToQuit()
        {
			bool wantsToQuit = false;
			//先承认，再存;不应该先存再承认
			if (LudeoManager.Instance.IsLudeoBeginGameplay)
			{
				return true;
			}
			if (!NetworkMgr.gameLobbyCtrl.Initialized)
			{
				return true;
			}
			else if (NetworkMgr.gameLobbyCtrl.OfflineMode)
			{
				SaveData();
				return true;
			}
			else
			{
				// Freezing time and disabling every EventSystem stops gameplay and UI input while
				// the save runs; QuitRequested lets other code see that a quit is pending.
				Time.timeScale = 0;
				QuitRequested = true;
				EventSystem[] allEventSystems = FindObjectsOfType<EventSystem>();
				foreach (EventSystem eventSystemIterator in allEventSystems)
				{
					eventSystemIterator.enabled = false;
				}
				if (shouldQuit)
				{
					// The Epic Online Services shutdown runs only on the final, accepted quit pass
					// and only when an Epic platform interface is registered.
					if (PlatformManager.PlatformInterfaces.ContainsKey(Platform.Epic))
					{
						PlayEveryWare.EpicOnlineServices.EOSManager.Instance.OnShutdown();
					}
				wantsToQuit=true;
				return wantsToQuit;
			}
			else
			{
					StartCoroutine(OnQuitSave());
					wantsToQuit=false;
					return wantsToQuit;
				}
			}
		}
			IEnumerator OnQuitSave()
            {
			// Saving and the wait for the achievement upload happen only when a LudeoManager
			// exists and holds no profile string; otherwise the coroutine goes straight to
			// quitting.
			if (LudeoManager.Instance && LudeoManager.Instance.ProfileString == null) 
				{
            	SaveData();
			// WaitUntil is checked once per frame and does not depend on Time.timeScale, so it
			// still advances after WantsToQuit set the scale to 0; quitting waits until
			// achievementMgr reports the upload done.
			yield return new WaitUntil(() => {
				return achievementMgr.achievementDataUploaded;
				});
				}
				shouldQuit = true;
				// This re-enters WantsToQuit, which now finds shouldQuit true and accepts the
				// quit.
				Application.Quit();
				yield break;
			}

		#endregion
		private void Start()
		{
			// Only the master client picks the start-up time; the StartUpTime setter then sends it
			// to the other clients.
			if (PhotonNetwork.IsMasterClient)
			{
				#region Init
				InitSetupTime();
				#endregion
			}

			SetGameDifficulty();
			if (ping_list == null)
				ping_list = new Queue<int>();
			player_ping_list = new Dictionary<int, int>();
		}
		public int syncLoadEnd_count { get; protected set; }
		public bool IsSyncLoadEnd
		{
			get
			{
				// Eight equals the number of LoadDataSync calls in SyncLoadChildTimer, so this
				// becomes true only once the last prefab, SingleSystem, has been instantiated and
				// bound.
				return syncLoadEnd_count >= 8;
			}
		}
            public void SyncLoadChild()
            {
                StartCoroutine(SyncLoadChildTimer());
            }

            /// <summary>
            /// Waits three end-of-frame steps before the first load, then loads each manager prefab
            /// in turn; yield return StartCoroutine does not continue until that load has finished,
            /// so the prefabs appear strictly in this order.
            /// </summary>
            IEnumerator SyncLoadChildTimer()
            {
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			//调整加载顺序
			yield return StartCoroutine(LoadDataSync("EquipmentMgr"));
			// The two end-of-frame waits between loads let each newly added manager live through
			// at least one frame before the next prefab appears.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("EffectsMgr"));
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("PropsMgr"));
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("PotionMgr"));
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("AudioMgr")); // 音效模组 加载 速度比较慢
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("ActionMgr"));
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("DailyTaskMgr")); // DailyTaskMgr需要后置 !!!
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(LoadDataSync("SingleSystem"));
		}
		/// <summary>
		/// Safe to call repeatedly: it runs in Awake and again after every prefab load. A field is
		/// overwritten only when its child path is found, so earlier bindings survive a missing
		/// child, but a found child without the component sets the field to null.
		/// </summary>
		private void InitChildObj()
		{
			#region 兼容逻辑
			// These components all sit on the SingleSystem child, which SyncLoadChildTimer loads
			// last, so these fields remain null until that child exists.
			if (null != transform.Find("SingleSystem"))
			{
				inputCtrl = transform.Find("SingleSystem").GetComponent<InputController>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				menuInputCtrl = transform.Find("SingleSystem").GetComponent<MenuInputCtrl>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				sortingCtrl = transform.Find("SingleSystem").GetComponent<SortingOrderCtrl>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				animatorCtrlSys = transform.Find("SingleSystem").GetComponent<AnimatorCtrlSystem>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				beAttackedColorSys = transform.Find("SingleSystem").GetComponent<BeAttackedColorSystem>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				stageCtrl = transform.Find("SingleSystem").GetComponent<GameStageCtrl>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				joystickCtrl = transform.Find("SingleSystem").GetComponent<JoystickCtrl>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				manualDataMgr = transform.Find("SingleSystem").GetComponent<ManualDataMgr>();
			}
			#endregion

			#region 最新版的模组
			// transform.Find accepts slash-separated paths, so these look one level deeper, under
			// SingleSystem or GameDataMgr.
			if (null != transform.Find("SingleSystem/DebuffMgr"))
			{
				debuffMgr = transform.Find("SingleSystem/DebuffMgr").GetComponent<DebuffMgr>();
			}
			if (null != transform.Find("SingleSystem/FragmentMgr"))
			{
				fragmentMgr = transform.Find("SingleSystem/FragmentMgr").GetComponent<FragmentMgr>();
			}


			if (null != transform.Find("EquipmentMgr"))
			{
				equipMgr = transform.Find("EquipmentMgr").GetComponent<EquipmentMgr>();
			}
			if (null != transform.Find("AttributesMgr"))
			{
				attrsMgr = transform.Find("AttributesMgr").GetComponent<AttributesMgr>();
			}
			if (null != transform.Find("ActionMgr"))
			{
				actionMgr = transform.Find("ActionMgr").GetComponent<ActionMgr>();
			}
			if (null != transform.Find("HumanAppearanceDataMgr"))
			{
				humanAppearanceMgr = transform.Find("HumanAppearanceDataMgr").GetComponent<HumanAppearanceDataMgr>();
			}
			if (null != transform.Find("EffectsMgr"))
			{
				effectsMgr = transform.Find("EffectsMgr").GetComponent<EffectsMgr>();
			}
			if (null != transform.Find("PotionMgr"))
			{
				potionMgr = transform.Find("PotionMgr").GetComponent<PotionMgr>();
			}
			if (null != transform.Find("CoinMgr"))
			{
				coinMgr = transform.Find("CoinMgr").GetComponent<CoinMgr>();
			}
			if (null != transform.Find("PropsMgr"))
			{
				propsMgr = transform.Find("PropsMgr").GetComponent<PropsMgr>();
			}
			if (null != transform.Find("SuppliesMgr"))
			{
				supplyMgr = transform.Find("SuppliesMgr").GetComponent<SuppliesMgr>();
			}
			if (null != transform.Find("SoulMgr"))
			{
				soulMgr = transform.Find("SoulMgr").GetComponent<SoulMgr>();
			}
			if (null != transform.Find("AudioMgr"))
			{
				audioMgr = transform.Find("AudioMgr").GetComponent<AudioMgr>();
			}
			if (null != transform.Find("BagMgr"))
			{
				bagMgr = transform.Find("BagMgr").GetComponent<BagMgr>();
			}
			if (null != transform.Find("ItemDropSys"))
			{
				itemDropSys = transform.Find("ItemDropSys").GetComponent<ItemDropSys>();
			}
			if (null != transform.Find("SingleSystem/PrefabsInNetwork"))
			{
				prefabsInNet = transform.Find("SingleSystem/PrefabsInNetwork").GetComponent<PrefabsInNetwork>();
			}
			if (null != transform.Find("SingleSystem/PrefabsNotInNetwork"))
			{
				prefabsNotInNet = transform.Find("SingleSystem/PrefabsNotInNetwork").GetComponent<PrefabsNotInNetwork>();
			}
			if (null != transform.Find("SingleSystem"))
			{
				inputMapping = transform.Find("SingleSystem").GetComponent<InputMapping>();
			}
			if (null != transform.Find("GameDataMgr"))
			{
				gameDataMgr = transform.Find("GameDataMgr").GetComponent<GameDataMgr>();
			}
			if (null != transform.Find("GameDataMgr/ProfileMgr"))
			{
				profileMgr = transform.Find("GameDataMgr/ProfileMgr").GetComponent<ProfileMgr>();
			}
			if (null != transform.Find("AchievementMgr"))
			{
				achievementMgr = transform.Find("AchievementMgr").GetComponent<AchievementMgr>();
			}
			if (null != transform.Find("DamageValueMgr"))
			{
				damageValueMgr = transform.Find("DamageValueMgr").GetComponent<DamageValueMgr>();
			}


			if (null != transform.Find("SceneItemMgr"))
			{
				sceneItemMgr = transform.Find("SceneItemMgr").GetComponent<SceneItemMgr>();
			}
			if (null != transform.Find("PVPMgr"))
			{
				pvpMgr = transform.Find("PVPMgr").GetComponent<PVPMgr>();
			}
			#endregion
		}
		IEnumerator LoadDataSync(string obj_name)
		{
			// The asset name is a path relative to a Resources folder, so each name in
			// SyncLoadChildTimer must match a prefab there.
			ResourceRequest sync = Resources.LoadAsync(obj_name);
			// Reading asset on an unfinished ResourceRequest finishes the load synchronously; the
			// yielded object is not a yield instruction, so the coroutine then resumes after one
			// frame.
			yield return sync.asset;
			GameObject loadedObj = Instantiate(sync.asset) as GameObject;
			loadedObj.transform.parent = transform;
			loadedObj.transform.localPosition = Vector3.zero;
			loadedObj.transform.localScale = Vector3.one;
			// Renaming the clone to the bare prefab name removes Unity's "(Clone)" suffix, which
			// InitChildObj's transform.Find paths depend on.
			loadedObj.transform.name = obj_name;

			// Rebinding after each load fills the fields for the new child, so a manager loaded
			// later can already reach the managers loaded before it.
			InitChildObj();
			syncLoadEnd_count++;
		}
		#endregion

		#region 初始化
		//InitSetupTime()
		public void InitSetupTime()
		{
			// Non-master clients do not set the time themselves; they receive it through
			// Rpc_SetStartUpTime.
			if (!PhotonNetwork.IsMasterClient)
				return;
			DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			TimeSpan timeSpan = DateTime.Now - start;
			// TimeSpan.Milliseconds is only the millisecond part of the span, not its total, so
			// StartUpTime lands in 0..999. The assignment goes through the property setter, which
			// broadcasts the value to the other clients.
			StartUpTime = timeSpan.Milliseconds;
			// The profile manager gets the same number as its sync seed.
			profileMgr.SyncSeed = StartUpTime;
			Debug.LogWarning("---------------$$$$$$%%%%%%-------------   system  startup Time :    " + StartUpTime);
		}

		// GetServerPing()
		protected Queue<int> ping_list;
		/// <summary>
		/// Returns 4000 when there is no master client, and GetPlayerPing also gives 4000 for an
		/// actor whose ping was never synced. Each call adds the master's latest synced ping to a
		/// queue; until five samples exist the newest sample is returned as it is.
		/// </summary>
		public int GetServerPing()
		{
			if (PhotonNetwork.MasterClient == null)
				return 4000;
			if (ping_list == null)
				ping_list = new Queue<int>();

			int new_ping = GetPlayerPing(PhotonNetwork.MasterClient.ActorNumber);
			ping_list.Enqueue(new_ping);
			// Once five samples are queued the oldest is dropped and the remaining four are
			// averaged with integer division: samples 100, 120, 140, 160, 180 drop 100 and give
			// (120+140+160+180)/4 = 150. Each later call adds one sample and drops one, so the
			// window stays at four.
			if (ping_list.Count >= 5)
			{
				_ = ping_list.Dequeue();
				//求平均
				int ping_total = 0;
				foreach (int p in ping_list)
					ping_total += p;
				return ping_total / ping_list.Count;
			}

			return new_ping;
		}

		//setupLocalHeroForNetwork()
		// 主角玩家的设定
		public void setupLocalHeroForNetwork(Hero hero)
		{
		}

		#region 实例化当前游戏流程状态 IsPlayingGame
		public bool IsPlayingGame { get; protected set; }

		public bool IsSceneCover { get; set; }

		//中断之后处理一些基础数据
		public void CheckIsPlayingGame(SceneChange.LoadScene loadScene)
		{
			// Only these five scene targets count as playing; any other target, menus included,
			// clears the flag.
			switch (loadScene)
			{
				case SceneChange.LoadScene.StartStage:
				case SceneChange.LoadScene.LoadProfile:
				case SceneChange.LoadScene.Tutor:
				case SceneChange.LoadScene.ReconnectScene:
				case SceneChange.LoadScene.StartPVPMode:
					IsPlayingGame = true;
					break;
				default:
					IsPlayingGame = false;
					break;
			}
		}
		#endregion
		#endregion

		#region 英雄Hero & 服务器Server

		#region 获取玩家英雄HeroHandler
		//玩家英雄Hero
		[NonSerialized]
		public List<Hero> heros;

		//addHero(Hero)
		public void addHero(Hero hero)
		{
			// The hero is added first, so heros.Count includes it in the completeness check below.
			heros.Add(hero);
			if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
			{
				// Online, a hero's tip index is the position of its owner in
				// PhotonNetwork.PlayerList, matched by the user_unique_id held in each player's
				// TagObject, which must be a GameRecordData; with no match the index ends up equal
				// to the list length.
				int index = 0;
				string unique_id = hero.UserUniqueID;
				foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
				{
					if (((GameRecordData)player.TagObject).user_unique_id == unique_id)
						break;
					index++;
				}
				hero.SetHeadTips(index);
			}

			// The final ordering runs only when the last expected hero has been added, that is
			// when the count reaches player_num.
			if (GameSettingMgr.singleton.player_num == heros.Count)
			{
				if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
				{
					heros[0].SetHeadTips(0);
				}
				else if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
				{
					// Selection sort by ascending NetId that also numbers the tips: each pass
					// finds the smallest remaining NetId, gives that hero the pass number, and
					// swaps it into place. NetIds [7,3,5] give 3 tip 0 and become [3,7,5]; then 5
					// gets tip 1 and the list becomes [3,5,7]; then 7 gets tip 2.
					int hero_cnt = heros.Count;
					int the_index = 0; // this is the actual order by netId
					for (int index_0 = 0; index_0 < hero_cnt; ++index_0)
					{
						the_index = index_0;
						int index_0_netId = heros[index_0].NetId;

						for (int index_1 = index_0 + 1; index_1 < hero_cnt; ++index_1)
						{
							int index_1_netId = heros[index_1].NetId;
							if (index_0_netId > index_1_netId)
							{
								the_index = index_1;
								index_0_netId = index_1_netId;
							}
						}
						heros[the_index].SetHeadTips(index_0);
						Hero temp = heros[index_0];
						heros[index_0] = heros[the_index];
						heros[the_index] = temp;
					}
				}
				else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
				{
					// Each hero is swapped into the slot equal to its owner's PlayerList position,
					// and repeating the sweep players_cnt times settles chains of swaps. With
					// heroes [B,A] whose owners sit at PlayerList positions 1 and 0, the first
					// swap already yields [A,B], and the later swaps leave it unchanged.
					int players_cnt = heros.Count;
					for (int pass = 0; pass < players_cnt; ++pass)
					{
						for (int index = 0; index < players_cnt; ++index)
						{
							int tempIndex = 0;
							string unique_id = heros[index].UserUniqueID;
							foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
							{
								if (((GameRecordData)player.TagObject).user_unique_id == unique_id)
									break;
								tempIndex++;
							}

							Hero hero_temp = heros[index];
							// A hero whose owner is not found, or whose position lies past the
							// hero count, is sent to the last slot.
							tempIndex = (tempIndex >= players_cnt ? (players_cnt - 1) : tempIndex);
							heros[index] = heros[tempIndex];
							heros[tempIndex] = hero_temp;
						}
					}
				}
			}
		}

		private void SetGameDifficulty()
		{
			gameDifficulty = GameSettingMgr.singleton.player_num;
		}
		#endregion
		#region 玩家hero判断_阵亡_方位
		/// <summary>
		/// Null entries are skipped, and an empty list also counts as all heroes dead.
		/// </summary>
		public bool isHerosDie()
		{
			foreach (Hero hero in heros)
			{
				if (hero != null && hero.IsAlive)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Returns true for an empty hero list.
		/// </summary>
		public bool IsAllHeroHadWeapon()
		{
			foreach (Hero hero in heros)
			{
				if (hero.Weapon == null)
				{
					return false;
				}
			}
			return true;
		}
		public Vector3 GetLeftHeroPos()
		{
			// Starts from very large sentinels; x and y are minimised separately over locally
			// owned heroes, so the result can combine x from one hero with y from another, and the
			// sentinels come back unchanged if no hero is owned locally.
			Vector3 res = new Vector3(int.MaxValue, int.MaxValue);
			foreach (Hero hero in heros)
			{
				if (hero.IsOwner)
				{
					Vector3 v = hero.transform.localPosition;
					if (v.x < res.x)
						res.x = v.x;
					if (v.y < res.y)
						res.y = v.y;
				}
			}
			return res;
		}
		public Vector3 GetRightHeroPos()
		{
			// Mirror of GetLeftHeroPos: a component-wise maximum over locally owned heroes,
			// starting from very small sentinels.
			Vector3 res = new Vector3(int.MinValue, int.MinValue);
			foreach (Hero hero in heros)
			{
				if (hero.IsOwner)
				{
					Vector3 v = hero.transform.localPosition;
					if (v.x > res.x)
						res.x = v.x;
					if (v.y > res.y)
						res.y = v.y;
				}
			}
			return res;
		}
		#endregion
		//IsHadLocalHero()
		private bool isHadLocalHero = false;
		public bool IsHadLocalHero()
		{
			// Once a local hero has been found the answer stays true without another scan;
			// ResetData clears the cached flag.
			if (!isHadLocalHero)
			{
				foreach (Hero hero in heros)
					if (hero.IsOwner)
					{
						isHadLocalHero = true;
					}
			}
			return isHadLocalHero;
		}

		//GetLocalPlayer()
		public Hero GetLocalPlayer()
		{
			// The first hero whose owning Photon player is the local player; null when none is
			// found or the owner is unset.
			foreach (Hero hero in heros)
			{
				if (hero != null && hero.OwnerPlayer != null)
				{
					if (hero.OwnerPlayer.IsLocal)
						return hero;
				}
			}
			return null;
		}
		//GetAliveHerosCount()
		public int GetAliveHerosCount()
		{
			// Null entries are skipped rather than counted as dead.
			int count = 0;
			for(int i=0;i< heros.Count;i++)
            {
				if (heros[i] != null)
				{
					if (heros[i].IsAlive)
						count++;
				}
            }
			return count;
		}
		//IsBornAllHero()
		public bool IsBornAllHero()
		{
			// True only once heroes have been added for every expected player.
			return heros.Count == GameSettingMgr.singleton.player_num;
		}

		#region 触发连接服务器Connect
		//连接成功后，同步重置数据
		//CheckIsJoinLobby()
		IEnumerator CheckIsJoinLobby()
		{
			// Waits one frame, then, if not yet in a room, the master creates the lobby while
			// every other client polls every 0.1 s until it is in a room.
			yield return new WaitForEndOfFrame();
			if (!PhotonNetwork.InRoom)
			{
				if (PhotonNetwork.IsMasterClient)
				{
					NetworkMgr.gameLobbyCtrl.CreateLobby();
				}
				else
				{
					while (true)
					{
						if (PhotonNetwork.InRoom)
							break;
						yield return new WaitForSeconds(0.1f);
					}
				}
			}
		}
		#endregion

		//DestroyBoltChildObj()
		// 销毁所有的boltEntity子对象
		public void DestroyBoltChildObj()
		{
			// Checks each direct child's subtree and network-destroys only the active PhotonViews
			// this client owns; they are detached first so the destroy does not act through this
			// object's hierarchy.
			for (int i = 0; i < transform.childCount; ++i)
			{
				PhotonView[] entitys = transform.GetChild(i).GetComponentsInChildren<PhotonView>();
				for (var j = 0; j < entitys.Length; j++)
				{
					if (entitys[j] != null)
					{
						if (entitys[j].isActived && entitys[j].IsMine)
						{
							entitys[j].transform.parent = null;
							PhotonNetwork.Destroy(entitys[j]);
						}
					}
				}
			}
		}
		#endregion

		#region 游戏重置、结束、存储Restart和Save
		// 手动添加用，当没有添加存储手动表。
		[NonSerialized]
		public ManualDataMgr manualDataMgr;
		public void SetDifficultyModeBeforeGame()
		{
			// Sends the current game mode from gameDataMgr to every client, the sender included,
			// through RpcSetDifficultyModeBeforeGame.
			base.photonView.RPC("RpcSetDifficultyModeBeforeGame", RpcTarget.All, this.gameDataMgr.GetGameMode());
		}

		//DestroySelfAndChildObj()
		public void DestroySelfAndChildObj()
		{
			// The object is renamed before teardown, so lookups by its old name stop finding it
			// while the coroutine runs over several frames.
			transform.name = "system_wait2delete";
			StartCoroutine(DestroySelfAndChildObjProcess());
		}
		IEnumerator DestroySelfAndChildObjProcess()
		{
			// Without a PhotonView there is nothing networked to unwind, so the object is simply
			// destroyed after one frame.
			if (null == photonView)
			{
				yield return new WaitForEndOfFrame();
				Destroy(gameObject);
				yield break;
			}

			// First phase: disables every active child PhotonView, inactive ones included through
			// the true argument, and sets a 30-second ResetSyncPosTimer on entities; the loop runs
			// backwards over the array.
			var the_children = transform.GetComponentsInChildren<PhotonView>(true);
			for (int idx = the_children.Length - 1; idx >= 0; --idx)
			{
				var child = the_children[idx];
				if (child != null && child.transform != null && child.transform != this.transform)
				{
					if (child.isActived)
					{
						Entity entity_child_0 = child.GetComponent<Entity>();
						if (entity_child_0 != null)
						{
							entity_child_0.ResetSyncPosTimer = 30.0f;
						}
						child.enabled = false;
					}
				}
			}

			// WaitForSeconds uses scaled time, so each 0.3 s pause lasts longer, or does not end,
			// while Time.timeScale is reduced or 0.
			yield return new WaitForSeconds(0.3f);

			// Second phase: every child view is detached; active ones take their whole GameObject
			// with them, while for inactive ones only the PhotonView component is removed.
			PhotonView[] ChildList = transform.GetComponentsInChildren<PhotonView>(true);
			for (int Index = ChildList.Length - 1; Index >= 0; Index--)
			{
				PhotonView Item = ChildList[Index];
				if (Item != null && Item.transform != null && Item.transform != this.transform)
				{
					Item.transform.parent = null;
					if (Item.isActived)
					{
						Item.transform.parent = null;
						Destroy(Item.gameObject);
					}
					else
					{
						Destroy(Item);
					}
				}
			}

			yield return new WaitForSeconds(0.3f);

			// The root is destroyed last, only if its PhotonView still exists after the child
			// cleanup.
			if (photonView != null)
			{
				Destroy(gameObject);
			}
		}

		//ResetData	-----------------------------------------------------
		void ResetData()
		{
			// Ordering matters: heroes are removed before the bag, props and equipment are
			// cleared, and the stage is reset before the UI and the seeds.
			Debug.LogWarning("ResetData");
			potionMgr.UnIdentifyAllPotion();
			StatisticsData.Instance.ClearData();
			/** Disable IME */
			Input.imeCompositionMode = IMECompositionMode.Off;
			try
			{
				Win32Help.SetImeEnable(false);
			}
			catch (Exception e)
			{
				Debug.LogError("Set IME Error , " + e);
			}
			// 英雄们 回收或销毁
			for (int i = 0; i < heros.Count; ++i)
			{
				Hero hero_temp = heros[i];
				hero_temp.transform.parent = null;
				// Every hero is detached, but only the heroes this client owns are destroyed over
				// the network; the others belong to their owners' clients.
				if (hero_temp.IsOwner)
				{
					PhotonNetwork.Destroy(hero_temp.gameObject);
				}
			}
			heros.Clear();
			isHadLocalHero = false;

			bagMgr.ClearBagList();
			propsMgr.ResetAllData();
			equipMgr.ResetAllData();

			// This refreshes the start-up time only on the master, which then broadcasts it; other
			// clients keep their value until the broadcast arrives.
			InitSetupTime();
			SetGameDifficulty();
			if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
			{
				stageCtrl.setupGameScenesHolder();
			}

			stageCtrl.RestartGame();

			if (UIMgr.Instance != null && UIMgr.Instance.gameUI != null)
			{
				UIMgr.Instance.gameUI.RestartGame();
			}

			if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
			{
				GameSettingMgr.singleton.ResetSeed();
			}
			else
			{
				GameSettingMgr.singleton.ReStartResetSeed();
			}
		}
		public void RestartGame()
		{
			Debug.LogWarning("RestartGame");
			//暂停每日挑战计时
			DailyTaskMgr.Instance.StopDailyTask();

			// Saving comes before ResetData so that the finished session is stored before its
			// heroes and inventories are wiped.
			SaveData();
			ResetData();
			DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			// Seconds since 1970 from DateTime.Now become the new obscured-value crypto key; the
			// bool key takes only the low byte, since the cast to byte drops the higher bits.
			int s = (int)(DateTime.Now - start).TotalSeconds;
			ObscuredInt.SetNewCryptoKey(s);
			ObscuredFloat.SetNewCryptoKey(s);
			ObscuredBool.SetNewCryptoKey((byte)s);
		}
		public void EndGame()
		{
			// Saves and resets like RestartGame, then hands end-of-game handling to the PVP
			// manager for any non-PVE mode, and otherwise to the game data manager.
			SaveData();
			ResetData();
			Debug.LogWarning("EndGame " + GameSettingMgr.singleton.gameMode.ToString());
			if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
			{
				pvpMgr.EndGame();
			}
			else
			{
				gameDataMgr.EndGame();
			}
			//结束每日挑战
			DailyTaskMgr.Instance.StopDailyTask();
			//停止检测作弊
			CheatChecker.Instance.StopCheatCheck();
		}


		public void SaveData()
		{
			// While the Ludeo manager holds a profile string, no save runs at all.
			if (LudeoManager.Instance && LudeoManager.Instance.ProfileString != null)
			{
				return;
			}
			if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
			{
				// Profile and game data are saved only in PVE; manual data, achievements and the
				// persistence layer are saved in every mode.
				profileMgr.SaveProfile(true);
				if (gameDataMgr != null)
				{
					gameDataMgr.SaveData();
				}
			}
			if (manualDataMgr != null)
			{
				manualDataMgr.SaveData();
			}
			// OnQuitSave waits on the achievement manager's uploaded flag after this call before
			// it lets the application quit.
			achievementMgr.UploadAchievementData();
			GameDataPersistance.SaveData();
		}
		private void OnApplicationQuit()
		{
			// Stops joystick rumble and voice recording when the application actually quits.
			if (joystickCtrl != null)
			{
				joystickCtrl.StopShakeJoystick();
			}
			if (VoiceChatMgr.Instance)
			{
				VoiceChatMgr.Instance.StopVoiceRecord();
			}
		}
		#endregion

		#region 配合Unity远程调用函数，但最新的封包更新，不能使用了，只是做一个简单的简化和，微操作的接口
		#region Protocol
		[PunRPC]
		protected void RpcStageWayActivate(string way_name, int way_inputToMove)
		{
			StageWay temp_stage_way = null;
			// A stage way is identified by both its object name and its move direction, since
			// names alone are compared together with inputToMove; the entry way is checked first,
			// then non-null exit ways in order.
			if (way_name == stageCtrl.cur_stage.entry_way.transform.name
				&& way_inputToMove == (int)stageCtrl.cur_stage.entry_way.inputToMove)
			{
				temp_stage_way = stageCtrl.cur_stage.entry_way;
			}
			else
			{
				for (int i = 0; i < stageCtrl.cur_stage.exit_ways.Count; ++i)
				{
					if (stageCtrl.cur_stage.exit_ways[i] == null)
						continue;
					if (way_name == stageCtrl.cur_stage.exit_ways[i].transform.name
						&& way_inputToMove == (int)stageCtrl.cur_stage.exit_ways[i].inputToMove)
					{
						temp_stage_way = stageCtrl.cur_stage.exit_ways[i];
						break;
					}
				}
			}
			if (temp_stage_way == null)
			{
				Debug.LogError("active stage way == null");
			}
			stageCtrl.StageWayActive(temp_stage_way);
		}

		[PunRPC]
		protected void RpcSetRoomIndex(int room_index)
		{
			// -1 sets the room index without marking any way; any other value indexes exit_ways
			// and flags that exit as the room way.
			stageCtrl.RoomIndex = room_index;
			if (room_index != -1 && stageCtrl.cur_stage.exit_ways[room_index] != null)
			{
				stageCtrl.cur_stage.exit_ways[room_index].isRoomWay = true;
			}
		}

		[PunRPC]
		protected void RpcUpdateStageLevelAndIndex(int stage_level, int stage_index)
		{
			stageCtrl.UpdateStageLevelAndIndex(stage_level, stage_index);
		}
		#endregion
		#endregion

		#region 游戏的场景同步，英雄们的战绩，通知副本，开启普通大门入口
		[PunRPC]
		protected void RpcOneClientLoadSceneOver(int player_id)
		{
			stageCtrl.OneClientLoadSceneOverCheckOnServer(player_id);
		}

		[PunRPC]
		protected void RpcEveryClientsLoadSceneOver()
		{
			Debug.LogWarning("RpcEveryClientsLoadSceneOver");

			stageCtrl.EveryClientsLoadSceneOver();
		}

		[PunRPC]
		private void RpcChangeScene(string scene_name, StageLevel stageLevel, int stage_index)
		{
			stageCtrl.RpcChangeScene(scene_name, stageLevel, stage_index);

		}

		[PunRPC]
		private void RpcComfirmNextScene(string scene_name, string room_name, int room_index)
		{
			stageCtrl.RpcComfirmNextScene(scene_name, room_name, room_index);
		}

		[PunRPC]
		protected void RpcStartStageTranslateToHall(int room_index, int hero_id)
		{
			// The start-stage controller is found by object name, so this does nothing except log
			// an error outside the start stage.
			GameObject ssc_obj = GameObject.Find("StartStageCtrl");
			if (ssc_obj != null)
			{
				StartStageCtrl ssc = ssc_obj.GetComponent<StartStageCtrl>();
				ssc.TranslateToHall(room_index, hero_id);
			}
            else
            {
				Debug.LogError("StartStageCtrl is not exit");
            }
		}

		[PunRPC]
		protected void RpcGetReadyForLoadScene(PhotonMessageInfo msgInfo)
		{
			// PUN fills the message info, so the stage controller receives the actor number of the
			// client that sent this call.
			stageCtrl.OnEventGetReadyForLoadScene(msgInfo.Sender.ActorNumber);
		}

		//--------------- SceneChangeTip ui show --------------------------------
		private GameObject scene_change_tip_obj = null;
		[PunRPC]
		protected void RpcShowSceneChangeTip(string stage_way_name)
		{
			// The tip box is built once, from a prefab chosen by the current language suffix, and
			// parented under the menu canvas; later calls only send ReShow, so their
			// stage_way_name argument is not applied.
			if (scene_change_tip_obj == null)
			{
				string suffix = GameSettingMgr.singleton.language.ToString();
				GameObject resource_obj = (GameObject)Resources.Load("UI/SceneChange/TipBox_SceneChange_" + suffix);
				scene_change_tip_obj = GameObject.Instantiate(resource_obj);
				scene_change_tip_obj.transform.SetParent(UIMgr.Instance.menuUICanvas);
				scene_change_tip_obj.transform.name = "TipBox_SceneChange";
				scene_change_tip_obj.transform.localScale = Vector3.one;
				scene_change_tip_obj.transform.localPosition = Vector3.zero;
				scene_change_tip_obj.GetComponent<SceneChangeTip>().stageWayName = stage_way_name;
			}
			else
			{
				scene_change_tip_obj.SendMessage("ReShow");
			}
		}
		#endregion

		#region 切换动态背景与加载

		[PunRPC]
		public void RpcChangeBGM(string bgm)
		{
			// The name must be an exact AudioCategory member, since Enum.Parse throws otherwise; a
			// missing clip at that enum index triggers the async bank load, and a present one
			// plays right away.
			AudioCategory category = (AudioCategory)Enum.Parse(typeof(AudioCategory), bgm);
			if (audioMgr.clip_dict_values[(int)category] == null)
			{
				StartCoroutine(DelayLoadBgm(category));
			}
			else
			{
				audioMgr.playBkgMusic(bgm);
			}
		}

		IEnumerator DelayLoadBgm(AudioCategory load_category)
		{
			// Maps a background music category to the stage level whose audio bank holds it;
			// categories not listed fall back to level_1.
			StageLevel level = StageLevel.level_1;
			if (load_category == AudioCategory.sceneBGM_goblinTower)
			{
				level = StageLevel.level_1;
			}
			else if (load_category == AudioCategory.sceneBGM_courtyard)
			{
				level = StageLevel.level_2;
			}
			else if (load_category == AudioCategory.sceneBGM_cave)
			{
				level = StageLevel.level_3;
			}
			else if (load_category == AudioCategory.sceneBGM_skullDungeon)
			{
				level = StageLevel.level_4;
			}
			else if (load_category == AudioCategory.sceneBGM_demonCastle)
			{
				level = StageLevel.level_5;
			}

			// The bank's resource path is built from the level name, for example
			// "Audio/AudioSyncLoad_level_2_Normal" for the courtyard category; the bank prefab is
			// instantiated only if it loads.
			ResourceRequest sync = Resources.LoadAsync("Audio/AudioSyncLoad_" + level.ToString() + "_Normal");
			while (!sync.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
			if (sync.asset != null)
			{
				GameObject.Instantiate(sync.asset);
			}
			// Two frames pass after instantiation before music starts, so the new bank has been
			// alive for a frame when playback is requested.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			if (level == StageLevel.level_2)
			{
				audioMgr.playBkgMusic(AudioCategory.sceneBGM_courtyard.ToString());
			}
			else if (level == StageLevel.level_3)
			{
				audioMgr.playBkgMusic(AudioCategory.sceneBGM_cave.ToString());
			}
			else if (level == StageLevel.level_4)
			{
				audioMgr.playBkgMusic(AudioCategory.sceneBGM_skullDungeon.ToString());
			}
			else if (level == StageLevel.level_5)
			{
				audioMgr.playBkgMusic(AudioCategory.sceneBGM_demonCastle.ToString());
			}
			else if (level == StageLevel.level_hidden)
			{
				audioMgr.playBkgMusic(AudioCategory.sceneBGM_skullDungeon.ToString());
			}
		}
		#endregion

		#region Rpc注册申明
		[PunRPC]
		protected void RpcConnectedOver()
		{
			gameDataMgr.RpcConnectedOver();
		}
		[PunRPC]
		protected void RpcSendDataToOther(Photon.Realtime.Player player, string unique_id, string data, int record_index, int record_level, int gameRound)
		{
			gameDataMgr.RpcSendDataToOther(player, unique_id, data, record_index, record_level, gameRound);
		}

		#endregion

		#region 难度系统：处理来自服务器的开始游戏设置Handler,存储第二次的记录，判断是否需要直接恢复
		[PunRPC]
		protected void RpcSetDifficultyModeBeforeGame(GameDifficultyMode.DifficultyMode difficulty)
		{
			// Applies the difficulty, then updates each hero's status panel, which is looked up by
			// the hero's GameObject name.
			GameDifficultyMode.getSingleton().SetModeBeforeGame(difficulty, this);
			foreach (Hero hero in heros)
			{
				UIMgr.Instance.gameUI.GetCharacterStatus(hero.name).ChangeDifficultMode(difficulty);
			}
		}
		#endregion

		#region Boss 跳过动画 Handler
		private int skip_confirm_num = 0;
		[NonSerialized]
		public BossStageCtrl bossStageCtrl;

		// Boss 跳过动画
		#region Boss.cs
		[PunRPC]
		protected void RpcSkipBossAnim()
		{
			// Skip confirmations share one counter with RpcSkipChapter0_Anim. Outside online
			// multiplayer the first request skips at once; online, the skip waits until player_num
			// requests have arrived, and then the counter resets to 0.
			skip_confirm_num++;
			if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer || skip_confirm_num >= GameSettingMgr.singleton.player_num)
			{
				skip_confirm_num = 0;
				bossStageCtrl.SkipStartAnim();
			}
		}

		public void ResetSkipConfirmNum()
		{
			skip_confirm_num = 0;
		}
		#endregion

		#region FinalBossStage.cs
		[PunRPC]
		protected void RpcSkipChapter0_Anim()
		{
			skip_confirm_num++;

			Debug.LogWarning("OnEventSkipChapter0_Anim  " + skip_confirm_num);
			// Unlike the boss skip, this threshold uses the live room player count, so a player
			// who has left is not waited for.
			if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer || skip_confirm_num >= PhotonNetwork.CurrentRoom.PlayerCount)
			{
				skip_confirm_num = 0;
				Chapter0_SkipAnim SkipAnim = FindObjectOfType<Chapter0_SkipAnim>();
				if (SkipAnim != null)
					SkipAnim.SkipAnim();
			}
		}
		#endregion
		#endregion

		#region    大斧陷阱同步 Handler
		[PunRPC]
		protected void RpcTriggerHugeTrap(Vector3 trigger_pos)
		{
			if (stageCtrl.cur_stage == null)
			{
				return;
			}

			// The trap is identified by position, not by id: the first HugeAxeTrap in the current
			// stage within 0.5 units of the sent position is triggered, and the scan stops there.
			HugeAxeTrap[] huge_axe_traps_0 = stageCtrl.cur_stage.GetComponentsInChildren<HugeAxeTrap>();
			for (int index_0 = 0; index_0 < huge_axe_traps_0.Length; ++index_0)
			{
				if (MyMath.Distance(trigger_pos, huge_axe_traps_0[index_0].transform.position) < 0.5f)
				{
					huge_axe_traps_0[index_0].triggerTrap();
					return;
				}
			}
		}
		#endregion


		#region Monster 的SyncSpawn
		[PunRPC]
		protected void RpcMonsterActive(int viewId)
		{
			// Silently ignores a view id that no longer exists on this client.
			PhotonView the_view = PhotonView.Find(viewId);
			if (null == the_view) return;
			// 激活怪物
			MonsterAI monsterAI = the_view.GetComponent<MonsterAI>();
			if (monsterAI != null)
			{
				monsterAI.StartBorn();
			}
		}

		//- Case:handleSpawnMonster(string param)
		// 生成怪物 params-viewID_xPos_yPos
		public void RpcSpawnMonster(string param)
		{
			Debug.Log("RpcSpawnMonster " + param);
			// The parameter is "viewId_x_y" parsed with the invariant culture; "1001_3.5_-2" finds
			// view 1001 and places the monster at (3.5, -1.8), since 0.2 is added to y below. This
			// method is reached by name through RpcCallFunc, where RpcSpawnMonster appears in the
			// whitelist.
			string[] arr = param.Split('_');
			PhotonView the_view = PhotonView.Find(int.Parse(arr[0], CultureInfo.InvariantCulture));
			if (the_view == null) return;
			Vector3 position = new Vector3(float.Parse(arr[1], CultureInfo.InvariantCulture),
				float.Parse(arr[2], CultureInfo.InvariantCulture));

			// 激活怪物
			Monster monster = the_view.GetComponent<Monster>();
			// The monster is moved into the current stage's monster layer while keeping its world
			// position, and it is set not to drop items.
			monster.transform.SetParent(stageCtrl.cur_stage.monster_layer, true);
			position.y += 0.2f;
			monster.m_isDropThings = false;
			monster.transform.position = position;
			StartCoroutine(SpawnMonster_Process(monster));
		}

		IEnumerator SpawnMonster_Process(Monster m)
		{
			// Two frames pass before the knockback is applied, so the freshly placed monster has
			// updated once first.
			yield return null;
			yield return null;

			// 召唤怪物 避免视角反转
			int dir = (UnityEngine.Random.value > 0.5f ? 1 : -1);
			// The push direction is picked at random, left or right, and needTurn is cleared so
			// the monster does not turn toward its owner's view.
			m.HardValueHandle(100000, 0.1f, dir * Vector3.right, UnityEngine.Random.Range(0.2f, 0.5f), 80, 0.8f);
			m.moveHandler.needTurn = false; // 不同步 怪物主人视角
		}
		#endregion

		#region Compass 定位系统 CircleGeniusTrigger
		#region Handler定位系统 CircleGeniusTrigger
		[PunRPC]
		private void RpcCompassGeniusTrigger(int room_index)	// 服务器通知客户端在开启侦探系统
		{
			// Inactive children are included in the search, but only the first CompassGenius that
			// is both active and enabled shows the tips.
			CompassGenius[] com_list = gameDataMgr.GetComponentsInChildren<CompassGenius>(true);
			foreach (CompassGenius com in com_list)
			{
				if (com.gameObject.activeSelf && com.enabled)
				{
					com.RpcShowTips(room_index, false);
					return;
				}
			}
			return;
		}
		#endregion
		#endregion

		#region PVP 系统

		#region PVP之PVPKill
		/// <summary>
		/// pvpMgr.pvpMode must actually be a PVPKillMode here, or the cast throws an
		/// InvalidCastException.
		/// </summary>
		[PunRPC]
		private void RpcPVPKiller_AddKillerNum(Creature.TeamType team_type, string killer_name,
			int kill_num)
		{
			((PVPKillMode)(pvpMgr.pvpMode)).AddKillerNum(team_type, killer_name, kill_num);
		}
		#endregion

		#region PVP之处理SetCurrentMode和，地图加载通知UnCover
		[PunRPC]
		private void RpcPVPSetCurrentMode(GameMode cur_mode, string scene_name)
		{
			pvpMgr.RpcSetCurrentMode(cur_mode, scene_name);
		}
		[PunRPC]
		private void RpcPVPCountPlayerNum()
		{
			// Finds the PVP stage controller by object name on each call; the null check covers
			// only the component, not the lookup.
			PVPStageCtrl sc =GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
			if (null != sc)
            {
				sc.RpcCountPlayerNum();
			}
		}
		[PunRPC]
		private void RpcPVPUnCover()
		{
			PVPStageCtrl sc = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
			if (null != sc)
			{
				StartCoroutine(sc.RpcUnCover());
			}
		}
		#endregion

		#region PVP之_统计部分
		int loadSceneOverNum = 0;
		[PunRPC]
		void RpcPVPStatistic()
		{
			// Counts one call per client; when the count reaches the current player list length it
			// resets and asks every client to show the statistics screen.
			loadSceneOverNum++;
			Debug.LogWarning("RpcPVPStatistic " + loadSceneOverNum + " " + PhotonNetwork.PlayerList.Length);
			if (loadSceneOverNum >= PhotonNetwork.PlayerList.Length)
			{
				loadSceneOverNum = 0;
				base.photonView.RPC("RpcShowStatisticsUI", RpcTarget.All);
			}
		}

		// 显示统计结算UI
		[PunRPC]
		private void RpcShowStatisticsUI()
		{
			GameObject temp_obj = GameObject.Find("PVPStatisticsCtrl");
			if (null == temp_obj)
			{
				return;
			}
			var statistics_ctrl = temp_obj.GetComponent<PVPStatisticCtrl>();
			if (null != statistics_ctrl)
			{
				statistics_ctrl.RpcShowStatisticsUI();
			}
		}
		#endregion

		#region PVP之_SyncSeed
		[PunRPC]
		void RpcLoadPVPSceneOver()
		{
			// Only the master counts loaded clients. In local multiplayer a single report is
			// enough; online it waits for the room's player count, then broadcasts one seed
			// derived from the shared start-up time.
			if (PhotonNetwork.IsMasterClient)
			{
				loadSceneOverCount++;

				if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
				{
					loadSceneOverCount = 0;
					photonView.RPC("RpcPVPAllClientConnectOver", RpcTarget.All, GetSyncSeed("PVP"));
					return;
				}

				if (loadSceneOverCount >= PhotonNetwork.CurrentRoom.PlayerCount)
				{
					loadSceneOverCount = 0;
					photonView.RPC("RpcPVPAllClientConnectOver", RpcTarget.All, GetSyncSeed("PVP"));
				}
			}
		}

		[PunRPC]
		void RpcPVPAllClientConnectOver(int seed)
		{
			// The global random state is saved and then seeded with the shared seed, so every
			// client draws the same values during PVP setup, and the saved state is restored
			// afterwards so later random calls are unaffected.
			UnityEngine.Random.State state_temp = UnityEngine.Random.state;
			UnityEngine.Random.InitState(seed);

			pvpMgr.RestartGame();
			if (GameSettingMgr.singleton.isTest)
			{
				if (GameSettingMgr.singleton.isTestRandomPvPMode)
				{
					pvpMgr.StartGame(seed);
				}
				else
				{
					pvpMgr.StartGameTest(seed);
				}
			}
			else
			{
				pvpMgr.StartGame(seed);
			}

			Debug.LogWarning("RpcLoadPVPSceneOver");
			pvpMgr.ChangeToNextMatchScene();

			UnityEngine.Random.state = state_temp;
		}
		#endregion

		#region PVP之额外数据设置，基于PVP_StatusMode和PVP_MortarLance
		/// <summary>
		/// As with the kill mode handler, pvpMode must be a PVPSpecialStatusMode here or the cast
		/// throws.
		/// </summary>
		[PunRPC]
		private void RpcPVPSpecialSetStatusType(int status_type)
		{
			((PVPSpecialStatusMode)(pvpMgr.pvpMode)).SetStatusType(status_type);
		}

		[PunRPC]
		private void RpcPVPSetTeamScore(int team_type, int score)
		{
			pvpMgr.pvpMode.RpcPVPSetTeamScore(team_type, score);
		}
		[PunRPC]
		private void RpcPVPShowMortarWarning(Vector3 pos, int delayTime)
		{
			pvpMgr.pvpMode.RpcPVPShowMortar(pos, delayTime);
		}

		#endregion

		#region 重构PVP之地图和装备 包括背景、装备道具、容器
		public void RpcUnlockWeapons(string weaponStr)
		{
			//同时解锁多个物件
			List<Equipment> equipments = new List<Equipment>();
			// weaponStr holds '|'-separated item names, for example "Sword|Bow"; already unlocked
			// names and names that yield no equipment are skipped, and the animation and save run
			// only if at least one item was newly unlocked.
			var items = weaponStr.Split('|');
			foreach (var item in items)
			{
				if (equipMgr.IsUnLock(item))
					continue;
				Equipment equip = equipMgr.getEquipmentCloneAndInit(item);
				if (equip != null)
				{
					equipments.Add(equip);
					gameDataMgr.UnLockEntity(equip.itemName);
				}
			}
			if (equipments.Count > 0)
			{
				Debug.Log("Unlock " + weaponStr);
				GameObject effect = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("UnlockAnim"));
				// The unlock effect is placed 10 units in front of the UI camera on z, and all its
				// renderers are moved to the UI_Forward sorting layer and the UI layer so that it
				// draws with the interface.
				Vector3 pos = UIMgr.Instance.uiCamera.transform.position;
				pos.z += 10;
				effect.transform.position = pos;
				effect.GetComponent<UnLockItemEvent>().Show(new List<Props>(), equipments);
				foreach (Renderer renderer_temp in effect.GetComponentsInChildren<Renderer>())
				{
					renderer_temp.sortingLayerName = "UI_Forward";
					renderer_temp.gameObject.layer = LayerMask.NameToLayer("UI");
				}
				effect.GetComponent<Animator>().Play("unlock");
				equipMgr.UnLockEquipAndSave(equipments);
			}
		}

		[PunRPC]
		public void RpcRemoveBananaSkin(string bananaskinName)
		{ 
            // Only direct children of the stage's temp layer are compared by name, and every child
            // with a matching name is removed, not just the first.
            var tempLayer = stageCtrl.cur_stage.temp_objs_layer;
			for(int i=0;i<tempLayer.childCount;i++)
            {
				if (tempLayer.GetChild(i).name == bananaskinName)
				{
					var banana = tempLayer.GetChild(i).GetComponentInChildren<BananaOnGround>();
					if (null != banana)
					{
						banana.DestroyBananaSkin();
					}
				}
            }
        }
        #endregion

        #region  Ping + Rpc函数执行调用器

        #region HotFix多播调用RPC函数

        [PunRPC]
		private void RpcSyncPlayerPing(int player_id, int ping)
		{
			// Inserts the actor's ping or overwrites its older value; the dictionary is created in
			// Start.
			if (player_ping_list.ContainsKey(player_id))
			{
				player_ping_list[player_id] = ping;
			}
			else
			{
				player_ping_list.Add(player_id, ping);
			}
		}

		// RpcTarget = AllBuffered ==> 从M端给所有的C端发送调用指令,只能发数值型
		// RpcTarget = MasterClient ==> M端 调用 M端
		// RpcTarget = OtherBuffered ==> C端 调用 C端(除了自己)
		public void CallRpcByViewID(RpcTarget targets, Delegate func, int viewID, params object[] parametes)
		{
			// Only the delegate's method name travels over the network, so the receiver must have
			// a method with the same name and exact parameter types on a component of the
			// PhotonView with viewID, and that name must be in rpcCallFuncNames. The delegate
			// types declared below give callers a compile-time check of the parameter shape.
			if(func.Method == null)
            {
				Debug.LogError("Method == null");
				return;
            }
			string funcName = func.Method.Name;
			Debug.LogWarning("Log: CallRpcForNetID   func : " + funcName);
			CallRpcByViewID_OnlyUseDirectlyForHotFix(targets, funcName, viewID, parametes);
		}

		// 隔离创建类的方法给HotFix使用
		public void CallRpcByViewID_OnlyUseDirectlyForHotFix(RpcTarget targets, string funcName, int viewID, params object[] parameters)
		{
			// Any null or unsupported parameter aborts the whole call with an error log; only int,
			// float, string, bool, Vector2 and Vector3 pass.
			for (int i = 0; i < parameters.Length; i++)
			{
				if(parameters[i] == null)
                {
					Debug.LogError("传递的参数为Null");
					return;
				}
				var type = parameters[i].GetType();
				if (!(type == typeof(int) || type == typeof(float) || type == typeof(string) || type == typeof(bool) || type == typeof(Vector2) || type == typeof(Vector3)))
				{
					Debug.LogError("不支持这个类型的参数: " + type  + "   " + parameters[i]?.ToString());
					return;
				}
			}
			// The packed array puts the arguments first and then the function name and view id, so
			// (5, true) for "RpcJump" on view 1001 becomes [5, true, "RpcJump", 1001]; RpcCallFunc
			// reads the last two slots back off the end.
			object[] allparams = new object[parameters.Length + 2];
			allparams[parameters.Length] = funcName;
			allparams[parameters.Length + 1] = viewID;
			for (int i = 0; i < parameters.Length; i++)
			{
				allparams[i] = parameters[i];
			}
			base.photonView.RPC(nameof(RpcCallFunc), targets, allparams);
		}

		// The methods the game passes to CallRpcByViewID, and the Hotfix_Rpc slots: no other method is invoked by name.
		private static readonly HashSet<string> rpcCallFuncNames = new HashSet<string>
		{
			"RpcDieToPhase2", "RpcChangeToPhase2", "RpcFallingRock", "syncInspiredFishmenList", "setAllInspireEffect", "RpcBlessing",
			"RpcSpawnMonster", "RpcInitPortait", "OnEventCancelWallLeft", "RpcBornBomb", "RpcBornChargeFireBall", "RpcBornStone",
			"RpcBornHeadAtkFireBall", "RpcBrokenShield", "RpcSyncRandomSeed", "CreateLightning_Event", "RpcUnlockWeapons", "RpcJump",
			"Skill_Effect_Delegate", "SetFallDownObjAngle", "RpcSetIsGetBefore", "CreateSomething", "Rpc_SkillA", "RpcSkillBEffect",
			"SendPositionData", "FallRock", "DoAnimation", "ChangeRollingParam", "MasterInformClientsToCreateRecorder",
			"CreateRecorderOnClient", "RPC_CheckDLCContent", "RPC_CheckDLCContent_Test", "OnEventMissile", "RpcSHWSpAtk", "RpcBornEffect",
			"RpcBornCreature", "RpcMoveToPos", "RpcMoveToPos_SkillB", "RpcCirrusPos", "SkillFireBall_Event", "RpcbornExtraDamageObj",
			"RpcThiefMark", "RpcSwitchToMoveable", "RpcSkillAgain", "RpcAddShield", "Hotfix_Rpc_1", "Hotfix_Rpc_2", "Hotfix_Rpc_3",
			"Hotfix_Rpc_4", "Hotfix_Rpc_5"
		};

		[PunRPC]
		private void RpcCallFunc(params object[] parameters)
		{
			// These casts require the layout built by CallRpcByViewID_OnlyUseDirectlyForHotFix,
			// with the name second-to-last and the view id last.
			string funcName = (string)parameters[parameters.Length - 2];
			int viewID = (int)parameters[parameters.Length - 1];
			object[] param = new object[parameters.Length - 2];
			for (int i = 0; i < param.Length; i++)
			{
				param[i] = parameters[i];
			}

			var view = PhotonView.Find(viewID);
			if (view == null)
			{
				Debug.LogError("Can not find PhotonView which id = " + viewID);
				return;
			}

			try
			{
				// Only components on the view's own GameObject are searched, not those on its
				// children.
				var monoCtrls = view.GetComponents<MonoBehaviour>();
				for (int i = 0; i < monoCtrls.Length; i++)
				{
					if (monoCtrls[i] == null)
						continue;
					// Both public and non-public instance methods are found; a name with several
					// overloads makes GetMethod throw an AmbiguousMatchException, which the catch
					// below logs.
					MethodInfo method = monoCtrls[i].GetType().GetMethod(funcName,
						  BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
					// A method whose name is not in rpcCallFuncNames is never invoked, even when
					// it exists on the component.
					if (method == null || !rpcCallFuncNames.Contains(method.Name))
						continue;
					var paramsLen = param.Length;
					var paramInfos = method.GetParameters();
					if (paramInfos.Length != paramsLen)
						continue;
					bool paramsTypeIsRight = true;
					// Parameter types must match exactly; no conversion is tried, so an int
					// argument does not match a long or float parameter.
					for (int j = 0; j < paramInfos.Length; j++)
					{
						if (paramInfos[j].ParameterType != param[j].GetType())
						{
							paramsTypeIsRight = false;
							break;
						}
					}
					if (!paramsTypeIsRight)
						continue;
					Debug.LogWarning("Log: Receive RpcCallFunc " + funcName);
					method.Invoke(monoCtrls[i], param);
					// Only the first component with a matching method runs; when no component
					// matches, or an exception is caught, the failure is logged below.
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			Debug.LogError("RpcCallFunc  Failed : " + funcName);
		}

		/// <summary>
		/// Delegate shapes used to bind target methods for CallRpcByViewID; the target's parameters
		/// must be among the types the relay accepts.
		/// </summary>
		public delegate void FuncRpcBool(bool param_bool);
		public delegate void FuncRpcCreature(string type, string prefabColumnName, Vector2 position, int dir, int damage);
		public delegate void FuncRpcEffect(string effectName, Vector3 position, int dir, int damage);
		public delegate void FuncRpcFloat(float param_float);
		public delegate void FuncRpcInt(int param_int);
		public delegate void FuncRpcIntBool(int param_int, bool param_bool);
		public delegate void FuncRpcIntInt(int param1_int, int param2_int);
		public delegate void FuncRpcIntString(int param_int, string param_str);
		public delegate void FuncRpcString(string param_string);
		public delegate void FuncRpcTrap(Vector2 bornPos, int prefabIndex);
		public delegate void FuncRpcVector3(Vector3 param_vector3);
		public delegate void FuncRpcVoid();
		/// <summary>
		/// These five string-taking methods are in the whitelist, so RpcCallFunc can reach them by
		/// name.
		/// </summary>
		protected void Hotfix_Rpc_1(string param)
		{
		}
		protected void Hotfix_Rpc_2(string param)
		{
		}
		protected void Hotfix_Rpc_3(string param)
		{
		}
		protected void Hotfix_Rpc_4(string param)
		{
		}
		protected void Hotfix_Rpc_5(string param)
		{
		}
		#region 连线
		int loadSceneOverCount = 0;
		public void SyncPlayerPing()
		{
			// In offline mode no ping is sent; otherwise the local actor number and current ping
			// go to every client, this one included.
			if (PhotonNetwork.OfflineMode)
			{
				return;
			}
			base.photonView.RPC("RpcSyncPlayerPing", RpcTarget.All, new object[]
			{
				PhotonNetwork.LocalPlayer.ActorNumber,
				PhotonNetwork.GetPing()
			});
		}
		Dictionary<int, int> player_ping_list;
		/// <summary>
		/// Unknown actors report 4000, the same value GetServerPing uses when there is no master
		/// client.
		/// </summary>
		public int GetPlayerPing(int player_id)
		{
			int ping = 4000;
			if (player_ping_list.ContainsKey(player_id))
			{
				ping = player_ping_list[player_id];
			}
			return ping;
		}
		int m_startUpTime;
        int StartUpTime
        {
            get
            {
                return m_startUpTime;
            }
            // The setter always stores the value, and on the master it also broadcasts it to the
            // other clients; a non-master assignment stays local.
            set
            {
                m_startUpTime = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    base.photonView.RPC("Rpc_SetStartUpTime", RpcTarget.Others, new object[]
                    {
                        value
                    });
                }
            }
        }
        [PunRPC]
        void Rpc_SetStartUpTime(int time)
        {
            // Writes the backing field rather than the property, so receiving the value never
            // triggers another broadcast.
            m_startUpTime = time;
            Debug.LogWarning("Rpc_SetStartUpTime : " + time);
        }
        public int GetSyncSeed(string unique)
        {
            // Adding a per-purpose key to the shared start-up time lets each client derive the
            // same seed for the same key once StartUpTime is synced; a sum of 0 is replaced by -1,
            // so this overload never returns 0.
            int seed = StartUpTime + Animator.StringToHash(unique);
            if (seed == 0) return -1;
            return seed;
        }
        public int GetSyncSeed(int unique)
        {
            // The int overload adds the key directly and does not remap a 0 result.
            return StartUpTime + unique;
        }
        public void SetSyncOnLoadProfile(int seed)
        {
            // Only the master may override the start-up time, for instance from a loaded profile,
            // and the setter then sends it to the others.
            if (PhotonNetwork.IsMasterClient)
            {
                StartUpTime = seed;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region 数据处理 Handler，基于聊天设计 GameData
        #region Reload HeroList in the Current Scene
        public void RefreshHeroList()
        {
            if (heros == null)
            {
                heros = new List<Hero>();
            }
            // Replaces the list with every active Hero in the loaded scenes, so order and content
            // now come from the scene rather than from addHero.
            Hero[] HeroList = FindObjectsOfType<Hero>();

            if (HeroList == null)
            {
                return;
            }
            else
            {
                heros = new List<Hero>(HeroList);
            }
        }
        #endregion

		#region 游戏过程部分参数
		/// <summary>
		/// Default horizontal bounds, -60 to 60, which callers can change through the setters.
		/// </summary>
		int m_PositionMinXValue = -60;
		public int PositionMinXValue
		{
			get
			{
				return m_PositionMinXValue;
			}
			set
			{
				m_PositionMinXValue = value;
			}
		}
		int m_PositionMaxXValue = 60;
		public int PositionMaxXValue
		{
			get
			{
				return m_PositionMaxXValue;
			}
			set
			{
				m_PositionMaxXValue = value;
			}
		}
		#endregion


		#region 只读属性ANI初始化 + 查询
		void OnJoinedRoomThenTellMaster()
        {
			Debug.Log("OnJoinedRoomThenTellMaster");
			// The client asks the master, through the by-name relay on this object's view, to run
			// MasterInformClientsToCreateRecorder.
			FuncRpcVoid functionDelegate = MasterInformClientsToCreateRecorder;
			CallRpcByViewID(RpcTarget.MasterClient, functionDelegate, this.photonView.ViewID);
		}
		public void MasterInformClientsToCreateRecorder()
        {
			Debug.Log("MasterInformClientsToCreateRecorder");
			// The master picks one random signal in 0..9999999 and sends it to every client, so
			// all recorders created in this round carry the same value.
			int _signal = UnityEngine.Random.Range(0, 10000000);
			FuncRpcInt functionDelegate = CreateRecorderOnClient;
			CallRpcByViewID(RpcTarget.All, functionDelegate, this.photonView.ViewID, _signal);
		}
		void CreateRecorderOnClient(int signal)
        {
			Debug.Log("CreateRecorderOnClient   " + signal);
			// Recorders from earlier rounds are removed: any whose signal differs from this
			// round's and is not -1 is destroyed before a new recorder is network-instantiated
			// with the signal as its instantiation data.
			var net_recorders_container = transform.Find("MyPhotonNetRecorder");
			if(net_recorders_container != null)
            {
				MyPhotonNetRecorder[] my_recorders = net_recorders_container.GetComponentsInChildren<MyPhotonNetRecorder>();
				for(int i= my_recorders.Length - 1;i>=0;i--)
                {
					if (my_recorders[i].signal != signal && my_recorders[i].signal != -1)
					{
						Destroy(my_recorders[i].gameObject);
					}
				}
			}
			PhotonNetwork.Instantiate("MyPhotonNetRecorder", Vector3.zero, Quaternion.identity, 0, new object[1] { signal });
		}

		void OnLeftRoomThenCleanRecorder()
        {
			Debug.Log("OnLeftRoomThenCleanRecorder");
			
			// The old container is detached and destroyed, and an empty one with the same name is
			// created, so later transform.Find("MyPhotonNetRecorder") calls still find a
			// container.
			var net_recorders_container = transform.Find("MyPhotonNetRecorder");
			if (net_recorders_container != null)
			{
                net_recorders_container.parent = null;
				Destroy(net_recorders_container.gameObject);
			}
			GameObject another_container = new GameObject("MyPhotonNetRecorder");
			another_container.transform.parent = this.transform;
		}
		#region 获取很久之前GetNearRecorder
		/// <summary>
		/// Returns the first recorder whose PhotonView is owned by the given actor number, or null
		/// when there is no container or no match.
		/// </summary>
		public MyPhotonNetRecorder GetSpecificRecorder(int ownerID)
		{
			var net_recorders_container = transform.Find("MyPhotonNetRecorder");
			if (net_recorders_container != null)
			{
				MyPhotonNetRecorder[] my_recorders = net_recorders_container.GetComponentsInChildren<MyPhotonNetRecorder>();
				for(int i=0;i<my_recorders.Length;i++)
                {
					if(my_recorders[i]!=null && my_recorders[i].photonView.OwnerActorNr == ownerID)
                    {
						return my_recorders[i];
                    }
                }
			}
			return null;
		}
		#endregion
		#endregion

		#region 游戏过程所用的系数
		private float m_heroDamageFactor = 1;
		public float HeroDamageFactor
		{
			get
			{
				return 1;
			}
		}
		public void ResetHeroDamageFactor()
		{
			m_heroDamageFactor = 1;
			Debug.LogWarning("ResetHeroDamageFactor ");
		}
		public void ReduceHeroDamgeFactor()
		{
			// Each call adds 0.01 to the stored factor and clamps it at 1.1.
			m_heroDamageFactor += 0.01f;
			if (m_heroDamageFactor >= 1.1f)
			{
				m_heroDamageFactor = 1.1f;
			}
			Debug.LogWarning("ReduceHeroDamgeFactor " + m_heroDamageFactor);
		}


		private float m_monsterDamageFactor = 1;
		public float MonsterDamageFactor
		{
			get
			{
				return 1;
			}
		}
		public void ResetMonsterDamageFactor()
		{
			m_monsterDamageFactor = 1;
			Debug.LogWarning("ResetMonsterDamageFactor ");
		}
		public void ReduceMonsterDamgeFactor()
		{
			// Each call subtracts 0.01 from the stored factor and clamps it at 0.9.
			m_monsterDamageFactor -= 0.01f;
			if (m_monsterDamageFactor <= 0.9f)
			{
				m_monsterDamageFactor = 0.9f;
			}
			Debug.LogWarning("ReduceMonsterDamgeFactor " + m_monsterDamageFactor);
		}
		#endregion

		#region 请求服务器握手的部分
		/// <summary>
		/// Tracks one pending handshake: the actor numbers that have reported the action id so far,
		/// the sum of their seeds, and the callback to run once all have reported.
		/// </summary>
		private class HandshakeInfo
		{
			public int action_id;
			public List<int> photonPlayerIDList;
			public int seed = 0;
			public Action action;
			public HandshakeInfo(int actionID)
			{
				action_id = actionID;
				photonPlayerIDList = new List<int>();
				seed = 0;
			}

			/// <summary>
			/// Complete when not playing online, when the player list is empty, or when every
			/// current player's actor number has been recorded; since the live PlayerList is used,
			/// players who leave no longer need to report.
			/// </summary>
			public bool CheckIsShakeEnd()
			{
				if (!GameSettingMgr.singleton.IsOnlinePlay())
				{
					return true;
				}
				if (PhotonNetwork.PlayerList.Length == 0)
				{
					Debug.LogError("CheckIsShakeEnd GlobalManager.BattleInfo.photonPlayerList.Count == 0！！！这数据不正常");
					return true;
				}
				foreach (Photon.Realtime.Player photonPlayer in PhotonNetwork.PlayerList)
				{
					if (photonPlayer != null && !photonPlayerIDList.Contains(photonPlayer.ActorNumber))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Pending handshakes, one entry per action id; an entry is removed when it completes.
		/// </summary>
		List<HandshakeInfo> handshake_list = new List<HandshakeInfo>();
		//HandshakeIEnumerator(int)
		public IEnumerator HandshakeIEnumerator(int action_id)
		{
			// Coroutine barrier: callers yield on it and continue only after every player in the
			// room has reported the same action_id; when not in a room, or offline, it finishes at
			// once.
			if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
			{
				Debug.LogWarning("Handshake Self. 不在房间或离线状态 直接运行");
				yield break;
			}
			bool wait = true;
			// The action only clears the wait flag; it is set before the broadcast so that this
			// client's own callback, which completion requires, always finds it in place.
			GetOrNewHandshakeInfo(action_id).action = (() =>
			{
				wait = false;
			});

			base.photonView.RPC(nameof(HandshakeCallback), RpcTarget.All, action_id, 0);
			while (wait)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		//HandshakeAction(Action, string, bool)
		public void HandshakeAction(Action action, string methodName, bool seed = false)
		{
			// Out of a room, or offline, the action runs at once on this client only.
			if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
			{
				Debug.LogWarning("Handshake Self. 不在房间或离线状态 直接运行");
				action.Invoke();
				return;
			}
			// The id is a hash of methodName, so every client must pass the same name for their
			// reports to meet in the same entry.
			int action_id = Animator.StringToHash(methodName);

			GetOrNewHandshakeInfo(action_id).action = action;
			if (seed)
			{
				// Each client contributes a random seed from 1 to 999999; the contributions are
				// summed, so the combined seed is non-zero and every client seeds Random
				// identically before running the action.
				base.photonView.RPC(nameof(HandshakeCallback), RpcTarget.All, action_id, UnityEngine.Random.Range(1, 1000000));
			}
			else
			{
				base.photonView.RPC(nameof(HandshakeCallback), RpcTarget.All, action_id, 0);
			}
		}

		/// <summary>
		/// Callbacks from other clients can arrive before this client calls HandshakeAction, so an
		/// entry may first be created without an action and receive it later.
		/// </summary>
		HandshakeInfo GetOrNewHandshakeInfo(int action_id)
		{
			foreach (HandshakeInfo info in handshake_list)
			{
				if (info != null && info.action_id == action_id)
				{
					return info;
				}
			}
			HandshakeInfo new_info = new HandshakeInfo(action_id);
			handshake_list.Add(new_info);
			return new_info;
		}

		[PunRPC]
		private void HandshakeCallback(int action_id, int seed, PhotonMessageInfo photonMessageInfo)
		{
			HandshakeInfo shakeData = GetOrNewHandshakeInfo(action_id);
			shakeData.seed += seed;

			// Actor numbers are appended without a duplicate check; completion only tests whether
			// each current player appears at least once.
			shakeData.photonPlayerIDList.Add(photonMessageInfo.Sender.ActorNumber);
			if (shakeData.action != null)
				Debug.Log(shakeData.action.Method.Name + "HandshakeCallback ");

			Debug.Log("HandshakeCallback " + shakeData.photonPlayerIDList.Count);
			if (shakeData.CheckIsShakeEnd())
			{
				// The entry is removed before the action runs, so an action that starts a new
				// handshake with the same id gets a fresh entry.
				handshake_list.Remove(shakeData);
				if (shakeData.seed != 0)
					UnityEngine.Random.InitState(shakeData.seed);
				if (shakeData.action != null)
					shakeData.action();
			}
			else
			{
				if (shakeData.photonPlayerIDList.Count < 0)
				{
					Debug.LogError(shakeData.action + " info.photonPlayerIDList.Count < 0 ! Please check!");
				}
			}
		}

		// In Local mode, hero must destroy
		public void ClearHandshake()
		{
			// Drops pending entries whose action is null or whose delegate has no target object;
			// entries with a live target are kept.
			for (int idx = (handshake_list.Count - 1); idx >= 0; --idx)
			{
				HandshakeInfo info = handshake_list[idx];
				if (info != null)
				{
					if (info.action == null)
					{
						handshake_list.RemoveAt(idx);
					}
					else if (info.action.Target == null)
					{
						handshake_list.RemoveAt(idx);
					}
				}
			}
		}

		// This should be called when a client is quit
		private void OnPhotonPlayerDisconnectedCallBack(Photon.Realtime.Player photonPlayer)
		{
			// A departing player shrinks PlayerList, so handshakes that were waiting only for that
			// player may now be complete; those are fired here with their seed, and null entries
			// are dropped.
			for (int idx = (handshake_list.Count - 1); idx >= 0; --idx)
			{
				HandshakeInfo info = handshake_list[idx];
				if (info == null)
				{
					handshake_list.RemoveAt(idx);
					continue;
				}
				if (info.CheckIsShakeEnd())
				{
					handshake_list.RemoveAt(idx);
					if (info.seed != 0)
						UnityEngine.Random.InitState(info.seed);
					if (info.action != null)
						info.action();
				}
			}
		}
		#endregion

		#region 没有BUG暂不用动？
		public void MasterConfirmStageClear()
		{
			if (!PhotonNetwork.IsMasterClient)
				return;
			// The master sends the active scene name, and each client confirms the clear only when
			// it is in that same scene, so a message that arrives after a scene change is ignored.
			base.photonView.RPC(nameof(RpcStageClear), RpcTarget.All,
				SceneManager.GetActiveScene().name);
		}

		[PunRPC]
		private void RpcStageClear(string scene_name)
		{
			if (SceneManager.GetActiveScene().name == scene_name)
			{
				stageCtrl.cur_stage.MasterConfirmStageClear();
			}
		}
		#endregion

		#region DLCs
		public void CheckDLCContent(bool isCanPlayDLC)
		{
			FuncRpcBool functionDelegate = RPC_CheckDLCContent;
			CallRpcByViewID(RpcTarget.All, functionDelegate, this.photonView.ViewID, isCanPlayDLC);
		}
		protected void RPC_CheckDLCContent(bool isCanPlayDLC)
		{
			// Each receiver ORs its own DLC permission with the sent flag, so DLC is switched on
			// if either side may play it.
			bool bisCanPlayDLC = ContentUnlockCtrl.Instance.isCanPlayDLC || isCanPlayDLC;
			NetworkMgr.punGameLobbyCtrl.SetDLCSwitch(bisCanPlayDLC);
		}

		public void CheckDLCContent_Test()
        {
			FuncRpcVoid functionDelegate = RPC_CheckDLCContent_Test;
			CallRpcByViewID(RpcTarget.All, functionDelegate, this.photonView.ViewID);
		}
		protected void RPC_CheckDLCContent_Test()
		{
			// Each client that receives the test call broadcasts its own permission in turn, so
			// every client ends up applying every sender's flag.
			CheckDLCContent(ContentUnlockCtrl.Instance.isCanPlayDLC);
		}
		#endregion
		#endregion
	}
}
