/*
 * Declares the platform interface that friend lists and invites go through, plus extension helpers
 * that turn Unity values into string-keyed dictionaries and read them back. Vectors and colors
 * become nested dictionaries keyed by component letter. The ParseObject overloads read a key from
 * such a dictionary into a ref or out argument. Scene objects are stored as names and resolved
 * with GameObject.Find. Two string helpers swap empty and null strings for tilde markers and back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;

public enum GetPlatformIDResult { Success, Failed }

namespace ND {
    public interface IPlatformInterface {
        void InitAchievement(DDSystem ddSystem);
        int GetFriendCount();
        void GetFriendInfo(ref List<FriendInfo> info);
        void InviteFriendToRoom(string uniqueID);
        void AddFriend(string uniqueID);
        void ClearInvites();
    }

    public static class Utility {
        /// <summary>
        /// 获取物体的路径
        /// </summary>
        public static string GetGameObjectPath(this GameObject obj, bool includeTargetObjectName = true, bool includeSiblingIndex = true) {
            if (!obj) {
                return string.Empty;
            }
            var path = "";

            if (includeTargetObjectName)
                path += "/" + obj.name;

            // Taken before the loop reassigns obj to its ancestors.
            var siblingIndex = obj.transform.GetSiblingIndex();
            while (obj.transform.parent != null) {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }

            if (includeSiblingIndex)
                path += siblingIndex;

            return path;
        }

        /// <summary>
        /// Components are stored boxed under single-letter keys, the nested shape that the Vector
        /// and Color ParseObject overloads take.
        /// </summary>
        public static Dictionary<string, object> SerializeVector3(this Vector3 vector) {
            var dict = new Dictionary<string, object>();
            dict.Add("x", vector.x);
            dict.Add("y", vector.y);
            dict.Add("z", vector.z);
            return dict;
        }

        public static Dictionary<string, object> SerializeVector2(this Vector2 vector) {
            var dict = new Dictionary<string, object>();
            dict.Add("x", vector.x);
            dict.Add("y", vector.y);
            return dict;
        }

        public static Dictionary<string, object> SerializeColor(this Color color) {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("r", color.r);
            dict.Add("g", color.g);
            dict.Add("b", color.b);
            dict.Add("a", color.a);
            return dict;
        }

        /// <summary>
        /// Each ref overload leaves val unchanged when the key is missing or null; otherwise
        /// Convert may throw on a value it cannot convert, such as a non-numeric string.
        /// </summary>
        public static void ParseObject(this Dictionary<string, object> dict, string key, ref int val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            val = Convert.ToInt32(dict[key]);
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref bool val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            val = Convert.ToBoolean(dict[key]);
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref float val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            val = Convert.ToSingle(dict[key]);
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref double val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            val = Convert.ToDouble(dict[key]);
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref string val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            val = dict[key].ToString();
        }

        /// <summary>
        /// Unlike the ref overloads, this one resets val to default when the key is absent or null,
        /// and Enum.TryParse leaves it at default when the text matches no member.
        /// </summary>
        public static void ParseObject<T>(this Dictionary<string, object> dict, string key, out T val) where T : struct, IConvertible {
            if (!dict.ContainsKey(key)) { val = default; return; }
            if (dict[key] == null) { val = default; return; }
            System.Enum.TryParse(dict[key].ToString(), out val);
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref Vector2 val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            // The stored value must itself be a dictionary; anything else becomes null through the
            // as cast.
            Dictionary<string, object> vector = dict[key] as Dictionary<string, object>;
            val = new ProfileHolder.SerializableVector2(vector).ToVector2();
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref Vector3 val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            Dictionary<string, object> vector = dict[key] as Dictionary<string, object>;
            val = new ProfileHolder.SerializableVector3(vector).ToVector3();
        }

        public static void ParseObject(this Dictionary<string, object> dict, string key, ref Color val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            Dictionary<string, object> color = dict[key] as Dictionary<string, object>;
            val = new ProfileHolder.SerializableColor(color).ToColor();
        }

        /// <summary>
        /// The stored value is a name or path for GameObject.Find, which finds only active objects;
        /// no match leaves val unchanged.
        /// </summary>
        public static void ParseObject(this Dictionary<string, object> dict, string key, ref GameObject val) {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            GameObject parsedObject = GameObject.Find(dict[key].ToString());
            if (parsedObject == null) return;
            val = parsedObject;
        }

        /// <summary>
        /// Uses the same lookup, but val is overwritten with GetComponent's result, which is null
        /// when the object has no T.
        /// </summary>
        public static void ParseObjectWithGetComponent<T>(this Dictionary<string, object> dict, string key, ref T val) where T : UnityEngine.Object {
            if (!dict.ContainsKey(key)) return;
            if (dict[key] == null) return;
            GameObject parsedObject = GameObject.Find(dict[key].ToString());
            if (parsedObject == null) return;
            val = parsedObject.GetComponent<T>();
        }



        /// <summary>
        /// Maps r, g, b, a to x, y, z, w one to one without normalizing, so ToColor gives back the
        /// original.
        /// </summary>
        public static Quaternion ToQuaternion(this Color color) {
            return new Quaternion(color.r, color.g, color.b, color.a);
        }

        public static Color ToColor(this Quaternion quaternion) {
            return new Color(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
        }

        /// <summary>
        /// Encodes an empty string as "~" and null as "~~"; any other string passes through.
        /// </summary>
        public static string ParseToLudeoNull(this string stringToParse) {
            string result = stringToParse;
            if (stringToParse == "") {
                result = "~";
            } else if (stringToParse == null) {
                result = "~~";
            }
            return result;
        }

        /// <summary>
        /// Reverses ParseToLudeoNull; an actual string "~" or "~~" does not survive the round trip
        /// and decodes to empty or null.
        /// </summary>
        public static string ParseFromLudeoNull(this string ludeoString) {
            string result = ludeoString;
            if (ludeoString == "~") {
                result = "";
            } else if (ludeoString == "~~") {
                result = null;
            }
            return result;
        }
    }
}
