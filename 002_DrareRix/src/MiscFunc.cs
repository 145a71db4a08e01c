/*
 * Holds text in fixed-size inline char buffers of 32, 16 or 64 characters, so the value lives
 * inside the struct instead of as a string reference. The file also has small shared helpers. Each
 * struct pins its buffer with fixed, copies up to MAX_CHARS characters in, zero-fills the rest,
 * and rebuilds a managed string from the first Length characters in ToString. TorritroHelpers
 * reads the service URL and sets log levels through TorritroManager.Instance, so both calls need
 * that instance to exist first.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions.Must;
using Unity.IL2CPP.CompilerServices;

namespace DrareRix
{
    //Hack for annoying Unity and .Net string handling issue
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]// value field MUST be first with Sequential layout
    internal unsafe struct FixedString
    {
        public const sbyte MAX_CHARS = 32;
        public const char CHAR_0 = '\0';

        public static readonly FixedString Empty = new FixedString(string.Empty);
        /// <summary>
        /// A one-element array holding Empty, not a zero-length array.
        /// </summary>
        public static readonly FixedString[] EmptyArray = new[] { Empty };
        
        /// <summary>
        /// Size = 64 reserves 64 bytes although only one char is declared; pinned through _0, the
        /// struct serves as 32 two-byte char slots, matching MAX_CHARS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        public unsafe struct Char64inline
        {
            public char _0;
        }

        public Char64inline Val;
        public byte Length;

        /// <summary>
        /// Zero-fills all 32 slots but sets Length to emptySize, so with the default ToString
        /// returns 32 '\0' characters, not an empty string.
        /// </summary>
        public FixedString(sbyte emptySize = MAX_CHARS)
        {
            Length = (byte)emptySize;
            fixed (char* ptr = &Val._0)
            {
                for (int i = 0; i < MAX_CHARS; ++i)
                {
                    ptr[i] = CHAR_0;
                }
            }
        }

        public FixedString(string val)
        {
            // Null or empty input gives Length 0; longer input is cut to MAX_CHARS, so a
            // 40-character string keeps its first 32 characters.
            Length = (byte)(string.IsNullOrEmpty(val) ? 0 : Math.Min(val.Length, MAX_CHARS));
            fixed (char* ptr = &Val._0)
            {
                for (int i = 0; i < Length; ++i)
                {
                    ptr[i] = val[i];
                }

                // Clearing the tail keeps every slot past Length at '\0'; a 10-character value
                // leaves slots 10 to 31 zeroed.
                for (int i = Length; i < MAX_CHARS; ++i)
                {
                    ptr[i] = CHAR_0;
                }
            }
        }

        public override string ToString()
        {
            string valString;
            fixed (char* ptr = &Val._0)
            {
                // Reads exactly Length characters from the pinned buffer, so the trailing '\0'
                // slots are left out.
                valString = new string(ptr, 0, Length);
            }

            return valString;
        }
    }

    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]// value field MUST be first with Sequential layout
    internal unsafe struct FixedString16
    {
        public const sbyte MAX_CHARS = 16;
        public const char CHAR_0 = '\0';

        public static readonly FixedString16 Empty = new FixedString16(string.Empty);

        /// <summary>
        /// 32 bytes give 16 char slots, matching MAX_CHARS; the constructor and ToString follow the
        /// same copy, zero-fill and read steps as FixedString.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 32)]
        public unsafe struct Char32inline
        {
            public char _0;
        }

        public Char32inline Val;
        public byte Length;

        public FixedString16(string val)
        {
            Length = (byte)(string.IsNullOrEmpty(val) ? 0 : Math.Min(val.Length, MAX_CHARS));
            fixed (char* ptr = &Val._0)
            {
                for (int i = 0; i < Length; ++i)
                {
                    ptr[i] = val[i];
                }

                for (int i = Length; i < MAX_CHARS; ++i)
                {
                    ptr[i] = CHAR_0;
                }
            }
        }

        public override string ToString()
        {
            string valString;
            fixed (char* ptr = &Val._0)
            {
                valString = new string(ptr, 0, Length);
            }

            return valString;
        }
    }

    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]// value field MUST be first with Sequential layout
    internal unsafe struct FixedString64
    {
        public const sbyte MAX_CHARS = 64;
        public const char CHAR_0 = '\0';

        public static readonly FixedString64 Empty = new FixedString64(string.Empty);

        /// <summary>
        /// 128 bytes give 64 char slots; Length is a byte, so the maximum of 64 fits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 128)]
        public unsafe struct Char128inline
        {
            public char _0;
        }

        public Char128inline Val;
        public byte Length;


        public FixedString64(string val)
        {
            Length = (byte)(string.IsNullOrEmpty(val) ? 0 : Math.Min(val.Length, MAX_CHARS));
            fixed (char* ptr = &Val._0)
            {
                for (int i = 0; i < Length; ++i)
                {
                    ptr[i] = val[i];
                }

                for (int i = Length; i < MAX_CHARS; ++i)
                {
                    ptr[i] = CHAR_0;
                }
            }
        }

        public override string ToString()
        {
            string valString;
            fixed (char* ptr = &Val._0)
            {
                valString = new string(ptr, 0, Length);
            }

            return valString;
        }
    }


    internal struct DummyStruct { }

    internal static class TorritroDefinitions
    {
        /// <summary>
        /// Never assigned, so it stays the default value of an empty struct.
        /// </summary>
        public readonly static DummyStruct NULL_CLIENT_DATA;
    };

    public class TorritroHelpers
    {
        /// <summary>
        /// Returns the platform URL from the manager, or logs an error and returns an empty string
        /// when TorritroManager.Instance is still null.
        /// </summary>
        public static string GetServiceUrl()
        {
            if (TorritroManager.Instance != null)
            {
                return TorritroManager.Instance.GetTorritroPlatformUrl();
            }
            else
            {
                Debug.LogError("You must call Init before requesting Torritro service URL");
                return string.Empty;
            }
        }

        public static TorritroResult SetLogLevel(TorritroLogLevel logLevel)
        {
            // Returns TorritroNotYetInit without logging when the manager does not exist yet;
            // otherwise sets the level for all categories.
            return TorritroManager.Instance == null ? TorritroResult.TorritroNotYetInit : TorritroManager.SetLoggingLevel(logLevel, TorritroLogCategory.All);
        }
    }
}
