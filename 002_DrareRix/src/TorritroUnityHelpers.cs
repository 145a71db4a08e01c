/*
 * Loads Unity resources the SDK depends on and finds interface implementations on GameObjects. The
 * settings asset is loaded from Resources and cached in a static field, while the core interface
 * is loaded on every call and must cast to ITorritroCoreInterface or an exception is thrown.
 * InjectInstanceFromUnity scans one GameObject's components for the first that implements a given
 * interface.
 */
using System;
using DrareRix.Internal;
using UnityEngine;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.UnityScripts;

namespace DrareRix
{
    /// <summary>
    /// Static class that holds many helpers
    /// </summary>
    public static class TorritroUnityHelpers
    {
        /// <summary>
        /// Stays null until GetTorritroSettings runs; a failed load leaves it null, so the next
        /// call tries Resources.Load again.
        /// </summary>
        static TorritroSettings m_torritroSettings = null;
        static TorritroUnityHelpers() { }
        public static TorritroSettings GetTorritroSettings()
        {
            if (m_torritroSettings == null)
            {
                m_torritroSettings = Resources.Load<TorritroSettings>("TorritroSettings");
            }

            return m_torritroSettings;
        }

        internal static bool IsRunWithoutLauncher()
        {
            // Called for its caching side effect only: the return value is ignored and the field
            // is read directly below.
            GetTorritroSettings();
            // Throws NullReferenceException if the TorritroSettings asset is missing.
            return m_torritroSettings.runWithoutLauncher;
        }
        internal static ITorritroCoreInterface TryGetTorritroCoreInterface()
        {
            // A missing resource or a wrong type both throw, failing TorritroManager's static
            // constructor.
            var coreHookObject = Resources.Load("TorritroCoreInterface");
            if (coreHookObject == null)
            {
                throw new NullReferenceException("Your DrareRix package is missing the Resource 'TorritroCoreInterface'. Please download and import the lates DrareRix.");
            }

            // The as cast yields null when the loaded asset exists but does not implement the
            // interface, which gets its own message.
            var coreHook = coreHookObject as ITorritroCoreInterface;            
            if (coreHook == null)
            {
                throw new NullReferenceException("Your DrareRix package is missing the 'ITorritroCoreInterfaceFactory'. Please download and import the lates DrareRix.");
            }

            return coreHook;
        }
        /// <summary>
        /// Matches by the interface's simple Type.Name through GetInterface, and the first matching
        /// component in GetComponents order wins. iObject is set to default first, so on any
        /// failure the caller's variable ends up null and false is returned.
        /// </summary>
        internal static bool InjectInstanceFromUnity<T>(GameObject rootGO, out T iObject) where T : class
        {
            Component[] comps = rootGO.GetComponents<Component>();
            Type type = typeof(T);
            string interfaceName = type.Name;

            iObject = default;
            // Class types are rejected because the search below only works by interface name.
            if (!type.IsInterface || !typeof(T).IsInterface)
            {
                TorritroLogManager.LogError("Injection from Unity supports interfaces types only!");
                return false;
            }

            for (int i = 0; i < comps.Length; i++)
            {
                if (comps[i].GetType().GetInterface(interfaceName) != null)
                {
                    iObject = comps[i] as T;
                    TorritroLogManager.LogVerbose($"Interface implementation found: {iObject}");
                    break;
                }
            }

            if (iObject != null) 
            {
                return true;
            }

            TorritroLogManager.LogError($"Inject issue! DrareRix failed to find a component that implements {interfaceName}!");
            return false;
        }
    }
}
