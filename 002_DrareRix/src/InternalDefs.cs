using System;
using System.Runtime.InteropServices;
using DrareRix.Internal;

namespace DrareRix
{
    /// <summary>
    /// Sequential layout must match the native struct field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TorritroInitializeParams
    {
        public Int32 apiVersion;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public TorritroMemoryAllocFunc memoryAllocFunc;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public TorritroMemoryReallocFunc memoryReallocFunc;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public TorritroMemoryFreeFunc memoryFreeFunc;
        public TorritroProfilerSettings profilerSettings;

        public TorritroInitializeParams(int apiVersion)
        {
            this.apiVersion = apiVersion;
            // Null allocator functions leave memory handling to the native defaults.
            memoryAllocFunc = null;
            memoryReallocFunc = null;
            memoryFreeFunc = null;
            profilerSettings = new TorritroProfilerSettings();
        }

        /// <summary>
        /// The default API version is 1.
        /// </summary>
        public static readonly TorritroInitializeParams Default = new TorritroInitializeParams(Torritro_InternalDefs.TORRITRO_INITIALIZE_API_LATEST);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TorritroSetLoggingToFileParams
    {
        public Int32 apiVersion;
        public Int32 enable;

        public string directory;
    }

    /// <summary>
    /// Values rise with verbosity, so Off is 0 and VeryVerbose is 6.
    /// </summary>
    public enum TorritroLogLevel
    {
        Off = 0,
        Fatal,
        Error,
        Warning,
        Log,
        Verbose,
        VeryVerbose
    }

    public enum TorritroLogCategory
    {
        Core = 0,
        Session,
        Http,
        Data,
        Room,
        Overlay,
        Coherent,
        VideoEncoding,
        /// <summary>
        /// All is int.MaxValue so it cannot collide with any real category.
        /// </summary>
        All = int.MaxValue
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TorritroLogMessage
    {
        public TorritroLogLevel level;
        public TorritroLogCategory category;
        /// <summary>
        /// Points into native memory that is only valid during the log callback; copy it before
        /// returning.
        /// </summary>
        public IntPtr timestamp; // const char*
        public IntPtr message; // const char*
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate void TorritroLogCallback(ref TorritroLogMessage data);

    public enum TorritroResult
    {
        Success = 0,

        // General Errors
        InvalidVersion = 1,         // The API version passed in is incompatible with the current object.
        InvalidParameters = 2,      // Function parameters are invalid (e.g. handles are null or invalid)
        InvalidAuth = 3,            // Invalid auth token
        NotFound = 4,               // A required object or resource could not be found.
        TimedOut = 5,               // An operation took too long and timed-out.
        Unknown = 6,                // An unknown error occurred.
        WrongState = 7,             // An operation was performed in the wrong state.
        SDKDisabled = 8,            // Torritro is currently disabled
        NetworkError = 9,           // A network error occurred.
        Canceled = 10,              // An operation was actively canceled.
        InvalidConfiguration = 11,
        WrongType = 12,             // An operation was performed on the wrong type.
        InvalidData = 13,

        // Wrapper Errors
        WrapperDllNotFound = int.MaxValue >> 1,     // The wrapper dll file was not present
        TorritroNotYetInit = unchecked(int.MaxValue >> 1) + 1,       // Torritro is not yet intialized
        TorritroManagerAlreadyInitialized,
        TorritroManagerAlreadyDisposed,
        WrapperException,
        GameSessionNotFound,
        CaptureServiceError,
        CaptureServiceInitFailed,
    }
    public struct TorritroSelectedCallbackData
    {
        public Guid torritroId;
    }

    public enum TorritroDataType : byte
    {
        Bool = 0,
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        /// <summary>
        /// Int and Uint are aliases sharing the Int32 and UInt32 values; QuatFloat likewise shares
        /// the Vec4Float value.
        /// </summary>
        Int = Int32,
        UInt32,
        Uint = UInt32,
        Int64,
        UInt64,
        Float,
        Double,
        String,
        Vec3Float,
        Vec4Float,
        QuatFloat = Vec4Float,
        /// <summary>
        /// Component sits at 100, apart from the sequential primitive types.
        /// </summary>
        Component = 100
    }

    [UnityEngine.SerializeField]
    public enum DrareRixCoreDll
    {
        Release,
        Development
    }

}
