/*
 * Defines the native session handle and the parameter structs exchanged with the native session
 * API. Outgoing structs carry an apiVersion taken from the constants in
 * TorritroSession_InternalDefs. Incoming callback structs each expose ConvertToManaged, which
 * copies native fields into the matching managed callback-data type. Booleans arrive as
 * TorritroBool and are cast to bool. Strings arrive either as marshalled string fields or as
 * IntPtr read with Marshal.PtrToStringAnsi. Where a result code is present, native handles are
 * wrapped into managed objects only when the code is Success.
 */
using System;
using System.Runtime.InteropServices;
using DrareRix.MediaCapture;
using DrareRix.Torritro.Internal.Launchers.Gameface;
using DrareRix.Torritro.Internal.Launchers.Nvidia;

namespace DrareRix.Internal
{
    /// <summary>
    /// Wraps an opaque native session pointer; equality compares only the raw pointer value, so two
    /// wrappers of the same pointer are equal.
    /// </summary>
    public struct TorritroHSession
    {
        private IntPtr m_Handle;

        /// <summary>
        /// The zero-pointer handle; compare against it with == to tell whether a session handle has
        /// been set.
        /// </summary>
        public static readonly TorritroHSession Uninitialized = new TorritroHSession(IntPtr.Zero);

        public TorritroHSession(IntPtr handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(TorritroHSession value1, TorritroHSession value2)
        {
            return value1.m_Handle == value2.m_Handle;
        }

        public static bool operator !=(TorritroHSession value1, TorritroHSession value2)
        {
            return value1.m_Handle != value2.m_Handle;
        }
    }

    internal class TorritroSession_InternalDefs
    {
        /// <summary>
        /// Every constant here is 1, and each outgoing params struct copies one of them into
        /// apiVersion; a mismatch on the native side is what TorritroResult.InvalidVersion reports.
        /// </summary>
        public const int TORRITRO_SESSION_CREATE_API_LATEST = 1;
        public const int TORRITRO_SESSION_RELEASE_API_LATEST = 1;
        public const int TORRITRO_SESSION_ACTIVATE_API_LATEST = 1;
        public const int TORRITRO_SESSION_BEGINCREATOR_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYLUDEOSELECTED_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYPAUSEGAME_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYRESUMEGAME_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYBACKTOMENU_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYROOMREADY_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYHIGHLIGHT_API_LATEST = 1;
        public const int TORRITRO_SESSION_OPEN_ROOM_API_LATEST = 1;
        public const int TORRITRO_SESSION_OPENGALLERY_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYCONSENTUPDATED_API_LATEST = 1;
        public const int TORRITRO_SESSION_ADDNOTIFYVIDEOSTATE_API_LATEST = 1;
    }

    /// <summary>
    /// Carries the selected id as a string; only the id is converted, clientData is not copied to
    /// the managed data.
    /// </summary>
    internal struct TorritroSessionTorritroSelectedCallbackParams
    {
        public IntPtr clientData;
        public string torritroId;

        public void ConvertToManaged(out TorritroSelectedCallbackData managedData)
        {
            // new Guid(string) throws on a null or non-GUID string, so a malformed id from native
            // code surfaces as an exception in the caller of ConvertToManaged.
            managedData.torritroId = new Guid(torritroId);
        }
    }

    internal struct TorritroSessionRoomReadyCallbackParams
    {
        public IntPtr clientData;
        public TorritroHRoom room;

        /// <summary>
        /// The native room handle field is not read; the managed data gets whatever
        /// TorritroRoom.ActiveRoom holds at the moment of conversion.
        /// </summary>
        public void ConvertToManaged(out TorritroSessionRoomReadyCallbackData managedData)
        {
            managedData = new TorritroSessionRoomReadyCallbackData
            {
                clientData = clientData,
                torritroRoom = TorritroRoom.ActiveRoom
            };
        }
    }

    internal struct TorritroSessionHighlightCallbackParams
    {
        public IntPtr clientData;
        public string highlightUrl;
        public string highlightId;

        public void ConvertToManaged(out TorritroSessionHighlightCallbackData managedData)
        {
            managedData = new TorritroSessionHighlightCallbackData
            {
                clientData = clientData,
                highlightId = highlightId,
                highlightUrl = highlightUrl
            };
        }
    }

    internal struct TorritroSessionConsentUpdatedCallbackParams
    {
        public IntPtr clientData;
        /// <summary>
        /// The (bool) casts in ConvertToManaged rely on an explicit conversion defined on
        /// TorritroBool.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool canCreateTorritro;
        public TorritroDataWriter_InternalDefs.TorritroBool canPlayTorritro;

        public void ConvertToManaged(out TorritroSessionConsentUpdatedCallbackData managedData)
        {
            managedData = new TorritroSessionConsentUpdatedCallbackData
            {
                clientData = clientData,
                canCreateTorritro = (bool)canCreateTorritro,
                canPlayTorritro = (bool)canPlayTorritro,
            };
        }
    }
    internal struct TorritroSessionVideoStateCallbackParams
    {
        public IntPtr clientData;
        public TorritroDataWriter_InternalDefs.TorritroBool videoEnabled;
        public int maxHighlightDuration;
        public IntPtr apiUpdateUploadUrl;
        public IntPtr contextId;

        /// <summary>
        /// apiUpdateUploadUrl is read without a zero check, and Marshal.PtrToStringAnsi yields null
        /// for IntPtr.Zero; contextId instead maps a zero pointer to string.Empty, so the two
        /// fields differ on absent input.
        /// </summary>
        public void ConvertToManaged(out TorritroSessionVideoStateCallbackData managedData)
        {
            managedData = new TorritroSessionVideoStateCallbackData
            {
                clientData = clientData,
                videoEnabled = (bool)videoEnabled,
                maxHighlightDuration = maxHighlightDuration,
                apiUpdateUploadUrl = Marshal.PtrToStringAnsi(apiUpdateUploadUrl),
                contextId = contextId != IntPtr.Zero ? Marshal.PtrToStringAnsi(contextId) : string.Empty // Optional!
            };
        }
    }
    internal struct TorritroSessionCreateParams
    {
        public Int32 apiVersion;

        /// <summary>
        /// Shared default instance; callers pass it as-is instead of building the struct each time.
        /// </summary>
        public static readonly TorritroSessionCreateParams Default = new TorritroSessionCreateParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_CREATE_API_LATEST
        };
    }

    internal struct TorritroSessionReleaseParams
    {
        public Int32 apiVersion;

        public static readonly TorritroSessionReleaseParams Default = new TorritroSessionReleaseParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_RELEASE_API_LATEST
        };
    }

    internal struct TorritroSessionReleaseCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;

        /// <summary>
        /// clientData is reported as whatever native code passed.
        /// </summary>
        public void ConvertToManaged(out TorritroSessionReleaseCallbackData managedData)
        {
            managedData = new TorritroSessionReleaseCallbackData
            {
                resultCode = resultCode,
                clientData = clientData,
            };
        }
    }

    /// <summary>
    /// C# structs lay out fields sequentially by default, so the field order here, including the
    /// private reset field, is the layout native code reads and must not be reordered.
    /// </summary>
    internal struct TorritroSessionActivateParams
    {
        public Int32 apiVersion;

        public string platformUrl;

        public IntPtr authDetails;
        public string apiKey;
        public string appToken;

        public IntPtr windowHandle;

        TorritroDataWriter_InternalDefs.TorritroBool reset;

        /// <param name="authDetails">IntPtr to the JSON encoded authDetails (utf-8)</param>
        public TorritroSessionActivateParams(string platformUrl, string apiKey, IntPtr authDetails)
        {
            // The window handle comes from the factory's OS systems object; if that is
            // DummyOSSystems, windowHandle is IntPtr.Zero.
            var iosSystems = TorritroUnityManager.TorritroInterfaceFactory.GetIOSSystems();

            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ACTIVATE_API_LATEST;
            this.platformUrl = platformUrl;
            this.authDetails = authDetails;
            this.apiKey = apiKey;
            // appToken is never set by this constructor, so it always goes to native code as null.
            this.appToken = null;
            this.windowHandle = iosSystems.GetWindowHandle();
            // reset is private and has no other setter shown, so this constructor always sends
            // false.
            reset = TorritroDataWriter_InternalDefs.TorritroBool.TORRITRO_FALSE;
        }
    }

    internal struct TorritroSessionActivateCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        public TorritroDataWriter_InternalDefs.TorritroBool torritroSelected;

        /// <summary>
        /// Throws if the manager or its session is missing, and this check runs before resultCode
        /// is read, so even a failed activation callback throws in that state.
        /// </summary>
        public void ConvertToManaged(out TorritroInitSessionCallbackData managedData)
        {
            if (TorritroManager.Instance == null)
            {
                throw new ArgumentNullException("Torritro not yet initialized!");
            }

            if (TorritroManager.Instance.TorritroSession == null)
            {
                throw new ArgumentNullException("TorritroSession not yet initalized!");
            }

            // Members left out of this initializer, such as torritroSession, keep their default
            // value when the result is not Success.
            managedData = new TorritroInitSessionCallbackData
            {
                resultCode = resultCode,
                clientData = clientData,
                isTorritroSelected = false
            };

            // The session and the selected flag are filled in only on success; otherwise
            // isTorritroSelected stays false.
            if (resultCode == TorritroResult.Success)
            {
                managedData.torritroSession = TorritroManager.Instance.TorritroSession;
                managedData.isTorritroSelected = (bool)torritroSelected;
            }
        }
    }
    internal struct TorritroSessionGetTorritroCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        public TorritroHDataReader dataReader;

        /// <summary>
        /// Fields of the out parameter are assigned one by one, which the compiler allows only when
        /// every field is assigned before return; a new field in TorritroGetTorritroCallbackData
        /// needs a line here.
        /// </summary>
        public void ConvertToManaged(out TorritroGetTorritroCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.torritroDataReader = null;
            managedData.clientData = clientData;

            if (resultCode == TorritroResult.Success)
            {
                // The native reader handle is wrapped only on Success; for any other code
                // torritroDataReader stays null.
                managedData.torritroDataReader = new TorritroDataReader(dataReader);
            }
        }
    }
    internal struct TorritroSessionOpenGalleryParams
    {
        public Int32 apiVersion;

        public static TorritroSessionOpenGalleryParams Default = new TorritroSessionOpenGalleryParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_OPENGALLERY_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyTorritroSelectedParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyTorritroSelectedParams Default = new TorritroSessionAddNotifyTorritroSelectedParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYLUDEOSELECTED_API_LATEST
        };
    }
    internal struct TorritroSessionAddNotifyPauseGameRequestParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyPauseGameRequestParams Default = new TorritroSessionAddNotifyPauseGameRequestParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYPAUSEGAME_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyResumeGameRequestParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyResumeGameRequestParams Default = new TorritroSessionAddNotifyResumeGameRequestParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYRESUMEGAME_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyBackToMenuRequestParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyBackToMenuRequestParams Default = new TorritroSessionAddNotifyBackToMenuRequestParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYBACKTOMENU_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyRoomReadyParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyRoomReadyParams Default = new TorritroSessionAddNotifyRoomReadyParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYROOMREADY_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyHighlightParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyHighlightParams Default = new TorritroSessionAddNotifyHighlightParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYHIGHLIGHT_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyConsentUpdatedParams
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyConsentUpdatedParams Default = new TorritroSessionAddNotifyConsentUpdatedParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYCONSENTUPDATED_API_LATEST
        };
    }

    internal struct TorritroSessionAddNotifyVideoStateParam
    {
        public Int32 apiVersion;

        public static TorritroSessionAddNotifyVideoStateParam Default = new TorritroSessionAddNotifyVideoStateParam
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_ADDNOTIFYVIDEOSTATE_API_LATEST
        };
    }

    internal struct TorritroSessionGetTorritroParams
    {
        public Int32 apiVersion;
        /// <summary>
        /// Pointer to an ANSI copy of the id, or IntPtr.Zero when the requested id is Guid.Empty;
        /// the caller allocates and frees it.
        /// </summary>
        public IntPtr torritroId;

        internal TorritroSessionGetTorritroParams(IntPtr torritroId)
        {
            // Uses the create-API constant, whose value is 1 like all the others.
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_CREATE_API_LATEST;
            this.torritroId = torritroId;
        }
    }
    internal struct TorritroSessionOpenRoomParams
    {
        public Int32 apiVersion;
        /// <summary>
        /// Both pointers are ANSI strings owned by the caller, which frees them after the open-room
        /// call returns.
        /// </summary>
        public IntPtr roomId;
        public IntPtr torritroId;

        public TorritroSessionOpenRoomParams(IntPtr torritroId, IntPtr roomId)
        {
            this.torritroId = torritroId;
            this.roomId = roomId;
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_OPEN_ROOM_API_LATEST;
        }
    }
    internal struct TorritroRoomCloseParams
    {
        public Int32 apiVersion;

        public static TorritroRoomCloseParams Default = new TorritroRoomCloseParams
        {
            apiVersion = TorritroSession_InternalDefs.TORRITRO_SESSION_OPEN_ROOM_API_LATEST
        };
    }
    internal struct TorritroSessionOpenRoomCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        public TorritroHRoom room;
        public TorritroHDataWriter dataWriter;

        /// <summary>
        /// isTorritro is supplied by the caller because the native params do not say whether the
        /// room belongs to a saved moment.
        /// </summary>
        public void ConvertToManaged(bool isTorritro, out TorritroOpenRoomCallbackData managedData)
        {
            // Assigned explicitly so that a non-Success code leaves torritroRoom null.
            managedData = new TorritroOpenRoomCallbackData();
            managedData.resultCode = resultCode;
            managedData.torritroRoom = null;
            managedData.clientData = clientData;

            if (resultCode == TorritroResult.Success)
            {
                // The room gets the native room handle, the data writer handle, and the caller's
                // flag saying whether it was opened for a saved id.
                managedData.torritroRoom = new TorritroRoom(room, isTorritro, dataWriter);
            }
        }
    }
    internal struct TorritroRoomCloseCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;

        /// <summary>
        /// As with the get callback, every field of the out struct must be assigned here before the
        /// method returns.
        /// </summary>
        public void ConvertToManaged(out TorritroCloseRoomCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.clientData = clientData;
        }
    }
}
