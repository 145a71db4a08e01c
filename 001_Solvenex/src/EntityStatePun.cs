/*
 * Holds an entity's networked state: position, speed, facing, noumenon height, sync seed, and data
 * for an extra attack object. It saves and restores these under keys prefixed "entityStatePun.". A
 * second path addresses fields by number through reflection. GetAttributeIndex turns a dotted
 * field name into an int, and SetAttributeByIndex writes a value to the field that int names,
 * recursing into nested fields. Both depend on the order GetFields returns, so they must run
 * against the same type layout.
 */
using UnityEngine;
using ND;
using System;
using System.Reflection;
using Photon;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    [DoNotUseClassForFakeCode]
    [DoNotObfuscateClass]
    [DoNotObfuscateMethodBody]
    public class EntityStatePun : IStateSaveable
    {
        public float noumenon_y;
        public Vector3 ent_pos = new Vector3(50, 50, 0);
        public double time;
        public float last_noumenon_y;
        public int rootDir = 1;
        public Vector2 ent_speed;
        public int sync_seed;

        public int extraObj_attack_id;
        public Vector3 extraObj_attack_pos;
        public bool extraObj_isFollow;

        /// <summary>
        /// get attribute index
        /// </summary>
        /// <param name="attr_name"></param>
        /// <returns></returns>
        public int GetAttributeIndex(string attr_name)
        {
            return GetAttributeIndex(attr_name, GetType());
        }
        
        /// <summary>
        /// set attribute by index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetAttributeByIndex(int index, object value)
        {
            SetAttributeByIndex(index, value, this);
        }

        /// <summary>
        /// Each level contributes its 1-based field position, and each deeper level is multiplied
        /// by 100. A top field at position 1 gives 2, and a field at position 1 inside it makes the
        /// result 2 + 100 × 2 = 202. A name that is not found counts as position 0. Positions must
        /// stay below 99 at each level for the number to decode.
        /// </summary>
        protected virtual int GetAttributeIndex(string attr_name, Type type)
        {
            string[] name_parts = attr_name.Split('.');
            if (name_parts.Length >= 1)
            {
                int index = 0;
                FieldInfo[] fs = type.GetFields();
                for (int i = 0; i < fs.Length; ++i)
                {
                    if (fs[i].Name.Equals(name_parts[0]))
                    {
                        index = i;
                        break;
                    }
                }
                index++;
                if (name_parts.Length == 1)
                {
                    return index;
                }
                else
                {
                    // Recurses on the part of the name after the first dot, against the field's
                    // declared type.
                    return index + 100 * GetAttributeIndex(attr_name.Substring(attr_name.IndexOf('.') + 1), type.GetField(name_parts[0]).FieldType);
                }
            }
            return 0;        
        }

        /// <summary>
        /// set attribute by index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected virtual void SetAttributeByIndex(int index, object value, object obj)
        {
            // The last two digits pick the field at this level (1-based, hence the minus one) and
            // the quotient carries on into that field; 202 selects field 1 here and then field 1
            // inside it. A remainder of 0 clamps to field 0.
            int i = index % 100;
            FieldInfo[] fs = obj.GetType().GetFields();
            --i;
            if (i <= 0)
                i = 0;
            // A position past the end of the field list is ignored and nothing is written.
            if (i < fs.Length)
            {
                if (index / 100 > 0)
                {
                    // On a nested struct value, GetValue returns a boxed copy, so the changed copy
                    // is written back to this object.
                    object nested = fs[i].GetValue(obj);
                    SetAttributeByIndex(index / 100, value, nested);
                    fs[i].SetValue(obj, nested);
                    return;
                }
                fs[i].SetValue(obj, value);
            }
        }

        public void SetSaveState(TorritroStateObject saveDict)
        {
            // These keys must match RestoreState; ent_speed is widened to a Vector3 for storage.
            saveDict.SetAttribute("entityStatePun.rootDir", rootDir);
            saveDict.SetAttribute("entityStatePun.noumenon_y", noumenon_y);
            saveDict.SetAttribute("entityStatePun.ent_pos", ent_pos);
            saveDict.SetAttribute("entityStatePun.time", time);
            saveDict.SetAttribute("entityStatePun.last_noumenon_y", last_noumenon_y);
            saveDict.SetAttribute("entityStatePun.ent_speed", (Vector3)ent_speed);
            saveDict.SetAttribute("entityStatePun.sync_seed", sync_seed);
            
            saveDict.SetAttribute("entityStatePun.extraObj_attack_id", extraObj_attack_id);
            saveDict.SetAttribute("entityStatePun.extraObj_attack_pos", extraObj_attack_pos);
            saveDict.SetAttribute("entityStatePun.extraObj_isFollow", extraObj_isFollow);
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("entityStatePun.rootDir", out rootDir);
            saveDict.TryGetAttribute("entityStatePun.noumenon_y", out noumenon_y);
            saveDict.TryGetAttribute("entityStatePun.ent_pos", ref ent_pos);
            saveDict.TryGetAttribute("entityStatePun.time", ref time);
            saveDict.TryGetAttribute("entityStatePun.last_noumenon_y", out last_noumenon_y);
            // The speed is read back as a Vector3 and only its x and y are copied. ent_speed is
            // assigned from saved_speed whatever the lookup does, and saved_speed starts at zero.
            Vector3 saved_speed = Vector2.zero;
            saveDict.TryGetAttribute("entityStatePun.ent_speed", ref saved_speed);
            ent_speed = new Vector2(saved_speed.x, saved_speed.y);
            saveDict.TryGetAttribute("entityStatePun.sync_seed", out sync_seed);
            saveDict.TryGetAttribute("entityStatePun.extraObj_attack_id", out extraObj_attack_id);
            saveDict.TryGetAttribute("entityStatePun.extraObj_attack_pos", ref extraObj_attack_pos);
            saveDict.TryGetAttribute("entityStatePun.extraObj_isFollow", out extraObj_isFollow);
        }

        /// <summary>
        /// Returns null both for the root object and for the key that IStateSaveable asks for.
        /// </summary>
        public GameObject GetRootObject() { return null; }
        public string GetKey() { return null; }
    }
}
