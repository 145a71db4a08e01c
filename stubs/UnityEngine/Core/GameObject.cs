// Stand-in for the Unity engine: GameObject, a named holder of components placed in a scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal Transform m_Transform;
        internal int m_SceneHandle;        // 0: an asset (prefab), not in any scene
        private bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";

        [ThreadStatic] internal static GameObject s_Constructing;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components) : this(name, SceneManager.ActiveHandle)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, int sceneHandle)
        {
            this.name = name;
            m_SceneHandle = sceneHandle;
            m_Transform = (Transform)CreateComponent(typeof(Transform));
            ComponentList.Add(m_Transform);
            if (sceneHandle != 0) SceneManager.AddRoot(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, while Unity logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here and null becomes Untagged, while Unity throws for a
        /// tag that is not defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public Scene scene => new Scene(transform.root.gameObject.m_SceneHandle);
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                return p == null ? m_SceneHandle != 0 : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            var before = Lifecycle.Snapshot(this);
            m_ActiveSelf = value;
            Lifecycle.Apply(before);
        }

        internal void MoveToScene(int handle)
        {
            if (m_SceneHandle == handle) return;
            var before = Lifecycle.Snapshot(this);
            SceneManager.RemoveRoot(this);
            SetSceneRecursive(handle);
            if (handle != 0 && m_Transform.parent == null) SceneManager.AddRoot(this);
            Lifecycle.Apply(before);
        }
        internal void SetSceneRecursive(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform c in m_Transform.children) c.gameObject.SetSceneRecursive(handle);
        }

        // ---- components ----
        internal Component CreateComponent(Type type)
        {
            GameObject prev = s_Constructing;
            s_Constructing = this;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { s_Constructing = prev; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                var t = (Transform)CreateComponent(componentType);
                t.TakeOver(m_Transform);
                ComponentList[ComponentList.IndexOf(m_Transform)] = t;
                m_Transform.m_Destroyed = true;
                m_Transform = t;
                return t;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            Component c = CreateComponent(componentType);
            Cloner.FillEmptySerialized(c);
            ComponentList.Add(c);
            Lifecycle.OnAdded(c);
            return c;
        }

        internal void RemoveComponent(Component c) { ComponentList.Remove(c); }

        public T GetComponent<T>() { foreach (Component c in ComponentList) if (c is T t && !IsNull(c)) return t; return default; }
        internal Component GetComponent(Type type) { foreach (Component c in ComponentList) if (type.IsInstanceOfType(c) && !IsNull(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (Component c in ComponentList) if (!IsNull(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public T[] GetComponents<T>() => ComponentList.Where(c => !IsNull(c)).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        // the object called on is always searched, whether active or not
        public T[] GetComponentsInChildren<T>(bool includeInactive) => (includeInactive || activeInHierarchy ? Descendants(includeInactive) : new[] { this }).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(false)); }
        public T GetComponentInParent<T>() => Ancestors().SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform c in m_Transform.children.ToArray())
                foreach (GameObject g in c.gameObject.Descendants(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestors()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject g in Descendants(false).ToArray()) any |= g.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        // messages are not sent to inactive objects
        internal bool Deliver(string methodName, object value)
        {
            bool any = false;
            if (!activeInHierarchy) return false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (!(c is MonoBehaviour mb) || IsNull(c)) continue;
                MethodInfo m = Lifecycle.FindMethod(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                Lifecycle.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in SceneManager.AllRoots())
                {
                    if (root.name != rootName || !root.activeInHierarchy) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return SceneManager.AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform c in m_Transform.children.ToArray()) c.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in ComponentList.ToArray()) Lifecycle.Destroying(c, wasActive);
            if (m_Transform.parent != null) m_Transform.parent.children.Remove(m_Transform);
            else SceneManager.RemoveRoot(this);
            foreach (Component c in ComponentList) c.m_Destroyed = true;
            m_Destroyed = true;
        }
    }
}
