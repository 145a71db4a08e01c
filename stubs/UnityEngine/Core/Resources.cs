// Stand-in for the Unity engine: Resources, TextAsset and ScriptableObject. Assets come from a registry the host fills
// (Resources.Register / Resources.CreatePrefab) and from text files shipped in a "Resources" folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                ReadOnlySpan<byte> b = m_Bytes;
                if (b.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF })) b = b.Slice(3);
                return Encoding.UTF8.GetString(b);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> Live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Created();
            return so;
        }

        internal void Created()
        {
            Live.Add(this);
            Lifecycle.Invoke(this, Lifecycle.FindMethod(GetType(), "Awake", 0));
            Lifecycle.Invoke(this, Lifecycle.FindMethod(GetType(), "OnEnable", 0));
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Lifecycle.Invoke(this, Lifecycle.FindMethod(GetType(), "OnDisable", 0));
            Lifecycle.Invoke(this, Lifecycle.FindMethod(GetType(), "OnDestroy", 0));
            Live.Remove(this);
            base.DestroyNow();
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> s_Registry = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };

        /// <summary>Folder of shipped text assets: AppContext.BaseDirectory/Resources unless the host sets another.</summary>
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static string Norm(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        /// <summary>Host side: makes an asset loadable at a path (without extension). A GameObject becomes a prefab: taken out of its scene, never awake.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go && go.transform.parent == null) go.MoveToScene(0);
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(Norm(path));
            string key = Norm(path);
            if (!s_Registry.TryGetValue(key, out List<Object> list)) s_Registry[key] = list = new List<Object>();
            list.Remove(asset);
            list.Insert(0, asset);
        }

        /// <summary>Host side: a new empty prefab registered at the path. Components added to it (or to children parented under it) stay asleep until it is instantiated.</summary>
        public static GameObject CreatePrefab(string path)
        {
            var go = new GameObject(Path.GetFileName(Norm(path)), 0);
            Register(path, go);
            return go;
        }

        public static void Unregister(string path) => s_Registry.Remove(Norm(path));

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        internal static Object Load(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            if (s_Registry.TryGetValue(key, out List<Object> list))
                foreach (Object o in list)
                {
                    Object match = Match(o, systemTypeInstance);
                    if (match != null) return match;
                }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset t = LoadTextFile(key);
                if (t != null) return t;
            }
            // When nothing matches, this can return a newly registered blank object of the asked
            // engine type instead of null, so later loads of that path find it. Unity returns null
            // when no asset is found.
            return BlankArt(key, systemTypeInstance);
        }

        // art asked for by its engine type (AnimationClip, Sprite, AudioClip, ...) that nobody registered: a blank placeholder
        private static Object BlankArt(string key, Type type)
        {
            if (type.Assembly != typeof(Object).Assembly || type.IsAbstract || type == typeof(Object) || type == typeof(TextAsset)
                || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)
                || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes) == null) return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(key);
            Register(key, blank);
            return blank;
        }

        private static Object Match(Object o, Type type)
        {
            if (Object.IsNull(o)) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        private static TextAsset LoadTextFile(string key)
        {
            if (!Directory.Exists(Folder)) return null;
            foreach (string ext in s_TextExtensions)
            {
                string file = Path.Combine(Folder, key + ext);
                if (File.Exists(file))
                {
                    var t = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(key) };
                    Register(key, t);
                    return t;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        private static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs synchronously and the request is marked complete before it is
            // returned. In Unity the request finishes on a later frame.
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }

        /// <summary>
        /// No assets are unloaded here; only an already completed operation is returned. Unity
        /// frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
