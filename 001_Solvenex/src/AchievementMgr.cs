/*
 * Keeps achievement progress in PlayerPrefs and syncs it to Steam, with a matching Epic Online
 * Services path. Each achievement uses three PlayerPrefs keys built from its enum name: a _finish
 * flag, a _progress count and a _target threshold. Start_OnSteam or Start_OnEpic fills these keys
 * from the platform and writes the targets. Callers then add progress through the
 * SaveAchievement*InPrefs methods, which send the target as a stat once it is reached, or unlock
 * an achievement directly through GainAchievement. A StageChanged notification calls
 * UploadAchievementData, which pushes pending progress in one batch and sets
 * achievementDataUploaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Epic.OnlineServices;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Stats;
using ND;
using PlayEveryWare.EpicOnlineServices;
using Steamworks;
using UnityEngine;
using Newtonsoft.Json;

namespace Solvenex
{
    /// <summary>
    /// Implements Observer so StageChangedSub can call onNotify. It subscribes in Start and
    /// unsubscribes in OnDestroy.
    /// </summary>
    public class AchievementMgr : MonoBehaviour, Observer
    {
        /// <summary>
        /// The Epic achievement helper, obtained in Start_OnEpic. Every Epic method dereferences
        /// it, so they depend on Start_OnEpic having run first.
        /// </summary>
        private EOSAchievementManager _achievementManager;
        /// <summary>
        /// Delegate passed to UnlockAchievementManually. Start_OnEpic attaches
        /// UnlockAchievementCallback with +=, so calling Start_OnEpic twice attaches the handler
        /// twice and logs each unlock twice.
        /// </summary>
        private OnUnlockAchievementsCompleteCallback _unlockAchievementCallback;

        /// <summary>
        /// Set once in Start from the parent DDSystem. When it is true, GainAchievement and both
        /// SaveAchievement*InPrefs methods return without recording anything.
        /// </summary>
        private bool isPvPMode = false;
        /// <summary>
        /// The Steam path clears it when an upload starts and sets it after StoreStats. The Epic
        /// path sets it from the ingest callback. When there is no platform to upload to, it is set
        /// at once.
        /// </summary>
        public bool achievementDataUploaded = false;

        void Start()
        {
            // The parent object must carry a DDSystem. If transform.parent or the component is
            // missing, a null reference is raised here, before the observer is registered.
            DDSystem ddsystem = transform.parent.GetComponent<DDSystem>();
            // A null pvpMgr counts as not PvP.
            if (ddsystem.pvpMgr != null && ddsystem.pvpMgr.getIsPVPMode)
            {
                isPvPMode = true;
            }
            else
            {
                isPvPMode = false;
            }

            // Registers for stage changes so that onNotify can upload progress. OnDestroy removes
            // the registration.
            StageChangedSub.getSingleton().addObserver(this);

            // Each registered platform interface receives the DDSystem to set up its own
            // achievement state. The Steam methods below check this same dictionary for
            // Platform.Steam.
            foreach (var kv in PlatformManager.PlatformInterfaces)
            {
                kv.Value.InitAchievement(ddsystem);
            }
        }
        private void ResetAchievementFinish()
        {
            ResetAchievementFinish_OnSteam();
        }

        /// <summary>
        /// Unlocks an achievement outright, without going through progress. It returns early when
        /// LudeoManager holds a profile string or in PvP. Otherwise only the Steam path runs, and
        /// that path does nothing when Steam is not registered or the achievement is already
        /// flagged finished.
        /// </summary>
        public void GainAchievement(AchievementType achievement)
        {
            // A live LudeoManager with a non-null ProfileString suppresses every platform call.
            // UpdateAchievementProgress and UploadAchievementData use the same guard.
            if (LudeoManager.Instance && LudeoManager.Instance.ProfileString != null)
                return;
            if (isPvPMode)
            {
                return;
            }
            GainAchievement_OnSteam(achievement);
        }

        /// <summary>
        /// Sends a progress value as the achievement's stat. It has no PvP check of its own,
        /// because the SaveAchievement*InPrefs methods that reach it apply that check first.
        /// </summary>
        private void UpdateAchievementProgress(AchievementType achievement, int data)
        {
            if (LudeoManager.Instance && LudeoManager.Instance.ProfileString != null)
                return;
            UpdateAchievementProgress_OnSteam(achievement, data);
        }

        /// <summary>
        /// Accumulates progress. It adds addup_value to the stored _progress and, once the total
        /// reaches _target, sends the target rather than the total. Example for
        /// Rookie_Treasure_Hunter with target 10: stored 8 plus 3 gives 11, and 11 &gt;= 10, so 11
        /// is saved locally and 10 is sent.
        /// </summary>
        public void SaveAchievementDataInPrefs(AchievementType achievement, int addup_value)
        {
            if (isPvPMode)
            {
                return;
            }
            // Zero and negative increments are ignored, so this method can only raise stored
            // progress.
            if (addup_value <= 0)
            {
                return;
            }
            // Unset PlayerPrefs keys read as 0. A _finish value of 1 means the achievement is
            // known to be unlocked, and finished achievements are left untouched.
            int finst_status = PlayerPrefs.GetInt(achievement.ToString() + "_finish", 0);
            if (finst_status == 0)
            {
                int progress = PlayerPrefs.GetInt(achievement.ToString() + "_progress", 0);
                progress += addup_value;
                PlayerPrefs.SetInt(achievement.ToString() + "_progress", progress);
                int target = PlayerPrefs.GetInt(achievement.ToString() + "_target", 0);
                // While the achievement stays unfinished, each later call passes this check again
                // and resends the target, until the finish flag becomes 1.
                if (progress >= target)
                {
                    UpdateAchievementProgress(achievement, target);
                }
            }
        }

        // only use for once time event
        public void SaveAchievementConstInPrefs(AchievementType achievement, int const_value)
        {
            if (isPvPMode)
            {
                return;
            }
            // Unlike SaveAchievementDataInPrefs, the value replaces stored progress instead of
            // adding to it, and zero or negative values are not filtered out. Example for
            // Fearless_of_Death with target 30: a value of 25 is stored and nothing is sent. A
            // later call with 30 overwrites it and sends 30.
            int finst_status = PlayerPrefs.GetInt(achievement.ToString() + "_finish", 0);
            if (finst_status == 0)
            {
                int progress = const_value;
                PlayerPrefs.SetInt(achievement.ToString() + "_progress", progress);
                int target = PlayerPrefs.GetInt(achievement.ToString() + "_target", 0);
                if (progress >= target)
                {
                    UpdateAchievementProgress(achievement, target);
                }
            }
        }

        /// <summary>
        /// Only StageChanged events start an upload. Other event types sent to this observer are
        /// ignored.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.StageChanged)
            {
                UploadAchievementData();
            }
        }

        /// <summary>
        /// Public so a caller can drop the subscription before destruction. OnDestroy calls it as
        /// well.
        /// </summary>
        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        /// <summary>
        /// Entry point for the batch sync. When LudeoManager holds a profile string, it does
        /// nothing, and achievementDataUploaded keeps its previous value. With Steam registered and
        /// SteamManager initialized, it writes all pending progress and then requests fresh stats.
        /// Otherwise it marks the upload as done without sending anything.
        /// </summary>
        public void UploadAchievementData()
        {
            if (LudeoManager.Instance && LudeoManager.Instance.ProfileString != null)
                return;
            if (PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam) && SteamManager.Initialized)
            {
                UploadAchievementData_OnSteam();
                // Asks Steam for the current stats after the store request. The reply arrives
                // later through Steam callbacks.
                SteamUserStats.RequestCurrentStats();
            }
            else
            {
                achievementDataUploaded = true;
            }
        }
        
        #region steam

        /// <summary>
        /// Kept in fields so the callback registrations made in Start_OnSteam stay referenced while
        /// this component exists.
        /// </summary>
        protected Callback<UserStatsStored_t> m_UserStatsStored;
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;
        /// <summary>
        /// Fills PlayerPrefs from Steam, which the other Steam methods need, since they read
        /// _finish and _target. For each AchievementType it copies the unlocked flag into _finish
        /// and the progress stat into _progress, overwriting the local values. It then writes the
        /// fixed _target thresholds. Achievements with no target line keep whatever _target was
        /// stored, which reads as 0 when unset.
        /// </summary>
        public void Start_OnSteam()
        {
            if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
                return;
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
            // The reads below use whatever values Steam holds locally when they run. The reply to
            // this request arrives later through callbacks.
            SteamUserStats.RequestCurrentStats();
            string info = "";
            foreach (AchievementType achi in System.Enum.GetValues(typeof(AchievementType)))
            {
                bool isAchieved = false;
                // The enum name is also the Steam achievement API name, and the stat name is that
                // name plus _progress. Renaming an enum member therefore breaks its match with
                // Steam.
                SteamUserStats.GetAchievement(achi.ToString(), out isAchieved);
                if (isAchieved)
                {
                    PlayerPrefs.SetInt(achi.ToString() + "_finish", 1);
                }
                else
                {
                    PlayerPrefs.SetInt(achi.ToString() + "_finish", 0);
                }

                // A progress stat is read and stored for every achievement, including those that
                // have no target entry.
                int progress = 0;
                SteamUserStats.GetStat(achi.ToString() + "_progress", out progress);
                PlayerPrefs.SetInt(achi.ToString() + "_progress", progress);
                info += achi.ToString() + " is finish :  " + isAchieved.ToString() + "     progress:" +
                        progress.ToString() + "   \n";
            }

            // The targets are fixed here in code and are not read from Steam. They are the
            // thresholds that SaveAchievement*InPrefs compares against and the values it sends
            // once they are reached. Start_OnEpic writes the same table, so a change must be made
            // in both places.
            PlayerPrefs.SetInt(AchievementType.Rookie_Treasure_Hunter.ToString() + "_target", 10);
            PlayerPrefs.SetInt(AchievementType.Senior_Treasure_Hunter.ToString() + "_target", 30);
            PlayerPrefs.SetInt(AchievementType.Professional_Treasure_Hunter.ToString() + "_target", 80);
            PlayerPrefs.SetInt(AchievementType.Master_Treasure_Hunter.ToString() + "_target", 110);
            PlayerPrefs.SetInt(AchievementType.A_Private_Coffer.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Banker.ToString() + "_target", 3000);
            PlayerPrefs.SetInt(AchievementType.Rescue_Expert.ToString() + "_target", 50);
            PlayerPrefs.SetInt(AchievementType.I_ll_Come_Back.ToString() + "_target", 5);
            PlayerPrefs.SetInt(AchievementType.Fearless_of_Death.ToString() + "_target", 30);
            PlayerPrefs.SetInt(AchievementType.Smell_of_Treasure.ToString() + "_target", 30);
            PlayerPrefs.SetInt(AchievementType.Cornucopia.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Purification_of_Evil.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Embodiment_of_Justice.ToString() + "_target", 1000);
            PlayerPrefs.SetInt(AchievementType.Potion_Addict.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Blood_Oath.ToString() + "_target", 5);
            PlayerPrefs.SetInt(AchievementType.Gambler.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Soul_Reaper.ToString() + "_target", 3000);
            PlayerPrefs.SetInt(AchievementType.Too_Darn_Hot.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Give_Me_A_Coat.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Poisonous.ToString() + "_target", 100);
            PlayerPrefs.SetInt(AchievementType.Warrior.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Guardian.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Lancer.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Rifleman.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Magician.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Assassin.ToString() + "_target", 500);
            PlayerPrefs.SetInt(AchievementType.Ranger.ToString() + "_target", 500);
        }

        private void ResetAchievementFinish_OnSteam()
        {
            string info = "";
            foreach (AchievementType achi in System.Enum.GetValues(typeof(AchievementType)))
            {
                bool isAchieved = false;
                SteamUserStats.GetAchievement(achi.ToString(), out isAchieved);
                if (isAchieved)
                {
                    PlayerPrefs.SetInt(achi.ToString() + "_finish", 1);
                }
                else
                {
                    PlayerPrefs.SetInt(achi.ToString() + "_finish", 0);
                }

                info += achi.ToString() + " is finish :  " + isAchieved.ToString() + "  \n";
            }

            Debug.Log(info);
        }
        /// <summary>
        /// Sets the achievement on Steam and stores it at once, unless the local _finish flag
        /// already says it is done. The local flag is not set here. It becomes 1 when
        /// OnUserAchievementStored reports full progress, or when Start_OnSteam reloads the state
        /// from Steam.
        /// </summary>
        private void GainAchievement_OnSteam(AchievementType achievement)
        {
            if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
                return;
            int finst_status = PlayerPrefs.GetInt(achievement.ToString() + "_finish", 0);
            if (finst_status == 0)
            {
                SteamUserStats.SetAchievement(achievement.ToString());
                SteamUserStats.StoreStats();
            }
        }
        /// <summary>
        /// Writes the locally accumulated _progress of each unfinished achievement to its Steam
        /// stat, then sends them all with one StoreStats. Example: an unfinished Banker at 1200
        /// sets its stat to 1200. Finished achievements and zero progress are skipped, so this loop
        /// never writes a zero over a Steam stat.
        /// </summary>
        private void UploadAchievementData_OnSteam()
        {
            // Both exits below set the flag back to true.
            achievementDataUploaded = false;
            if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
            {
                achievementDataUploaded = true;
                return;
            }
            foreach (AchievementType achi in System.Enum.GetValues(typeof(AchievementType)))
            {
                int finst_status = PlayerPrefs.GetInt(achi.ToString() + "_finish", 0);
                if (finst_status == 0)
                {
                    int progress = PlayerPrefs.GetInt(achi.ToString() + "_progress", 0);
                    if (progress != 0)
                    {
                        SteamUserStats.SetStat(achi.ToString() + "_progress", progress);
                    }
                }
            }

            // One store request covers the whole batch. Its result arrives in OnUserStatsStored.
            SteamUserStats.StoreStats();
            achievementDataUploaded = true;
        }
        /// <summary>
        /// Sends one stat value and stores it immediately. It is skipped when Steam is not
        /// registered or the achievement is flagged finished. The SaveAchievement*InPrefs methods
        /// pass the target as data, so Steam receives the threshold rather than any overshoot.
        /// </summary>
        private void UpdateAchievementProgress_OnSteam(AchievementType achievement, int data)
        {
            if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
                return;
            int finst_status = PlayerPrefs.GetInt(achievement.ToString() + "_finish", 0);
            if (finst_status == 0)
            {
                Debug.Log("try to update achievement stats : " + achievement.ToString() + "   progress : " + data.ToString());
                SteamUserStats.SetStat(achievement.ToString() + "_progress", data);
                SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// Handles the UserStatsStored_t result of StoreStats. It only logs failures and changes no
        /// local state. Unfinished progress stays in PlayerPrefs, and the next upload sends it
        /// again.
        /// </summary>
        private void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            if ((Steamworks.EResult.k_EResultOK) != pCallback.m_eResult)
            {
                Debug.Log("update achievement progress failed.");
            }
        }

        /// <summary>
        /// Marks the achievement finished locally when Steam reports its current progress equal to
        /// its maximum. m_rgchAchievementName is the same enum-derived name used in the PlayerPrefs
        /// keys.
        /// </summary>
        private void OnUserAchievementStored(UserAchievementStored_t pCallback)
        {
            if (pCallback.m_nCurProgress == pCallback.m_nMaxProgress)
            {
                PlayerPrefs.SetInt(pCallback.m_rgchAchievementName + "_finish", 1);
                Debug.LogError("finish achievement : " + pCallback.m_rgchAchievementName);
            }
        }
        #endregion
        #region epic
        /// <summary>
        /// The Epic counterpart of Start_OnSteam. It gets the EOS achievement manager and attaches
        /// the unlock logger. Only with a Connect login does it rebuild _finish from the cached
        /// player achievements and _progress from the cached stats, then write the same target
        /// table. Without a Connect login, PlayerPrefs is left unchanged.
        /// </summary>
        public void Start_OnEpic()
        {
            _achievementManager =
                EOSManager.Instance.GetOrCreateManager<EOSAchievementManager>();
            _unlockAchievementCallback += UnlockAchievementCallback;

            if (EOSManager.Instance.HasLoggedInWithConnect())
            {
                Dictionary<string, PlayerAchievement> playerAchivements_map = new Dictionary<string, PlayerAchievement>();
                foreach (var achievement in _achievementManager.EnumerateCachedPlayerAchievement(
                             EOSManager.Instance.GetProductUserId()))
                {
                    // Keyed by achievement id so each enum name can be looked up. Dictionary.Add
                    // throws if the cache yields the same id twice.
                    playerAchivements_map.Add(achievement.AchievementId.ToString(), achievement);
                }

                String info = "";
                foreach (AchievementType achi in System.Enum.GetValues(typeof(AchievementType)))
                {
                    bool isAchieved = false;
                    if (playerAchivements_map.ContainsKey(achi.ToString()))
                    {
                        // EOS progress is a fraction, so a value of 1.0 or more counts as
                        // unlocked. An id missing from the cache counts as not achieved.
                        isAchieved = (playerAchivements_map[achi.ToString()].Progress >= 1.0);
                    }

                    if (isAchieved)
                    {
                        PlayerPrefs.SetInt(achi.ToString() + "_finish", 1);
                    }
                    else
                    {
                        PlayerPrefs.SetInt(achi.ToString() + "_finish", 0);
                    }

                    var stats = _achievementManager.ProductUserIdToStatsCache[EOSManager.Instance.GetProductUserId()];
                    int progress = 0;
                    // A linear scan for the stat named after the enum plus _progress. When none
                    // matches, _progress in PlayerPrefs keeps its old value, while the logged
                    // progress stays 0.
                    foreach (var stat in stats)
                    {
                        if (stat.Name == (Utf8String)(achi.ToString() + "_progress"))
                        {
                            progress = stat.Value;
                            PlayerPrefs.SetInt(achi.ToString() + "_progress", stat.Value);
                            break;
                        }
                    }

                    info += achi.ToString() + " is finish :  " + isAchieved.ToString() + "     progress:" +
                            progress.ToString() + "   \n";
                }
                // Same fixed thresholds as in Start_OnSteam. Keep the two tables in step.
                PlayerPrefs.SetInt(AchievementType.Rookie_Treasure_Hunter.ToString() + "_target", 10);
                PlayerPrefs.SetInt(AchievementType.Senior_Treasure_Hunter.ToString() + "_target", 30);
                PlayerPrefs.SetInt(AchievementType.Professional_Treasure_Hunter.ToString() + "_target", 80);
                PlayerPrefs.SetInt(AchievementType.Master_Treasure_Hunter.ToString() + "_target", 110);
                PlayerPrefs.SetInt(AchievementType.A_Private_Coffer.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Banker.ToString() + "_target", 3000);
                PlayerPrefs.SetInt(AchievementType.Rescue_Expert.ToString() + "_target", 50);
                PlayerPrefs.SetInt(AchievementType.I_ll_Come_Back.ToString() + "_target", 5);
                PlayerPrefs.SetInt(AchievementType.Fearless_of_Death.ToString() + "_target", 30);
                PlayerPrefs.SetInt(AchievementType.Smell_of_Treasure.ToString() + "_target", 30);
                PlayerPrefs.SetInt(AchievementType.Cornucopia.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Purification_of_Evil.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Embodiment_of_Justice.ToString() + "_target", 1000);
                PlayerPrefs.SetInt(AchievementType.Potion_Addict.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Blood_Oath.ToString() + "_target", 5);
                PlayerPrefs.SetInt(AchievementType.Gambler.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Soul_Reaper.ToString() + "_target", 3000);
                PlayerPrefs.SetInt(AchievementType.Too_Darn_Hot.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Give_Me_A_Coat.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Poisonous.ToString() + "_target", 100);
                PlayerPrefs.SetInt(AchievementType.Warrior.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Guardian.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Lancer.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Rifleman.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Magician.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Assassin.ToString() + "_target", 500);
                PlayerPrefs.SetInt(AchievementType.Ranger.ToString() + "_target", 500);
            }
        }

        /// <summary>
        /// Epic unlock. It sets the local _finish flag to 1 before asking EOS to unlock, so
        /// repeated calls send only one unlock request. UnlockAchievementCallback only logs the
        /// outcome. It needs a Connect login and a manager created by Start_OnEpic.
        /// </summary>
        private void GainAchievement_OnEpic(AchievementType achievement)
        {
            if (!EOSManager.Instance.HasLoggedInWithConnect())
            {
                return;
            }

            if (PlayerPrefs.GetInt(achievement + "_finish", 0) == 0)
            {
                Debug.Log("EOS Product User ID: " + EOSManager.Instance.GetProductUserId());
                Debug.Log("EOS Achievement ID: " + achievement);
                PlayerPrefs.SetInt(achievement + "_finish", 1);
                _achievementManager.UnlockAchievementManually(achievement.ToString(), _unlockAchievementCallback);
            }
        }

        /// <summary>
        /// Unlike the Steam path, the Epic batch sync decides completion locally. An unfinished
        /// achievement whose progress reaches a nonzero target is unlocked directly, and any other
        /// unfinished one with nonzero progress is queued for stat ingestion. Example with target
        /// 10: progress 12 unlocks, 4 queues a _progress value of 4, and 0 is skipped. Achievements
        /// whose target reads 0 can only be queued.
        /// </summary>
        private void UploadAchievementData_OnEpic()
        {
            achievementDataUploaded = false;
            if (!EOSManager.Instance.HasLoggedInWithConnect())
            {
                achievementDataUploaded = true;
                return;
            }

            List<Tuple<string, int>> dataToIngest = new List<Tuple<string, int>>();

            foreach (AchievementType achi in System.Enum.GetValues(typeof(AchievementType)))
            {
                if (PlayerPrefs.GetInt(achi.ToString() + "_finish", 0) == 0)
                {
                    int progress = PlayerPrefs.GetInt(achi.ToString() + "_progress", 0);
                    int target = PlayerPrefs.GetInt(achi.ToString() + "_target", 0);
                    if (target != 0 && progress >= target)
                    {
                        GainAchievement_OnEpic(achi);
                    }
                    else if (progress != 0)
                    {
                        dataToIngest.Add(new Tuple<string, int>((achi.ToString() + "_progress"), progress));
                    }
                }
            }

            // With nothing queued, no ingest callback would ever fire, so the flag is set here
            // instead.
            if (dataToIngest.Count == 0)
            {
                achievementDataUploaded = true;
                return;
            }

            // achievementDataUploaded stays false until IngestStatCallback runs.
            _achievementManager.IngestStat(dataToIngest, IngestStatCallback);
        }

        /// <summary>
        /// Marks the Epic upload as finished whatever the result code, and refreshes the manager's
        /// cached data. Then, when ClientData is a collection of name and value tuples, it reads
        /// each stat back and sets a finish flag for entries whose stored value equals the value
        /// sent.
        /// </summary>
        private void IngestStatCallback(ref IngestStatCompleteCallbackInfo data)
        {
            achievementDataUploaded = true;
            StatsInterface statsInterface = EOSManager.Instance.GetEOSPlatformInterface().GetStatsInterface();
            ProductUserId localUserProductIdHandle = EOSManager.Instance.GetProductUserId();
            _achievementManager.RefreshData();
            ICollection<Tuple<string, int>> dataIngested = data.ClientData as ICollection<Tuple<string, int>>;
            if (dataIngested == null)
            {
                Debug.LogFormat("Stat ingest result: {0}", data.ResultCode.ToString());
                return;
            }

            foreach (var entry in dataIngested)
            {
                var copyStatOptions = new CopyStatByNameOptions()
                {
                    TargetUserId = localUserProductIdHandle,
                    Name = (Utf8String)entry.Item1,
                };
                Stat? info = null;
                // The HasValue check below skips entries for which no stat is returned.
                statsInterface.CopyStatByName(ref copyStatOptions, out info);
                if (info.HasValue && entry.Item2 == info.Value.Value)
                {
                    PlayerPrefs.SetInt(entry.Item1 + "_finish", 1);
                    Debug.Log("finish achievement : " + entry.Item1);
                }
            }
        }

        /// <summary>
        /// Ingests a single progress stat for an unfinished achievement, with the ingest overload
        /// of OnUserAchievementStored as the completion handler. It needs a Connect login.
        /// </summary>
        private void UpdateAchievementProgress_OnEpic(AchievementType achievement, int data)
        {
            if (!EOSManager.Instance.HasLoggedInWithConnect())
            {
                return;
            }

            int finst_status = PlayerPrefs.GetInt(achievement.ToString() + "_finish", 0);
            if (finst_status == 0)
            {
                Debug.LogError("try to update achievement stats : " + achievement + "   progress : " + data);
                _achievementManager.IngestStat(new List<Tuple<string, int>>()
                    { new Tuple<string, int>(achievement.ToString() + "_progress", data) },
                    OnUserAchievementStored);
            }
        }

        /// <summary>
        /// Logs only. It neither sets nor clears any _finish flag.
        /// </summary>
        private void UnlockAchievementCallback(ref OnUnlockAchievementsCompleteCallbackInfo data)
        {
            Debug.LogFormat("EOS Num Achievements Unlocked: {0}", data.AchievementsCount);
            Debug.LogFormat("EOS Achievement ResultCode: {0}", data.GetResultCode());
        }

        /// <summary>
        /// Does the same read-back as IngestStatCallback, but logs the result code first and leaves
        /// achievementDataUploaded unchanged.
        /// </summary>
        private void OnUserAchievementStored(ref IngestStatCompleteCallbackInfo data)
        {
            Debug.LogFormat("Stat ingest result: {0}", data.ResultCode.ToString());
            StatsInterface statsInterface = EOSManager.Instance.GetEOSPlatformInterface().GetStatsInterface();
            ProductUserId localUserProductIdHandle = EOSManager.Instance.GetProductUserId();
            _achievementManager.RefreshData();
            ICollection<Tuple<string, int>> dataIngested = data.ClientData as ICollection<Tuple<string, int>>;
            if (dataIngested == null)
            {
                Debug.LogFormat("Stat ingest result: {0}", data.ResultCode.ToString());
                return;
            }

            foreach (var entry in dataIngested)
            {
                var copyStatOptions = new CopyStatByNameOptions()
                {
                    TargetUserId = localUserProductIdHandle,
                    Name = (Utf8String)entry.Item1,
                };
                Stat? info = null;
                statsInterface.CopyStatByName(ref copyStatOptions, out info);
                if (info.HasValue && entry.Item2 == info.Value.Value)
                {
                    PlayerPrefs.SetInt(entry.Item1 + "_finish", 1);
                    Debug.Log("finish achievement : " + entry.Item1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds type_2_id from scratch. Clear runs first because Dictionary.Add throws on a key
        /// that is already present, which keeps repeated calls valid. Each listed AchievementType
        /// maps to a fixed number from 1 to 98, and members not listed get no entry.
        /// </summary>
        private void initType2ID()
        {
            if (type_2_id == null)
            {
                type_2_id = new Dictionary<AchievementType, int>();
            }

            type_2_id.Clear();
            type_2_id.Add(AchievementType.Lost_in_The_Castle, 1);
            type_2_id.Add(AchievementType.Warrior, 2);
            type_2_id.Add(AchievementType.Guardian, 3);
            type_2_id.Add(AchievementType.Lancer, 4);
            type_2_id.Add(AchievementType.Magician, 5);
            type_2_id.Add(AchievementType.Rifleman, 6);
            type_2_id.Add(AchievementType.Assassin, 7);
            type_2_id.Add(AchievementType.Ranger, 8);
            type_2_id.Add(AchievementType.King_Slayer, 9);
            type_2_id.Add(AchievementType.Spider_Killer, 10);
            type_2_id.Add(AchievementType.The_Conquerer_of_Death, 11);
            type_2_id.Add(AchievementType.Nightmare_Crasher, 12);
            type_2_id.Add(AchievementType.The_Regicides, 13);
            type_2_id.Add(AchievementType.The_Secret_Chamber, 14);
            type_2_id.Add(AchievementType.Rookie_Treasure_Hunter, 15);
            type_2_id.Add(AchievementType.Senior_Treasure_Hunter, 16);
            type_2_id.Add(AchievementType.Professional_Treasure_Hunter, 17);
            type_2_id.Add(AchievementType.Master_Treasure_Hunter, 18);
            type_2_id.Add(AchievementType.Blacksmith_s_Gratitude, 19);
            type_2_id.Add(AchievementType.Thief_s_Gratitude, 20);
            type_2_id.Add(AchievementType.Pharmacist_s_Gratitude, 21);
            type_2_id.Add(AchievementType.See_me_fly, 22);
            type_2_id.Add(AchievementType.Siege, 23);
            type_2_id.Add(AchievementType.Grume_EVERYWHERE, 24);
            type_2_id.Add(AchievementType.Beware_of_sharks, 25);
            type_2_id.Add(AchievementType.Gardener, 26);
            type_2_id.Add(AchievementType.Crisis_of_Dinosaur, 27);
            type_2_id.Add(AchievementType.Full_Moon, 28);
            type_2_id.Add(AchievementType.Raise_Dead, 29);
            type_2_id.Add(AchievementType.Life_or_Death, 30);
            type_2_id.Add(AchievementType.Ghost_Servant, 31);
            type_2_id.Add(AchievementType.Ghost_Guardian, 32);
            type_2_id.Add(AchievementType.A_Little_Cute, 33);
            type_2_id.Add(AchievementType.Skull_Servants, 34);
            type_2_id.Add(AchievementType.Eroded, 35);
            type_2_id.Add(AchievementType.One_More_Drink, 36);
            type_2_id.Add(AchievementType.Incendiary, 37);
            type_2_id.Add(AchievementType.Give_Me_the_Money_Back, 38);
            type_2_id.Add(AchievementType.Lucky_Angel, 39);
            type_2_id.Add(AchievementType.Answer_the_Call_of_Nature, 40);
            type_2_id.Add(AchievementType.Gigantism, 41);
            type_2_id.Add(AchievementType.Dwarfism, 42);
            type_2_id.Add(AchievementType.Pitch_Dark, 43);
            type_2_id.Add(AchievementType.Fart_Knight_Rises, 44);
            type_2_id.Add(AchievementType.Pray, 45);
            type_2_id.Add(AchievementType.Rescue_Expert, 46);
            type_2_id.Add(AchievementType.I_ll_Come_Back, 47);
            type_2_id.Add(AchievementType.Fearless_of_Death, 48);
            type_2_id.Add(AchievementType.Smell_of_Treasure, 49);
            type_2_id.Add(AchievementType.Cornucopia, 50);
            type_2_id.Add(AchievementType.Purification_of_Evil, 51);
            type_2_id.Add(AchievementType.Embodiment_of_Justice, 52);
            type_2_id.Add(AchievementType.A_Private_Coffer, 53);
            type_2_id.Add(AchievementType.Banker, 54);
            type_2_id.Add(AchievementType.Potion_Addict, 55);
            type_2_id.Add(AchievementType.Blood_Oath, 56);
            type_2_id.Add(AchievementType.Gambler, 57);
            type_2_id.Add(AchievementType.Soul_Reaper, 58);
            type_2_id.Add(AchievementType.Too_Darn_Hot, 59);
            type_2_id.Add(AchievementType.Give_Me_A_Coat, 60);
            type_2_id.Add(AchievementType.Poisonous, 61);
            type_2_id.Add(AchievementType.Its_time_for_dinner, 62);
            type_2_id.Add(AchievementType.Blaster, 63);
            type_2_id.Add(AchievementType.Armed_and_dangerous, 64);
            type_2_id.Add(AchievementType.Royal_treasury, 65);
            type_2_id.Add(AchievementType.Biologist, 66);
            type_2_id.Add(AchievementType.The_Terminator, 67);
            type_2_id.Add(AchievementType.Collector, 68);
            type_2_id.Add(AchievementType.Master_of_spirits, 69);
            type_2_id.Add(AchievementType.Another_me_in_the_mirror, 70);
            type_2_id.Add(AchievementType.Do_you_see_my_little_dino, 71);
            type_2_id.Add(AchievementType.It_eat_up_all_of_my_meat, 72);
            type_2_id.Add(AchievementType.Silver_Conquerer, 73);
            type_2_id.Add(AchievementType.Victory_over_self, 74);
            type_2_id.Add(AchievementType.Uncover_inside_story, 75);
            type_2_id.Add(AchievementType.Dragon_Slayer, 76);
            type_2_id.Add(AchievementType.Leader_of_the_fools, 77);
            type_2_id.Add(AchievementType.As_firm_as_a_rock, 78);
            type_2_id.Add(AchievementType.Asura, 79);
            type_2_id.Add(AchievementType.Cursed_kanata, 80);
            type_2_id.Add(AchievementType.Ghost_from_the_east, 81);
            type_2_id.Add(AchievementType.Fish_Guard, 82);
            type_2_id.Add(AchievementType.Wood_Knight, 83);
            type_2_id.Add(AchievementType.Red_Dragon, 84);
            type_2_id.Add(AchievementType.FishPrincess, 85);
            type_2_id.Add(AchievementType.IceCyclops, 86);
            type_2_id.Add(AchievementType.RockReal, 87);
            type_2_id.Add(AchievementType.Samurai_Asura, 88);
            type_2_id.Add(AchievementType.PigKing, 89);
            type_2_id.Add(AchievementType.PigKingRed, 90);
            type_2_id.Add(AchievementType.RuinKing, 91);
            type_2_id.Add(AchievementType.Lilith, 92);
            type_2_id.Add(AchievementType.God, 93);
            type_2_id.Add(AchievementType.IceElement, 94);
            type_2_id.Add(AchievementType.Rollingmon, 95);
            type_2_id.Add(AchievementType.FireHoof, 96);
            type_2_id.Add(AchievementType.Goblinzilla, 97);
            type_2_id.Add(AchievementType.Hideyoshi, 98);
        }
        private Dictionary<AchievementType, int> type_2_id = new Dictionary<AchievementType, int>();
    }
}
