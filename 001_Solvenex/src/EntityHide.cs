/*
 * Keeps an object invisible until ReShow is called. Awake gathers every SpriteRenderer in the
 * hierarchy and notes which were enabled. LateUpdate runs after all Update calls and switches
 * every one of them off each frame while hidden. ReShow turns back on only the renderers that were
 * enabled at Awake, restores a Hero's weapon and shadow collider, and removes this component.
 */
using UnityEngine;
using ND;
using System.Collections.Generic;
using Photon;
using DrareRix;

namespace Solvenex
{
    public class EntityHide : MonoBehaviour
    {
        private List<SpriteRenderer> sr_list;
        /// <summary>
        /// Holds every renderer found at Awake, while sr_list holds only those enabled at that
        /// time, which are the ones ReShow restores.
        /// </summary>
        private List<SpriteRenderer> sr_all_list;
        private BoxCollider2D shadow_collider;
        private bool isHide = true;
        void Awake()
        {
            if (sr_list == null)
            {
                sr_list = new List<SpriteRenderer>();
            }
            if (sr_all_list == null)
            {
                sr_all_list = new List<SpriteRenderer>();
            }
            setup_sr_list(transform);
            // On a Hero, the weapon is hidden through HumanAppearance and the shadow collider is
            // disabled while the object is hidden.
            if (GetComponent<Hero>() != null)
            {
                GetComponent<HumanAppearance>().HideWeapon();
                shadow_collider = GetComponent<Hero>().ShadowCollider;
                if (shadow_collider != null)
                {
                    shadow_collider.enabled = false;
                }
            }
            isHide = true;
        }

        void Start()
        {

        }

        public void ReShow()
        {
            isHide = false;
            for (int i = 0; i < sr_list.Count; i++)
            {
                if (sr_list[i] != null)
                    sr_list[i].enabled = true;
            }
            if (GetComponent<Hero>() != null)
            {
                GetComponent<HumanAppearance>().ShowWeapon();
                // Fetched again if Awake found none.
                if (shadow_collider == null)
                {
                    shadow_collider = GetComponent<Hero>().ShadowCollider;
                }
                if (shadow_collider != null)
                {
                    shadow_collider.enabled = true;
                }
            }
            // Destroying the component ends the hiding done in LateUpdate for good; hiding the
            // object again needs a new component.
            Destroy(this);
        }

        void LateUpdate()
        {
            if (isHide)
            {
                for (int i = 0; i < sr_all_list.Count; i++)
                {
                    if (sr_all_list[i] != null)
                        sr_all_list[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Depth-first walk over the whole hierarchy, so renderers on disabled children are
        /// collected as well.
        /// </summary>
        private void setup_sr_list(Transform t)
        {
            SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr_all_list.Add(sr);
                if (sr.enabled)
                {
                    sr_list.Add(sr);
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                setup_sr_list(child);
            }
        }
    }
}
