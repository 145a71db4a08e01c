/*
 * Runs a Torritro session for single-player games when a Steam platform interface exists. While
 * recording, it keeps a creator room open, mirrors the player profile and every registered
 * IStateSaveable into room state objects each frame, and reports gameplay begin, end, pause and
 * resume. When playback of a recorded id is requested, it ends or closes the current room and
 * fetches the recorded state objects. It then opens a non-creator room for that id, loads the
 * "LoadLudeoInGame" scene and restores the saveables. Service callbacks run the chain room opened,
 * then player added, then gameplay session stored, and coroutines poll IsRoomReadyAndOpen and
 * StateRestored so later steps wait for those callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using DrareRix.UnityScripts;
using Solvenex;
using GGMLib;

namespace ND
{
	public class LudeoManager : MonoBehaviour
	{
		public string ProfileString
		{
			get
			{
				return this._profileString;
			}
		}

		public bool IsRoomReadyAndOpen
		{
			get
			{
				return this._isRoomReadyAndOpen;
			}
		}

		public bool IsInit
		{
			get
			{
				// True only after the init callback succeeds and stores a session. Playback waits
				// on this before it can fetch data.
				return this._ludeoSession != null;
			}
		}

		public bool IsTimedOut { get; private set; }

		public List<TorritroStateObjectRestore> StateRestoreObjects
		{
			get
			{
				return this.stateRestoreObjects;
			}
		}

		public static LudeoManager Instance
		{
			get
			{
				// The first access finds the scene instance and caches it; the result is null if
				// none exists.
				if (LudeoManager._instance == null)
				{
					LudeoManager._instance = FindObjectOfType<LudeoManager>();
				}
				return LudeoManager._instance;
			}
		}

		private void Start()
		{
			// Without a Steam interface, neither the state dictionary nor a session is ever
			// created, so IsInit stays false.
			if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
			{
				return;
			}
			this._stateObjects = new Dictionary<IStateSaveable, TorritroStateObject>();

			// Survives scene loads, which LoadLudeo relies on when it switches scenes and then
			// restores state into the new scene's saveables.
			DontDestroyOnLoad(gameObject);
			_callbacks = new DrareRix.TorritroManager.TorritroSessionCallbacks
			{
                onInitSessionDone = delegate (TorritroInitSessionCallbackData cb)
                {
                    LudeoInitSessionDoneHandler(cb);
                },

                onRoomReadyCallback = delegate (TorritroSessionRoomReadyCallbackData cb) {
				LudeoRoomReadyHandler(cb);
			},
			onTorritroSelected = delegate (TorritroSelectedCallbackData cb) {
				LudeoSelectedHandler(cb);
			},
			pauseGameCallback = delegate {
				LudeoPauseGameHandler();
			},
			resumeGameCallback = delegate {
				LudeoResumeGameHandler();
			},
			returnToMainMenuCallback = delegate {
				LudeoReturnToMainMenuHandler();
			},
			onConsentUpdateCallback = delegate (TorritroSessionConsentUpdatedCallbackData cb) {
				LudeoOnConsentUpdateCallback(cb);
			}
			};
			DrareRix.TorritroManager.InitTorritroSession(this._callbacks);
		}

		private void LudeoOnConsentUpdateCallback(TorritroSessionConsentUpdatedCallbackData cb)
		{
			// These two consent flags gate Update, registration, BeginGameplay, ReportPlayerAction
			// and PlayLudeo.
			canCreateLudeo = cb.canCreateTorritro;
			canPlayLudeo = cb.canPlayTorritro;
			if (_ludeoSession != null)
			{
				if (canCreateLudeo)
				{
					// Reopens a creator room only when no room is open and no playback profile is
					// loaded, so an active playback room is not replaced.
					if (_ludeoRoom == null && _profileString == null)
					{
						OpenDefaultRoom();
					}
				}
				else
				{
					CloseDefaultRoom();
				}
			}
		}

		private void OnDestroy()
		{
			if (this._ludeoGameplaySession != null)
			{
				this._ludeoGameplaySession.Abort(new Action<TorritroGameplaySessionAbortCallbackData>(this.OnAbortGameplayCallback));
			}
		}

		private void Update()
		{
			// Per-frame saving needs create consent and a finished restore; StateRestored becomes
			// true once gameplay has begun or a restore has run.
			if (!canCreateLudeo)
			{
				return;
			}
			if (StateRestored)
			{
				UpdateProfileStateObject();
				// Walks the list from last to first and copies each saveable's state into its
				// state object. Every entry needs a matching dictionary key, which
				// RegisterStateSaveable adds alongside the list entry.
				int i = this._stateSaveableList.Count - 1;
				while (i > -1)
				{
					UpdateStateSaveable(this._stateSaveableList[i]);
					i--;
				}
			}
		}

		private void LudeoInitSessionDoneHandler(TorritroInitSessionCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo Initialization Error! {0}", data.resultCode));
				// On any nonzero result no room is ever opened, and IsTimedOut tells callers the
				// service is unavailable.
				IsTimedOut = true;
				return;
			}
			Debug.Log("Successfully connected to the ludeo service.");
			this._ludeoSession = data.torritroSession;
			// The first room after init is always a creator room, because the guid is null.
			this.OpenDefaultRoom(null);
		}

		private IEnumerator StartLudeoPlaybackSession(string ludeoID)
		{
			yield return new WaitUntil(() => IsInit);

            Debug.Log("StartLudeoPlaybackSession");
            // The gameplay session is ended only when one exists, a stage is active, the stage
            // name contains neither "test" nor "StartStage", and playback gameplay has not begun.
            // Otherwise the room is just closed. On the first path, the End callback closes the
            // room; either way RoomClosedHandler clears the ready flag that the next wait polls.
            if (_ludeoGameplaySession != null && DDSystem.Instance.stageCtrl.cur_stage && !DDSystem.Instance.profileMgr.profileHolder.curStage.Contains("test") && !DDSystem.Instance.profileMgr.profileHolder.curStage.Contains("StartStage") && !IsLudeoBeginGameplay)
			{
                Debug.Log("EndGameplay");
                _ludeoGameplaySession.End(new Action<TorritroGameplaySessionEndCallbackData>(OnEndGameplayCallback));

			}
			else
			{
				CloseDefaultRoom();
			}

			yield return new WaitUntil(() => !IsRoomReadyAndOpen);
            _ludeoRoom = null;
			this._guid = ludeoID;
			// new Guid throws a FormatException if ludeoID is not in a GUID format.
			this._ludeoSession.GetTorritro(new Guid(ludeoID), new Action<TorritroGetTorritroCallbackData>(this.LudeoDataReceivedHandler));
		}

		public void PlayLudeo(string ludeoID)
		{
			if (!canPlayLudeo)
			{
				return;
			}
			// Saves the player's own profile so EndGameplay can put it back after playback.
			prevProfile = GameDataPersistance.GetProfile();
			StartCoroutine(StartLudeoPlaybackSession(ludeoID));
		}

		private void LudeoRoomOpenedHandler(TorritroOpenRoomCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo Room Error! {0}", data.resultCode));
				return;
			}
			Debug.Log("Ludeo: Successfully opened a room.");
			this._ludeoRoom = data.torritroRoom;
			this.RegisterProfileStateObject();
			// A non-null restore list means this room belongs to playback, so the restore flag is
			// reset and the game is paused once the restore is done.
			if (this.stateRestoreObjects != null)
			{
				StateRestored = false;
				StartCoroutine(PauseGameAfterRestore());
			}
			// Adding player "p1" leads to PlayerAddedHandler, the only place the gameplay session
			// is obtained.
			this.AddPlayerToRoom();
		}

        private IEnumerator PauseGameAfterRestore()
        {
            yield return new WaitUntil(() => StateRestored);
            // Pauses only if gameplay did not already begin after the restore, for example through
            // UnPause.
            if (stateRestoreObjects != null && !IsLudeoBeginGameplay)
            {
                Time.timeScale = 0f;
            }
        }

		private void AddPlayerToRoom()
		{
            Debug.Log("AddPlayerToRoom");
			TorritroRoomAddGamePlayerData ludeoRoomAddGamePlayerData = new TorritroRoomAddGamePlayerData("p1");
			this._ludeoRoom.AddGamePlayer(ludeoRoomAddGamePlayerData, new Action<TorritroRoomAddGamePlayerCallbackData>(this.PlayerAddedHandler));
		}

		private void PlayerAddedHandler(TorritroRoomAddGamePlayerCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo: Failed to Add Player! {0}", data.resultCode));
				return;
			}
			this._ludeoGameplaySession = data.torritroGameplaySession;
			Debug.Log("Successfully added player to ludeo!");
		}

		private void LudeoRoomReadyHandler(TorritroSessionRoomReadyCallbackData data)
		{
			Debug.Log("Room is now ready for gameplay!");
			this._isRoomReadyAndOpen = true;
			// Only playback rooms, which have both restore objects and a profile, unpause on
			// ready. Any earlier pending UnPause is stopped, so at most one is waiting.
			if (this.stateRestoreObjects != null && this._profileString != null)
			{
				if (pauseCoroutine != null)
				{
					StopCoroutine(pauseCoroutine);
				}
				pauseCoroutine = StartCoroutine(UnPause());
			}
		}

		private IEnumerator UnPause()
		{
			yield return new WaitUntil(() => StateRestored);

            Time.timeScale = 1f;
            Debug.Log("Ludeo Resume Pause");
            IsLudeoBeginGameplay = true;
            isPaused = false;
            BeginGameplay();
        }

		public void BeginGameplay(bool isCoroutine = false)
		{
			// Returns only when creation is not allowed and no playback profile is loaded, so
			// playback can begin without create consent.
			if (!canCreateLudeo && this._profileString == null)
			{
				return;
			}
			if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
			{
				return;
			}
			Debug.Log("BeginGameplay");
			// With isCoroutine true, Begin is sent at once. Otherwise BeginGameplayCoroutine sends
			// it two frames later.
			if (isCoroutine)
			{
				this._ludeoGameplaySession.Begin(new Action<TorritroGameplaySessionBeginCallbackData>(OnBeginGameplayCallback));
				return;
			}
			StartCoroutine(BeginGameplayCoroutine());
		}

		private IEnumerator BeginGameplayCoroutine()
		{
			yield return null;
			yield return null;
			this._ludeoGameplaySession.Begin(new Action<TorritroGameplaySessionBeginCallbackData>(OnBeginGameplayCallback));
			yield break;
		}

		private void OnBeginGameplayCallback(TorritroGameplaySessionBeginCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo Begin Gameplay Error! {0}", data.resultCode));
				return;
			}
			// When recording, there is nothing to restore, so a successful Begin is what turns on
			// per-frame saving and event reporting.
			if (this.stateRestoreObjects == null)
			{
				StateRestored = true;
			}
			isPaused = false;
			Debug.Log("Begin Gameplay was called successfully!");
		}

		public void EndGameplay()
		{
			if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
			{
				return;
			}
			// StateRestored is read before it is reset. The creator path sends End only if saving
			// had been running.
			bool wasStateRestored = this.StateRestored;
            StateRestored = false;
			stateRestoreObjects = null;

            // After playback, the saved player profile goes back into persistence. If none was
            // saved, a fallback profile marked isCanLoadProfile false is used, so the replayed
            // state is not kept as the player's save.
            if (_profileString != null)
            {
                wasLudeoPlayback = true;
                if (!string.IsNullOrEmpty(prevProfile))
                {
                    GameDataPersistance.SetProfile(prevProfile);
                }
                else
                {
                    GameDataPersistance.SetProfile("{\"profile\":{\"time\":\"1970/01/01 00:00\",\"isCanLoadProfile\":false}}");
                }
            }
			_profileString = null;
            Debug.Log("EndGameplay");
			// Creator rooms end their gameplay, while playback rooms abort it. Both routines then
			// wait for the close, reopen a creator room and wait for it to be ready.
			if (this._isCreator)
			{
                StartCoroutine(EndGameplayRoutine(wasStateRestored));
			}
			else
			{
				StartCoroutine(AbortGameplayRoutine());
			}
		}

		private IEnumerator AbortGameplayRoutine()
		{
            Debug.Log("AbortGameplayRoutine");
            // Abort is sent only if playback gameplay has begun, and its success callback closes
            // the room.
            if (IsLudeoBeginGameplay)
            {
                _ludeoGameplaySession.Abort(new Action<TorritroGameplaySessionAbortCallbackData>(OnAbortGameplayCallback));
            }
            // Waits for RoomClosedHandler to clear the ready flag before reopening.
            yield return new WaitUntil(() => !IsRoomReadyAndOpen);
			OpenDefaultRoom();
            
            yield return new WaitUntil(() => IsRoomReadyAndOpen);
            
            yield return 1;
		}

		private void OnAbortGameplayCallback(TorritroGameplaySessionAbortCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo Abort Error! {0}", data.resultCode));
				return;
			}
			Debug.Log("Gameplay session aborted.");
            CloseDefaultRoom();
		}

		private IEnumerator EndGameplayRoutine(bool needEnd)
		{
            Debug.Log("EndGameplayRoutine");
            if (needEnd)
			{
                _ludeoGameplaySession.End(new Action<TorritroGameplaySessionEndCallbackData>(OnEndGameplayCallback));
			}
			yield return new WaitUntil(() => !IsRoomReadyAndOpen);
            OpenDefaultRoom();
            yield return new WaitUntil(() => IsRoomReadyAndOpen);
            yield return 1;
        }

		private void OnEndGameplayCallback(TorritroGameplaySessionEndCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo EndGameplay Error! {0}", data.resultCode));
				return;
			}
			Debug.Log("Gameplay ended was registered by Ludeo.");
            CloseDefaultRoom();
		}

		private void RemovedPlayerHandler(TorritroRoomRemovePlayerCallbackData data)
		{
			Debug.Log("RemovedPlayerHandler");
			// After the player is removed, state objects and the profile object are destroyed
			// before the room closes.
			this.ClearStateSaveables();
			this.DestroyProfileStateObject();
			this._ludeoRoom.CloseRoom(new Action<TorritroCloseRoomCallbackData>(this.RoomClosedHandler));
		}

		private void RoomClosedHandler(TorritroCloseRoomCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo Room Closed Error! {0}", data.resultCode));
				return;
			}
			Debug.Log("Ludeo Room closed successfully.");
			// Clearing the flag and the room releases coroutines waiting on !IsRoomReadyAndOpen
			// and lets consent updates reopen a room.
			this._isRoomReadyAndOpen = false;
			this._ludeoRoom = null;
		}

		private void LudeoSelectedHandler(TorritroSelectedCallbackData data)
		{
			Debug.Log("A ludeo request was received.");
			// Time scale is reset to 1 because LoadLudeo's one-second wait runs on scaled time and
			// would never finish at 0.
			Time.timeScale = 1f;
            prevProfile = GameDataPersistance.GetProfile();
            StartCoroutine(StartLudeoPlaybackSession(data.torritroId.ToString()));
		}

		private void LudeoDataReceivedHandler(TorritroGetTorritroCallbackData data)
		{
			if (data.resultCode != 0)
			{
				Debug.LogError(string.Format("Ludeo data retrieval error! {0}", data.resultCode));
				return;
			}
			Debug.Log("Successfully loaded ludeo");
			TorritroStateObjectRestore[] ludeoStateObjectRestores;
			data.torritroDataReader.GetStateObjects(out ludeoStateObjectRestores);
			this.stateRestoreObjects = new List<TorritroStateObjectRestore>();
			foreach (TorritroStateObjectRestore ludeoStateObjectRestore in ludeoStateObjectRestores)
			{
				// The "Ludeo" object holds the profile JSON under "State", as written by the
				// profile state object. All other objects are kept for RestoreStateSaveables.
				if (ludeoStateObjectRestore.ObjectType == "Ludeo")
				{
					ludeoStateObjectRestore.TryGetAttribute("State", out this._profileString);
					Debug.Log("Profile: " + this._profileString);
				}
				else
				{
					this.stateRestoreObjects.Add(ludeoStateObjectRestore);
				}
			}
			IsLudeoBeginGameplay = false;
			// Opens a non-creator room for the fetched id, so a later EndGameplay aborts instead
			// of ending.
			OpenDefaultRoom(_guid);
			StartCoroutine(LoadLudeo());
		}

		private IEnumerator LoadLudeo()
		{
			// Leaves the current game through the pause menu if there is one, otherwise through a
			// main-menu load, before the playback scene loads.
			if (UIMgr.Instance)
			{
				if (UIMgr.Instance.pauseMenu != null)
				{
					UIMgr.Instance.pauseMenu.BackToMainMenu(false);
				}
				else
				{
					UIMgr.Instance.sceneChange.LoadMainMenu();
				}
			}
			yield return new WaitForSeconds(1f);
			UnityEngine.SceneManagement.SceneManager.LoadScene("LoadLudeoInGame");
			// The scene loads on the next frame and its saveables register as they start; like
			// StateReconstructor, the restore waits for the system's load to end.
			yield return null;
			yield return new WaitUntil(() => DDSystem.Instance.IsSyncLoadEnd);
			RestoreStateSaveables();
		}

		private void OpenDefaultRoom(string guid = null)
		{
			Debug.Log("OpenDefaultRoom");
            TorritroOpenRoomData ludeoRoomOptions;
            // A null guid opens a creator room with default options. Any other value opens a room
            // for that id as a non-creator.
            if (guid == null)
			{
				this._isCreator = true;
				ludeoRoomOptions = default(TorritroOpenRoomData);
			}
			else
			{
				this._isCreator = false;
				ludeoRoomOptions = new TorritroOpenRoomData(new Guid(guid));
			}
            this._ludeoSession.OpenRoom(ludeoRoomOptions, new Action<TorritroOpenRoomCallbackData>(this.LudeoRoomOpenedHandler));
		}

		private void CloseDefaultRoom()
		{
			// With no room there is nothing to remove, so no close follows and the ready flag
			// keeps its value.
			if (this._ludeoRoom == null)
			{
				return;
			}
			Debug.Log("CloseDefaultRoom");
			// Removing "p1" triggers RemovedPlayerHandler, which closes the room. Saveables are
			// also cleared right away so Update stops writing to them.
			TorritroRoomRemoveGamePlayerData ludeoRoomRemoveGamePlayerData = new TorritroRoomRemoveGamePlayerData("p1");
			this._ludeoRoom.RemoveGameplayer(ludeoRoomRemoveGamePlayerData, new Action<TorritroRoomRemovePlayerCallbackData>(this.RemovedPlayerHandler));
			this.ClearStateSaveables();
		}

		private void LudeoPauseGameHandler()
		{
			Debug.Log("Ludeo Pause");
			Time.timeScale = 0f;
		}

		private void LudeoResumeGameHandler()
		{
			Debug.Log("Ludeo Resume Pause");
			Time.timeScale = 1f;
		}

		private void LudeoReturnToMainMenuHandler()
		{
			Debug.Log("Ludeo Main Menu");
			if (UIMgr.Instance)
			{
				if (UIMgr.Instance.pauseMenu != null)
				{
					UIMgr.Instance.pauseMenu.BackToMainMenu(true);
				}
				else
				{
					UIMgr.Instance.sceneChange.LoadMainMenu();
				}
			}
			// Returning to the menu drops the restore flag and the playback profile, which stops
			// per-frame saving and event reports.
			StateRestored = false;
			_profileString = null;
		}

		public void ReportPlayerAction(LudeoEvent ludeoEvent)
		{
			if (!canCreateLudeo && this._profileString == null)
			{
				return;
			}
			if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
			{
				return;
			}
			// Repeated pauses or resumes are dropped; for example, a second Pause while paused
			// returns here. No events are reported until the restore is done. isPaused changes
			// even when no gameplay session exists.
			if (ludeoEvent == LudeoEvent.PauseLudeoEvent && isPaused)
			{
				return;
			}
            if (ludeoEvent == LudeoEvent.ResumeLudeoEvent && !isPaused)
            {
                return;
            }
            if (!StateRestored)
            {
                return;
            }
            if (ludeoEvent == LudeoEvent.PauseLudeoEvent)
			{
				isPaused = true;
			}
			else if (ludeoEvent == LudeoEvent.ResumeLudeoEvent)
			{
				isPaused = false;
			}
			if (this._ludeoGameplaySession != null)
			{
				// Resume is sent two frames later through ResumeEventCoroutine. Every other event
				// is sent at once under its enum name.
				if (ludeoEvent == LudeoEvent.ResumeLudeoEvent)
				{
					StartCoroutine(ResumeEventCoroutine());
				}
				else
				{
					Debug.Log("Report event: " + ludeoEvent.ToString());
					_ludeoGameplaySession.SendAction(ludeoEvent.ToString());
				}
			}
		}

		private IEnumerator ResumeEventCoroutine()
		{
			yield return null;
			yield return null;
			Debug.Log("Report event: " + LudeoEvent.ResumeLudeoEvent.ToString());
			_ludeoGameplaySession.SendAction(LudeoEvent.ResumeLudeoEvent.ToString());
		}

		public void RegisterStateSaveable(IStateSaveable stateSaveable)
		{
			if (!canCreateLudeo)
			{
				return;
			}
			if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
			{
				return;
			}
			// Needs an open room. The state object is named after the saveable's runtime type.
			// Registering the same saveable twice replaces its dictionary entry but adds it to the
			// list a second time.
			if (this._ludeoRoom == null)
			{
				Debug.LogWarning("No active room!");
				return;
			}
			TorritroStateObject ludeoStateObject;
			this._ludeoRoom.CreateStateObject(stateSaveable.GetType().Name, out ludeoStateObject);
			this._stateObjects[stateSaveable] = ludeoStateObject;
			this._stateSaveableList.Add(stateSaveable);
		}

		public void DeregisterStateSaveable(IStateSaveable stateSaveable)
		{
			if (!canCreateLudeo)
			{
				return;
			}
			if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
			{
				return;
			}
			// Destroys the state object if present. List.Remove drops only the first occurrence of
			// the saveable.
			if (this._stateObjects.ContainsKey(stateSaveable))
			{
				this._stateObjects[stateSaveable].DestroyStateObject();
				this._stateObjects.Remove(stateSaveable);
			}
			this._stateSaveableList.Remove(stateSaveable);
		}

		private void UpdateStateSaveable(IStateSaveable stateSaveable)
		{
			// Throws KeyNotFoundException for a saveable that was never registered.
			TorritroStateObject ludeoStateObject = this._stateObjects[stateSaveable];
			stateSaveable.SetSaveState(ludeoStateObject);
		}

		private void ClearStateSaveables()
		{
			// Destroys every saveable state object; the profile object is destroyed separately by
			// DestroyProfileStateObject.
			foreach (KeyValuePair<IStateSaveable, TorritroStateObject> entry in this._stateObjects)
			{
				entry.Value.DestroyStateObject();
			}
			this._stateObjects.Clear();
			this._stateSaveableList.Clear();
		}

		/// <summary>
		/// Gives each registered saveable the restore object of its type and key, all
		/// PreRestoreState before any RestoreState, then marks the restore done.
		/// </summary>
		private void RestoreStateSaveables()
		{
			List<KeyValuePair<IStateSaveable, TorritroStateObjectRestore>> restores = new List<KeyValuePair<IStateSaveable, TorritroStateObjectRestore>>();
			foreach (IStateSaveable stateSaveable in this._stateSaveableList)
			{
				// A restore matches by type name and by a "key" attribute that, after
				// ParseFromLudeoNull, equals GetKey; the first match wins. Saveables with no match
				// get no calls.
				TorritroStateObjectRestore restore = this.stateRestoreObjects.Find(o => o.ObjectType == stateSaveable.GetType().Name && o.TryGetAttribute("key", out string key) && key.ParseFromLudeoNull() == stateSaveable.GetKey());
				if (restore != null)
				{
					restores.Add(new KeyValuePair<IStateSaveable, TorritroStateObjectRestore>(stateSaveable, restore));
				}
			}
			foreach (KeyValuePair<IStateSaveable, TorritroStateObjectRestore> entry in restores)
			{
				entry.Key.PreRestoreState(entry.Value);
			}
			foreach (KeyValuePair<IStateSaveable, TorritroStateObjectRestore> entry in restores)
			{
				entry.Key.RestoreState(entry.Value);
			}
			// Set even when nothing matched, which releases PauseGameAfterRestore and UnPause.
			StateRestored = true;
		}

		private void RegisterProfileStateObject()
		{
			TorritroStateObject ludeoStateObject;
			// This "Ludeo" object is the one that LudeoDataReceivedHandler picks out to read the
			// profile during playback.
			this._ludeoRoom.CreateStateObject("Ludeo", out ludeoStateObject);
			ludeoStateObject.SetAttribute("State", GameDataPersistance.GetProfile());
			profileStateObject = ludeoStateObject;
		}

		private void UpdateProfileStateObject()
		{
			if (StateRestored)
			{
                // Skips the update until the system and a current stage exist.
                if (!DDSystem.Instance || !DDSystem.Instance.stageCtrl || !DDSystem.Instance.stageCtrl.cur_stage || profileStateObject == null)
                {
                    return;
                }
                string lowText = DDSystem.Instance.profileMgr.GetLudeoProfileSaveState();
                profileStateObject.SetAttribute("State", lowText);

				profileStateObject.SetAttribute("CamPos", Camera.main.transform.position);
			}
		}

        private void DestroyProfileStateObject()
        {
            if (profileStateObject != null)
            {
                profileStateObject.DestroyStateObject();
                profileStateObject = null;
            }
        }

        public void LudeoOpenGallery()
        {
            _ludeoSession.OpenGallery();
        }

		[SerializeField]
		private TorritroSettings _ludeoSettings;

		private readonly List<IStateSaveable> _stateSaveableList = new List<IStateSaveable>();

		/// <summary>
		/// Kept in step with _stateSaveableList: register adds to both, deregister removes from
		/// both, and clear empties both.
		/// </summary>
		private Dictionary<IStateSaveable, TorritroStateObject> _stateObjects;

		private DrareRix.TorritroManager.TorritroSessionCallbacks _callbacks;

		private TorritroSession _ludeoSession;

		private TorritroRoom _ludeoRoom;

		private TorritroGameplaySession _ludeoGameplaySession;

		private string _profileString;

		private string _guid;

		/// <summary>
		/// Set by the room-ready callback and cleared by RoomClosedHandler. Coroutines poll it to
		/// order the close and reopen steps.
		/// </summary>
		private bool _isRoomReadyAndOpen;

		/// <summary>
		/// Set by OpenDefaultRoom; it decides whether EndGameplay ends or aborts the session.
		/// </summary>
		private bool _isCreator;

		public bool IsLudeoBeginGameplay;

		/// <summary>
		/// Gates per-frame saving and event reporting. It is set by a successful Begin while
		/// recording, or by RestoreStateSaveables during playback.
		/// </summary>
		public bool StateRestored;

        private List<TorritroStateObjectRestore> stateRestoreObjects;

        public bool wasLudeoPlayback;
        private static LudeoManager _instance;

		private TorritroStateObject profileStateObject;

        private bool canCreateLudeo;
        private bool canPlayLudeo;

        private string prevProfile;
        private Coroutine pauseCoroutine;

        private bool isPaused;
    }
}
