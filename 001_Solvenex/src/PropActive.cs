/*
 * Base class for usable props. Start caches the DDSystem on the object named system and the
 * sibling Props for subclasses, so any override of Start must call base.Start.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PropActive : MonoBehaviourPun
    {
        protected DDSystem ddSystem;
        protected Props props;
        public bool isNeedTrap;

        public virtual void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            props = GetComponent<Props>();
        }

        public virtual void Use()
        {
        }
    }
}
