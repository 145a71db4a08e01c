// Stand-in for the Unity engine: JsonUtility over System.Text.Json, writing the fields the engine serializes
// (public fields and [SerializeField] private fields; nested [Serializable] classes, structs, arrays and lists).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            JsonNode node = Write(obj, 0);
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object target = type.IsValueType ? Activator.CreateInstance(type) : Create(type);
            return ReadInto(JsonNode.Parse(json) as JsonObject, target);
        }

        private static object Create(Type t)
        {
            // A ScriptableObject type gets a new instance here, while Unity's FromJson refuses
            // every type derived from UnityEngine.Object, which must be filled with
            // FromJsonOverwrite instead.
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + t.Name + ".'");
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        private static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (Type cur = t; cur != null && cur != typeof(object) && cur != typeof(Object) && cur != typeof(ValueType); cur = cur.BaseType) chain.Insert(0, cur);
            foreach (Type cur in chain)
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType))
                        yield return f;
        }

        private static bool Supported(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        private static JsonNode Write(object v, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case decimal m: return JsonValue.Create(m);
                case char c: return JsonValue.Create((int)c);
                case Object o: return new JsonObject { ["instanceID"] = Object.IsNull(o) ? 0 : o.GetInstanceID() };
            }
            Type t = v.GetType();
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (v is IList list && (t.IsArray || t.IsGenericType))
            {
                var arr = new JsonArray();
                foreach (object e in list) arr.Add(Write(e, depth + 1));
                return arr;
            }
            var obj = new JsonObject();
            if (depth > 10) return obj;
            foreach (FieldInfo f in Fields(t)) obj[f.Name] = Write(f.GetValue(v), depth + 1) ?? (f.FieldType == typeof(string) ? JsonValue.Create("") : null);
            return obj;
        }

        private static object ReadInto(JsonObject json, object target)
        {
            if (json == null) return target;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!json.TryGetPropertyValue(f.Name, out JsonNode n)) continue;
                try { f.SetValue(target, Read(n, f.FieldType, f.GetValue(target))); }
                catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException) { }
            }
            return target;
        }

        private static object Read(JsonNode n, Type t, object existing)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? null : existing);
            if (t == typeof(string)) return n.GetValue<JsonElement>().ValueKind == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(Number(n), CultureInfo.InvariantCulture));
            if (t == typeof(bool)) return n.GetValue<JsonElement>().ValueKind == JsonValueKind.True;
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(Number(n), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray && n is JsonArray ja)
            {
                Type et = t.GetElementType();
                var a = Array.CreateInstance(et, ja.Count);
                for (int i = 0; i < ja.Count; i++) a.SetValue(Read(ja[i], et, null), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && n is JsonArray jl)
            {
                Type et = t.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(t);
                foreach (JsonNode e in jl) l.Add(Read(e, et, null));
                return l;
            }
            if (n is JsonObject jo) return ReadInto(jo, existing ?? (t.IsValueType ? Activator.CreateInstance(t) : Create(t)));
            return existing;
        }

        private static object Number(JsonNode n)
        {
            JsonElement e = n.GetValue<JsonElement>();
            if (e.ValueKind == JsonValueKind.String) return double.Parse(e.GetString(), CultureInfo.InvariantCulture);
            if (e.TryGetInt64(out long l)) return l;
            return e.GetDouble();
        }
    }
}
