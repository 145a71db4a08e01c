// Stand-in for the Unity engine: scenes. Scene content is made by builders the host registers (SceneManager.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// Only name, buildIndex and equality are here; Unity's Scene also has members such as IsValid,
    /// isLoaded, path and GetRootGameObjects.
    /// </summary>
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.SceneData Data => SceneManager.Get(m_Handle);
        public string name => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle, BuildIndex;
            public string Name;
            public readonly List<Transform> Roots = new List<Transform>();
        }

        private sealed class Pending { public string Name; public int Index = -1; public LoadSceneMode Mode; public AsyncOperation Op; public int Frames; }

        private static readonly List<(string name, Action builder)> s_Registered = new List<(string, Action)>();
        private static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        private static readonly List<Pending> s_Pending = new List<Pending>();
        private static int s_NextHandle;
        private static int s_Active;
        internal static int DontDestroyScene { get; private set; }
        internal static int ActiveHandle => s_Active;


        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_NextHandle = 0;
            DontDestroyScene = NewScene("DontDestroyOnLoad", -1).Handle;
            s_Active = NewScene("", -1).Handle;
        }

        private static SceneData NewScene(string name, int buildIndex)
        {
            var d = new SceneData { Handle = ++s_NextHandle, Name = name, BuildIndex = buildIndex };
            s_Scenes[d.Handle] = d;
            return d;
        }

        /// <summary>Host side: makes a scene loadable by name; its build index is the order of registration. The builder creates the scene's objects.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            int i = s_Registered.FindIndex(r => r.name == name);
            if (i >= 0) s_Registered[i] = (name, builder); else s_Registered.Add((name, builder));
        }

        internal static SceneData Get(int handle) => s_Scenes.TryGetValue(handle, out SceneData d) ? d : null;

        internal static void AddRoot(GameObject go)
        {
            SceneData d = Get(go.m_SceneHandle);
            if (d != null && !d.Roots.Contains(go.transform)) d.Roots.Add(go.transform);
        }
        internal static void RemoveRoot(GameObject go) { foreach (SceneData d in s_Scenes.Values) d.Roots.Remove(go.transform); }
        internal static void ReplaceRoot(Transform old, Transform now)
        {
            foreach (SceneData d in s_Scenes.Values) { int i = d.Roots.IndexOf(old); if (i >= 0) d.Roots[i] = now; }
        }
        internal static List<Transform> RootList(GameObject go) => Get(go.m_SceneHandle)?.Roots;

        internal static IEnumerable<GameObject> AllRoots()
            => s_Scenes.Values.ToArray().SelectMany(d => d.Roots.ToArray()).Select(t => t.gameObject);
        internal static IEnumerable<GameObject> AllSceneObjects()
            => AllRoots().SelectMany(r => r.Descendants(true));

        private static IEnumerable<SceneData> UserScenes => s_Scenes.Values.Where(d => d.Handle != DontDestroyScene);

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_Pending.Add(new Pending { Name = sceneName, Mode = mode });
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => s_Pending.Add(new Pending { Index = sceneBuildIndex, Mode = mode });

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => QueueAsync(new Pending { Name = sceneName, Mode = mode });
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => QueueAsync(new Pending { Index = sceneBuildIndex, Mode = mode });

        private static AsyncOperation QueueAsync(Pending p)
        {
            p.Op = new AsyncOperation();
            if (Resolve(p) < 0) { LogMissing(p); return null; }
            s_Pending.Add(p);
            return p.Op;
        }

        private static int Resolve(Pending p)
            => p.Index >= 0 ? (p.Index < s_Registered.Count ? p.Index : -1) : s_Registered.FindIndex(r => r.name == p.Name);

        private static void LogMissing(Pending p)
            => Debug.LogError($"Scene '{(p.Index >= 0 ? p.Index.ToString() : p.Name)}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        /// <summary>Frame start: performs the synchronous loads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            foreach (Pending p in s_Pending.Where(p => p.Op == null).ToArray())
            {
                s_Pending.Remove(p);
                Perform(p);
            }
        }

        /// <summary>Each frame: moves asynchronous loads on; one finishes on the frame after it was asked for, once allowSceneActivation is set.</summary>
        internal static void ProcessAsync()
        {
            foreach (Pending p in s_Pending.Where(p => p.Op != null).ToArray())
            {
                p.Frames++;
                // Progress jumps straight to 0.9 on the first frame this load is processed; Unity
                // reports loading progress that climbs toward 0.9 and holds there while
                // allowSceneActivation is false.
                p.Op.progress = 0.9f;
                if (p.Frames < 2 || !p.Op.allowSceneActivation) continue;
                s_Pending.Remove(p);
                Perform(p);
                p.Op.Complete();
            }
        }

        private static void Perform(Pending p)
        {
            int index = Resolve(p);
            if (index < 0) { LogMissing(p); return; }
            if (p.Mode == LoadSceneMode.Single)
                foreach (SceneData old in UserScenes.ToArray()) Unload(old);

            SceneData scene = NewScene(s_Registered[index].name, index);
            int previousActive = s_Active;
            // Even in Additive mode the new scene is the active one while its builder runs, so
            // GetActiveScene called from that code returns it; Unity leaves the active scene
            // unchanged when it loads a scene additively.
            s_Active = scene.Handle;
            Lifecycle.BeginDefer();
            try { s_Registered[index].builder?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                if (p.Mode == LoadSceneMode.Additive && Get(previousActive) != null) s_Active = previousActive;
                Lifecycle.EndDefer();
            }
        }

        private static void Unload(SceneData d)
        {
            foreach (Transform root in d.Roots.ToArray()) root.gameObject.DestroyNow();
            s_Scenes.Remove(d.Handle);
            if (s_Active == d.Handle) s_Active = UserScenes.FirstOrDefault()?.Handle ?? 0;
        }
    }
}
