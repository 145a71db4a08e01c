/*
 * Records where a piece of damage came from: its owner, its source type, and weapon, item and
 * skill names. FlyingObj writes and reads this record with SetSaveState and RestoreState on its
 * own state dictionary, so these five keys share that dictionary with FlyingObj's keys.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex {
    public class DamageSourceInfo : IStateSaveable {
        public Transform owner;
        public DamageSourceType source;
        public string weaponName;
        public string itemName;
        public string skillName;

        public void SetSaveState(TorritroStateObject saveDict) {
            // The owner is saved as its scene path. A missing owner or name goes through
            // Utility.ParseToLudeoNull, and RestoreState reverses that with
            // Utility.ParseFromLudeoNull.
            saveDict.SetAttribute("owner", Utility.ParseToLudeoNull(owner != null ? Utility.GetGameObjectPath(owner.gameObject) : null));
            saveDict.SetAttribute("source", (int)source);
            saveDict.SetAttribute("weaponName", Utility.ParseToLudeoNull(weaponName));
            saveDict.SetAttribute("itemName", Utility.ParseToLudeoNull(itemName));
            saveDict.SetAttribute("skillName", Utility.ParseToLudeoNull(skillName));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict) {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict) {
            string ownerStr;
            saveDict.TryGetAttribute("owner", out ownerStr);
            // The owner is found again by path with GameObject.Find, which sees only active
            // objects; if nothing matches, owner becomes null.
            owner = GameObject.Find(Utility.ParseFromLudeoNull(ownerStr))?.transform;

            int source;
            saveDict.TryGetAttribute("source", out source);
            this.source = (DamageSourceType)source;

            string weaponNameStr;
            saveDict.TryGetAttribute("weaponName", out weaponNameStr);
            this.weaponName = Utility.ParseFromLudeoNull(weaponNameStr);

            string itemNameStr;
            saveDict.TryGetAttribute("itemName", out itemNameStr);
            this.itemName = Utility.ParseFromLudeoNull(itemNameStr);

            string skillNameStr;
            saveDict.TryGetAttribute("skillName", out skillNameStr);
            this.skillName = Utility.ParseFromLudeoNull(skillNameStr);
        }

        /// <summary>
        /// Both return null, and FlyingObj saves this record inside its own entry instead.
        /// </summary>
        public GameObject GetRootObject() {
            return null;
        }
        public string GetKey() {
            return null;
        }
    }
}
