/*
 * Component that attaches a DamageSourceInfo record to a GameObject.
 */
using UnityEngine;

namespace Solvenex {
    public class DamageSourceCom : MonoBehaviour {
        public DamageSourceInfo damageSourceInfo;
    }
}
