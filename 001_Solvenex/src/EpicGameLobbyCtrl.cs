/*
 * Adapts the shared lobby controller to Epic Online Services by overriding its platform queries:
 * login and network state, DLC ownership, identity strings, nickname, friend invites and language.
 * Most getters query EOSManager.Instance afresh on each read instead of caching, and several fall
 * back to fixed values ("dummy", English, an empty country) in the editor or when no Connect login
 * exists. Reading OfflineMode can itself switch the EOS platform to Disabled, which changes what
 * Initialized reports, so the order in which callers read these properties matters.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Friends;
using Epic.OnlineServices.Platform;
using DrareRix;
using ND;
using Photon.Pun;
using PlayEveryWare.EpicOnlineServices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solvenex
{
    public class EpicGameLobbyCtrl : NetworkGameLobbyCtrl
    {
        /// <summary>
        /// Returned by NickName once a Connect login exists; it stays empty until something assigns
        /// it.
        /// </summary>
        public static string DisplayName = string.Empty;

        /// <summary>
        /// Runs the base setup first, so identity, seed and Photon nickname are set before the
        /// player is tagged with the Epic platform.
        /// </summary>
        public override void InitPlayerData()
        {
            base.InitPlayerData();
            PunGameLobbyCtrl.SetPlayerInfo_Platform(ND.Platform.Epic);
        }

        /// <summary>
        /// True when the network is Disabled, or when it is Offline but a Connect login already
        /// exists; any other status, such as Online, reports false.
        /// </summary>
        public override bool Initialized
        {
            get
            {
                var platform = EOSManager.Instance.GetEOSPlatformInterface();
                bool status = ((platform.GetNetworkStatus() == NetworkStatus.Disabled || (platform.GetNetworkStatus() == NetworkStatus.Offline && EOSManager.Instance.HasLoggedInWithConnect())));

                return status;
            }
        }

        /// <summary>
        /// Has a side effect: if the product user is not LoggedIn through Connect, the platform's
        /// network status is forced to Disabled before it is read, so a missing login always yields
        /// true here and also makes Initialized true afterwards.
        /// </summary>
        public override bool OfflineMode
        {
            get
            {
                var platform = EOSManager.Instance.GetEOSPlatformInterface();
                if (EOSManager.Instance.GetEOSPlatformInterface().GetConnectInterface().GetLoginStatus(EOSManager.Instance.GetProductUserId()) != LoginStatus.LoggedIn)
                {
                    platform.SetNetworkStatus(NetworkStatus.Disabled);
                }

                bool is_offline_mode = (platform.GetNetworkStatus() == NetworkStatus.Disabled);

                return is_offline_mode;
            }
        }

        /// <summary>
        /// Delegates to the EOS store manager, created on first use, for an ownership check on a
        /// single entitlement id.
        /// </summary>
        public override bool IsCanPlayDLC
        {
            get
            {
                var eosStoreManager = EOSManager.Instance.GetOrCreateManager<EOSStoreManager>();

                return eosStoreManager.IsDLCOwned("YOUR_ENTITLEMENT_ID");
            }
        }

        // callback

        public override void CallBackRegister()
        {
        }

        public override void CallBackUnRegister()
        {
        }

        // id name
        public override string UniqueId
        {
            // The result is also written to m_unique_id, so the base field tracks the last value
            // read.
            get
            {
                if (Application.isEditor)
                {
                    m_unique_id = "dummy";
                }
                else if (PlayEveryWare.EpicOnlineServices.EOSManager.Instance.HasLoggedInWithConnect())
                {
                    m_unique_id = PlayEveryWare.EpicOnlineServices.EOSManager.Instance.GetProductUserId().ToString();
                }
                else
                {
                    m_unique_id = "dummy";
                }

                return m_unique_id;
            }
        }

        /// <summary>
        /// Uses the local user id rather than the product user id, and writes it into m_unique_id,
        /// the same field UniqueId fills, leaving m_player_id unchanged.
        /// </summary>
        public override string PlayerId
        {
            get
            {
                if (Application.isEditor)
                {
                    m_unique_id = "dummy";
                }
                else
                {
                    m_unique_id = PlayEveryWare.EpicOnlineServices.EOSManager.Instance.GetLocalUserId().ToString();
                }

                return m_unique_id;
            }
        }

        /// <summary>
        /// The base call does nothing, so the friend request goes only through the Epic entry of
        /// PlatformManager.PlatformInterfaces.
        /// </summary>
        public override void SendAddFriendInvite(string unique_id)
        {
            base.SendAddFriendInvite(unique_id);
            PlatformManager.PlatformInterfaces[ND.Platform.Epic].AddFriend(unique_id);
        }

        /// <summary>
        /// Every id is accepted on this platform.
        /// </summary>
        public override bool IsLegalUniqueId(string id)
        {
            return true;
        }

        public override string NickName
        {
            get
            {
                // Without a Connect login the base name "Player" is returned instead of
                // DisplayName.
                if (!PlayEveryWare.EpicOnlineServices.EOSManager.Instance.HasLoggedInWithConnect())
                {
                    return base.NickName;
                }

                return DisplayName;
            }
        }

        public override GameLanguage GetPlatformGameSettingLanguage()
        {
            return GameLanguage.English;
        }

        // global
        public override GameLanguage GetPlatformLanguage()
        {
            GameLanguage game_language = GameLanguage.English;

            return game_language;
        }

        /// <summary>
        /// Maps a locale code to a game language, e.g. "es_MX" gives Spanish, "zh_TW" gives
        /// SimplifiedChinese and an unlisted code such as "fr_FR" falls to English; the initial
        /// value is overwritten by every branch.
        /// </summary>
        public GameLanguage GetLanguageByString(string language_str)
        {
            GameLanguage game_language = GameLanguage.SimplifiedChinese;
            switch (language_str)
            {
                case "zh_CN":
                    game_language = GameLanguage.SimplifiedChinese;
                    break;
                case "en_US":
                case "en_GB":
                    game_language = GameLanguage.English;
                    break;
                case "zh_TW":
                    game_language = GameLanguage.SimplifiedChinese;
                    break;
                case "es_ES":
                case "es_MX":
                    game_language = GameLanguage.Spanish;
                    break;
                case "ru_RU":
                    game_language = GameLanguage.Russian;
                    break;
                case "ja_JP":
                    game_language = GameLanguage.Japanese;
                    break;
                case "de_DE":
                    game_language = GameLanguage.German;
                    break;
                default:
                    game_language = GameLanguage.English;
                    break;
            }

            Debug.LogWarning("Language " + language_str + " " + game_language);
            return game_language;
        }

        // country
        public override string GetIPCountry()
        {
            return "";
        }

        /// <summary>
        /// Unity calls this when the component is disabled or destroyed, which stops voice
        /// recording through LeaveLobby.
        /// </summary>
        private void OnDisable()
        {
            LeaveLobby();
            CallBackUnRegister();
        }
    }
}
