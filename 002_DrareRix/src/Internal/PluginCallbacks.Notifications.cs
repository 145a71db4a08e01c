using System;
using System.Collections.Generic;

namespace DrareRix.Internal
{
    internal static partial class PluginCallbacks
    {
        /// <summary>
        /// Removes every given registration from the native side. Skipped when no init wrapper was
        /// injected yet; the caller clears the set afterwards.
        /// </summary>
        public static void RemoveAllNotifications(HashSet<UInt64> notificationIds)
        {
            if (m_torritroInitWrapper == null)
            {
                return;
            }

            foreach (var notificationId in notificationIds)
            {
                m_torritroInitWrapper.RemoveNotification(notificationId);
            }
        }
    }
}
