/*
 * Picks up an item automatically when the local, living hero's shadow touches its trigger, after a
 * 0.3-second delay and once the item is ready and not dropping. While contact lasts it calls
 * hero.OwnerPickUp with the item's PhotonView ID on each physics step; isPickup is not checked
 * here.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class ItemCollidePickup : MonoBehaviour
    {
        private DropEntity m_dropEnt;
        /// <summary>
        /// Seconds, counted down with Time.deltaTime.
        /// </summary>
        private float i_timer = 0.3f;
        Item item;
        // Use this for initialization
        void Start()
        {
            if (null != transform.parent)
            {
                m_dropEnt = transform.parent.GetComponent<DropEntity>();
            }

            // The item is taken from the Rigidbody2D this collider belongs to, so the trigger may
            // sit on a child object.
            item = GetComponent<Collider2D>().attachedRigidbody.GetComponent<Item>();
        }

        // Update is called once per frame
        void Update()
        {
            i_timer -= Time.deltaTime;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (null == item)
            {
                return;
            }

            if (!item.IsReadyForEachClients_AlwaysTrueOnOthers)
            {
                return;
            }

            if (null != m_dropEnt && !m_dropEnt.photonView.isActived)
            {
                return;
            }

            if (null != m_dropEnt && m_dropEnt.IsDropping)
            {
                return;
            }

            if (i_timer > 0)
            {
                return;
            }

            if (!other.gameObject.CompareTag("hero_shadow") || null == other.attachedRigidbody)
            {
                return;
            }

            Hero hero = other.attachedRigidbody.GetComponent<Hero>();

            if (null == hero || !hero.IsAlive)
            {
                return;
            }

            if (!hero.IsOwner)
            {
                return;
            }

            hero.OwnerPickUp(item.GetComponent<PhotonView>().ViewID);
        }
    }
}
