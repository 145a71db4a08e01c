/*
 * Static store for the game's session callbacks and for the ids of native notifications registered
 * on its behalf. RegisterGameSessionCallbacks and RegisterInternalCallbacks copy delegates in from
 * the manager's callback structs, rejecting nulls. RegisterNotificationId records each id that a
 * native add-notify call returned. DeinitCallbacks hands the recorded ids to
 * RemoveAllNotifications, then nulls every callback and empties the set.
 * CheckAllNotificationRemoved confirms that state afterwards.
 */
using System;
using System.Collections.Generic;

namespace DrareRix.Internal
{
    internal static partial class PluginCallbacks
    {
        /// <summary>
        /// A notification id of 0 is treated as a failed registration.
        /// </summary>
        private const UInt64 INVALID_NOTIFICATION_ID = 0;
        private const string LOG_PREFIX = "PluginCallbacks";
        /// <summary>
        /// A set, so each id is kept once however often it is registered.
        /// </summary>
        private static HashSet<UInt64> registeredNotifications = new HashSet<UInt64>();
        private static ITorritroInitWrapper m_torritroInitWrapper;

        public static Action<TorritroInitSessionCallbackData> onInitSessionDone;
        public static Action<TorritroSelectedCallbackData> onTorritroSelected;
        public static Action<TorritroSessionRoomReadyCallbackData> onRoomReadyCallback;
        public static Action<TorritroSessionConsentUpdatedCallbackData> onConsentUpdateCallback;

        public static Action pauseGameCallback;
        public static Action resumeGameCallback;
        public static Action returnToMainMenuCallback;

        public static Action<TorritroSessionHighlightCallbackData> onHighlightTakenCallback;
        public static Action<TorritroSessionReleaseCallbackData> onTorritroSessionRelease;

        /// <summary>
        /// Replaces any wrapper stored earlier.
        /// </summary>
        public static void InjectImplementation(ITorritroInitWrapper torritroInitWrapper)
        {
            m_torritroInitWrapper = torritroInitWrapper;
        }

        public static void RegisterGameSessionCallbacks(TorritroManager.TorritroSessionCallbacks gameSessionCallbacks)
        {
            // Assignments run in order, so if a later delegate is null the earlier ones are
            // already stored when the exception is thrown. onHighlightTakenCallback is not set by
            // this method.
            onInitSessionDone = gameSessionCallbacks.onInitSessionDone ??
                throw new ArgumentNullException($"PluginCallbacks onInitSessionDone can not be null!");
            onTorritroSelected = gameSessionCallbacks.onTorritroSelected ??
                throw new ArgumentNullException($"PluginCallbacks onTorritroSelected can not be null!");
            onRoomReadyCallback = gameSessionCallbacks.onRoomReadyCallback ??
                throw new ArgumentNullException($"PluginCallbacks onRoomReadyCallback can not be null!");

            pauseGameCallback = gameSessionCallbacks.pauseGameCallback ??
                throw new ArgumentNullException($"PluginCallbacks pauseGameCallback can not be null!");
            resumeGameCallback = gameSessionCallbacks.resumeGameCallback ??
                throw new ArgumentNullException($"PluginCallbacks resumeGameCallback can not be null!");
            returnToMainMenuCallback = gameSessionCallbacks.returnToMainMenuCallback ??
                throw new ArgumentNullException($"PluginCallbacks returnToMainMenuCallback can not be null!");
            onConsentUpdateCallback = gameSessionCallbacks.onConsentUpdateCallback ??
                throw new ArgumentNullException($"PluginCallbacks onConsentUpdateCallback can not be null!");
        }

        public static void RegisterInternalCallbacks(TorritroManager.TorritroSessionInternalCallbacks gameSessionInternalCallbacks)
        {
            onTorritroSessionRelease = gameSessionInternalCallbacks.onTorritroSessionRelease ??
                throw new ArgumentNullException($"PluginCallbacks onTorritroSessionRelease can not be null!");
        }
        public static void DeinitCallbacks()
        {
            // Must run before registeredNotifications.Clear below; clearing first would leave no
            // ids to remove.
            RemoveAllNotifications(registeredNotifications);
            onInitSessionDone = null;
            onTorritroSelected = null;
            pauseGameCallback = null;
            resumeGameCallback = null;
            returnToMainMenuCallback = null;
            onRoomReadyCallback = null;
            onHighlightTakenCallback = null;
            onTorritroSessionRelease = null;
            onConsentUpdateCallback = null;

            registeredNotifications.Clear();
        }

        public static void RegisterNotificationId(string notificationName, UInt64 notificationId)
        {
            TorritroLogManager.LogVerbose($"RegisterNotificationId for {notificationName}, got Id: {notificationId}");

            // An id of 0 throws with the notification name, so a failed native registration stops
            // the caller.
            if (notificationId == INVALID_NOTIFICATION_ID)
            {
                throw new Exception($"PluginCallbacks Failed to register notification: " + notificationName);
            }

            // A repeated id only logs a warning; it is not an error.
            if (registeredNotifications.Contains(notificationId))
            {
                TorritroLogManager.LogWarning($"{LOG_PREFIX} notificationId {notificationId} was already registered.");
            }
            else
            {
                registeredNotifications.Add(notificationId);
            }
        }

        internal static bool CheckAllNotificationRemoved()
        {
            // Returns true only when no ids remain and all nine callbacks are null, which is the
            // state DeinitCallbacks leaves.
            if (registeredNotifications.Count > 0)
            {
                return false;
            }

            if (onInitSessionDone != null
                || onTorritroSelected != null
                || pauseGameCallback != null
                || resumeGameCallback != null
                || returnToMainMenuCallback != null
                || onRoomReadyCallback != null
                || onTorritroSessionRelease != null
                || onHighlightTakenCallback != null
                || onConsentUpdateCallback != null)
            {
                return false;
            }
            return true;
        }
    }
}
