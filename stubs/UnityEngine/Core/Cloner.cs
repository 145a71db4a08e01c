// Stand-in for the Unity engine: Instantiate's copy. New objects are made with their constructors, then the serialized
// state is copied (public and [SerializeField] fields of the game's types, all fields of engine types); references into
// the copied hierarchy are pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly s_Engine = typeof(Object).Assembly;
        private static readonly HashSet<Type> s_CoreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject) };
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placement)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return CloneScriptable(so);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)original.CloneShallow();
                copy.ResetIdentity();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Lifecycle.BeginDefer();
            try
            {
                GameObject clone = CopyHierarchy(srcGo, map, true);
                clone.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, false);
                if (placement != null) { t.position = placement.Value.pos; t.rotation = placement.Value.rot; }
                else if (parent != null && worldSpace) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                foreach (GameObject g in clone.Descendants(false))
                    foreach (Component c in g.ComponentList.ToArray()) Lifecycle.OnAdded(c);
                return map[original];
            }
            finally { Lifecycle.EndDefer(); }
        }

        private static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map, bool isRoot)
        {
            var go = new GameObject(src.name, isRoot ? SceneManagement.SceneManager.ActiveHandle : 0);
            map[src] = go;
            go.tag = src.tag; go.layer = src.layer;
            if (!src.activeSelf) go.SetActive(false);
            foreach (Component c in src.ComponentList)
            {
                if (Object.IsNull(c)) continue;
                Component copy;
                if (c is Transform st)
                {
                    if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
                    copy = go.transform;
                    CopyFields(st, copy, map);
                    go.transform.ResetTransform(st);
                }
                else
                {
                    copy = go.CreateComponent(c.GetType());
                    if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                    go.ComponentList.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CopyHierarchy(child.gameObject, map, false);
                cg.transform.m_Parent = go.transform;
                go.transform.children.Add(cg.transform);
            }
            // newly made children were made without a scene; give the whole copy its scene, then wake it
            if (isRoot) go.SetSceneRecursive(go.m_SceneHandle);
            return go;
        }

        private static Object CloneScriptable(ScriptableObject src)
        {
            var copy = (ScriptableObject)Activator.CreateInstance(src.GetType(), true);
            CopyFields(src, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [src] = copy });
            copy.name = src.name + "(Clone)";
            copy.Created();
            return copy;
        }

        private static FieldInfo[] FieldsOf(Type t)
        {
            if (s_Fields.TryGetValue(t, out FieldInfo[] f)) return f;
            var list = new List<FieldInfo>();
            for (Type cur = t; cur != null && cur != typeof(object) && !s_CoreTypes.Contains(cur); cur = cur.BaseType)
            {
                bool engine = cur.Assembly == s_Engine;
                foreach (FieldInfo fi in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine) { list.Add(fi); continue; }
                    // Compiler-generated fields are skipped even when they are marked [field:
                    // SerializeField], which Unity does serialize, so such auto-property values
                    // are not copied.
                    if (fi.IsInitOnly || (fi.Attributes & FieldAttributes.NotSerialized) != 0 || fi.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (!fi.IsPublic && !fi.IsDefined(typeof(SerializeField))) continue;
                    if (!Serializable(fi.FieldType, 0)) continue;
                    list.Add(fi);
                }
            }
            return s_Fields[t] = list.ToArray();
        }

        private static bool Serializable(Type t, int depth)
        {
            // Nesting deeper than four levels counts as not serializable here, while Unity's
            // serializer goes down to a depth of ten.
            if (depth > 4) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
            // Any struct counts here, though Unity serializes a custom struct only when it is
            // marked [Serializable].
            if (t.IsValueType) return true;
            return IsUserSerializable(t);
        }

        // [Serializable] classes of the game (not the runtime's own collections, which the engine doesn't serialize)
        private static bool IsUserSerializable(Type t)
            => t.IsClass && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false);

        // a new component's serialized strings, lists and arrays start empty, not null, as the engine's serializer leaves them
        internal static void FillEmptySerialized(Component c)
        {
            foreach (FieldInfo fi in FieldsOf(c.GetType()))
                if (fi.DeclaringType.Assembly != s_Engine && fi.GetValue(c) == null && (fi.FieldType == typeof(string) || fi.FieldType.IsArray || fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    fi.SetValue(c, fi.FieldType == typeof(string) ? "" : fi.FieldType.IsArray ? Array.CreateInstance(fi.FieldType.GetElementType(), 0) : Activator.CreateInstance(fi.FieldType));
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo fi in FieldsOf(src.GetType()))
                fi.SetValue(dst, Copy(fi.GetValue(src), map, 0));
        }

        private static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null stays null here, whereas Unity's serializer fills a null field of a
                // [Serializable] class with a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 8) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType || typeof(Delegate).IsAssignableFrom(t) || !(t.Assembly == s_Engine || IsUserSerializable(t))) return v;
            object copy;
            if (t.Assembly == s_Engine) copy = RuntimeHelpers.GetUninitializedObject(t);
            else
            {
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            }
            foreach (FieldInfo fi in FieldsOf(t)) fi.SetValue(copy, Copy(fi.GetValue(v), map, depth + 1));
            // the game's serializable dictionaries keep their entries, as the Inspector-filled ones do in a prefab
            if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)copy)[e.Key] = Copy(e.Value, map, depth + 1);
            return copy;
        }
    }
}
