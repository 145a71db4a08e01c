/*
 * Base class for treasure items. It caches the item's Props and the scene's DDSystem, found on the
 * object named system, for use by subclasses.
 */
using UnityEngine;

namespace Solvenex
{
    public class PropTreasure : Photon.Pun.MonoBehaviourPun
    {
        protected DDSystem ddSystem;

        protected Props props;

        void Awake()
        {
            if (props == null)
                props = GetComponent<Props>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        protected virtual void Start()
        {
            
        }

        /// <summary>
        /// Subclasses call this first so props is available before they use it.
        /// </summary>
        protected virtual void PickUp()
        {
            if (props == null)
                props = GetComponent<Props>();
        }
    }
}
