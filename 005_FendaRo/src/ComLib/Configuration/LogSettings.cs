/*
 * Serializable log options: a file path, retention days and two integer codes.
 */
using System;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class LogSettings
    {
        public string LogFilePath;
        public int SaveLogsForXDays;
        public int LogLevel;
        public int ManageLogsBy;
    }
}
