/*
 * After the normal potion use, drinking also removes each noumenon child whose name starts with
 * Debuff.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex {
    public class NaturalPotion : Potion {
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void UseItem(int seed) {
            base.UseItem(seed);
            // The children are collected first so the hierarchy is not changed mid-iteration.
            // SetActive(false) hides each one immediately, because Destroy finishes only at frame
            // end.
            List<Transform> list = new List<Transform>();
            foreach (Transform child in Owner.transform.Find("noumenon")) {
                if (child.name.StartsWith("Debuff"))
                    list.Add(child);
            }
            foreach (var child in list) {
                Component temp = child;
                temp.gameObject.SetActive(false);
                Destroy(temp.gameObject);
            }
        }
    }
}
