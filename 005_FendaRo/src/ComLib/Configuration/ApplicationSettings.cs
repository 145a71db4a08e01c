/*
 * Serializable holder of app-wide values such as the persistent data path, token, timeouts and an
 * image capacity limit.
 */
using System;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class ApplicationSettings
    {
        public string ApplicationPersistentDataPath;
        public string AppToken;
        public int ConnectionTimeout;
        public int DisconnectTimeout;
        public int InactivityTimeout;
        public int MaxImageCapacity;
    }
}
