/*
 * Serializable network options: pipe names, connection timing and retry limits, plus retry counts,
 * backoff delays and timeouts for video and status uploads.
 */
using System;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class NetworkSettings
    {
        // Named Pipes Configuration
        public string MessagePipeName;
        public string ImagePipeName;
        /// <summary>
        /// A field of the same name is also carried by VideoConfigUpdatePayload.
        /// </summary>
        public string ApiUpdateUploadUrl;
        public int PipeConnectionTimeout;
        public int WaitBetweenConnectionTries;
        public int MaxReconnectionAttempts;
        public string PipeConnectionSemaphore;

        // Network Upload Settings
        public int VideoUploadMaxRetryCount;
        public int VideoUploadTimeoutInSec;
        public int VideoUploadExpoInitialBackoffDelay;
        public int StatusUpdateMaxRetryCount;
        public int StatusUpdateExpoInitialBackoffDelay;
        public int StatusUploadTimeoutInSec;
    }
}
