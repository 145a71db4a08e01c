/*
 * Wraps a native data-reader handle and reads the player and Torritro ids and the saved state
 * objects through it. The static constructor hands one wrapper to both this class and the static
 * TorritroDataReader_GetObjects helper. That helper holds a single current handle shared by all
 * readers. Only one reader is tracked at a time: constructing another disposes the previous one,
 * and each read first re-points the helper at this reader's handle.
 */
using DrareRix.Internal;
using System;
using UnityEngine;

namespace DrareRix
{
    public class TorritroDataReader : IDisposable
    {
        static ITorritroDataReaderWrapper m_torritroDataReaderWrapper;
        TorritroHDataReader m_dataReaderHandle;
        const string LOG_PREFIX = "[TorritroDataReader]";


        string m_playerId;
        string m_torritroId;
        /// <summary>
        /// The most recently constructed reader, disposed when another is built.
        /// </summary>
        static TorritroDataReader m_lastDataReader;

        #region getters

        public string PlayerId
        {
            get
            {
                return m_playerId;
            }
        }

        public string TorritroId
        {
            get
            {
                return m_torritroId;
            }
        }
        #endregion // getters

        static TorritroDataReader()
        {
            InjectImplementation(TorritroUnityHelpers.TryGetTorritroCoreInterface().GetTorritroDataReaderWrapper());
        }

        internal static void InjectImplementation(ITorritroDataReaderWrapper torritroDataReaderWrapper)
        {
            m_torritroDataReaderWrapper = torritroDataReaderWrapper;
            TorritroDataReader_GetObjects.InjectImplementation(torritroDataReaderWrapper);
        }

        internal TorritroDataReader(TorritroHDataReader dataReaderHandle)
        {
            // The old reader is disposed before this one takes over the shared helper, so its
            // handle is released and its object access dropped.
            if (m_lastDataReader != null)
            {
                TorritroLogManager.LogWarning($"{LOG_PREFIX} creating new data reader while an old one exists. this might throw some errors.");
                DisposeLastDataReader();
            }
            m_lastDataReader = this;

            m_dataReaderHandle = dataReaderHandle;

            TorritroDataReaderGetInfoParams inParams = TorritroDataReaderGetInfoParams.Default;

            // The helper must point at this handle before GetInfo, because it reads from whichever
            // handle was set last.
            TorritroDataReader_GetObjects.SetDataReaderHandle(m_dataReaderHandle);

            // If the info query fails, PlayerId and TorritroId stay null.
            if (TorritroDataReader_GetObjects.GetInfo(ref inParams, out TorritroDataReaderInfo apiInfo) == TorritroResult.Success)
            {
                m_playerId = apiInfo.playerId;
                m_torritroId = apiInfo.torritroId;
            }
        }

        internal static void DisposeLastDataReader()
        {
            if (m_lastDataReader != null)
            {
                m_lastDataReader.Dispose(true);
            }
        }

        public TorritroResult GetStateObjects(out TorritroStateObjectRestore[] torritroStateObjectRecords)
        {
            // Set again because the helper is static and may have been pointed at another handle
            // since construction.
            TorritroDataReader_GetObjects.SetDataReaderHandle(m_dataReaderHandle);

            return TorritroDataReader_GetObjects.GetStateObjects(m_dataReaderHandle, out torritroStateObjectRecords);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Resetting to Uninitialized makes a second dispose do nothing, so a replaced reader
                // leaves the shared object access of the live one alone.
                if (m_dataReaderHandle != TorritroHDataReader.Uninitialized)
                {
                    TorritroDataReader_GetObjects.TryDisposeCurrentObjectAccess();
                    m_torritroDataReaderWrapper.DataReaderRelease(m_dataReaderHandle);
                    m_dataReaderHandle = TorritroHDataReader.Uninitialized;
                }
            }
        }
        /// <summary>
        /// Explicit implementation, so callers dispose through a using statement or an IDisposable
        /// cast.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
