/*
 * Lets the local hero focus on an item while the hero's shadow overlaps the item's trigger,
 * without picking it up. While contact lasts, a chain of guard checks runs, and among overlapping
 * items the one with the highest PickUpOrder is kept as hero.FocusItemOnGround. Leaving the
 * trigger clears that focus. A 30-frame countdown, restarted by Item.Discard, delays focus after
 * spawn or drop.
 */
using UnityEngine;

namespace Solvenex
{
    public class ItemCollideConfirmPickup : MonoBehaviour
    {
        private DropEntity m_dropEnt;
        /// <summary>
        /// Counted in frames rather than seconds, minus one per Update, so the delay depends on
        /// frame rate.
        /// </summary>
        private float i_frame = 30;
        Item item;

        // Use this for initialization
        void Start()
        {
            item = transform.parent.GetComponent<Item>();
            if (null != transform.parent)
            {
                m_dropEnt = transform.parent.GetComponent<DropEntity>();
            }
        }

        // Update is called once per frame
        void Update()
        {
            i_frame--;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {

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

            if (i_frame > 0)
            {
                return;
            }

            if (item.isPickup)
            {
                return;
            }

            if (!other.gameObject.CompareTag("hero_shadow"))
            {
                return;
            }

            // The parent of the hero_shadow collider is expected to carry both the Rigidbody2D and
            // the Hero.
            Rigidbody2D rg = other.transform.parent.GetComponent<Rigidbody2D>();
            if (null == rg)
            {
                return;
            }

            Hero hero = rg.GetComponent<Hero>();
            if (null == hero)
            {
                return;
            }

            if (!hero.IsAlive)
            {
                return;
            }

            if (!hero.IsOwner)
            {
                return;
            }

            if (hero.m_isTalking)
            {
                return;
            }

            // For example, a hero focused on a Coin (0) who touches an Equip (5) switches to the
            // equipment; an equal order keeps the item focused first.
            if (null == hero.FocusItemOnGround)
            {
                hero.FocusItemOnGround = item;
            }
            else
            {
                if (item.PickUpOrder > hero.FocusItemOnGround.PickUpOrder)
                {
                    hero.FocusItemOnGround = item;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (null != m_dropEnt && !m_dropEnt.photonView.isActived)
            {
                return;
            }

            if (null != m_dropEnt && m_dropEnt.IsDropping)
            {
                return;
            }

            if (!other.gameObject.CompareTag("hero_shadow"))
            {
                return;
            }

            Rigidbody2D rg = other.transform.parent.GetComponent<Rigidbody2D>();
            if (null == rg)
            {
                return;
            }

            Hero hero = rg.GetComponent<Hero>();
            if (null == hero)
            {
                return;
            }

            if (!hero.IsOwner)
            {
                return;
            }

            // Clears focus only when it is empty or is this item, so leaving one item does not
            // drop focus held by another overlapping item.
            if (null == hero.FocusItemOnGround || hero.FocusItemOnGround == item)
            {
                hero.FocusItemOnGround = null;
            }
        }

        public void resetTimer()
        {
            i_frame = 30;
        }

        public float getI_timer()
        {
            return i_frame;
        }
    }
}
