/*
 * Keeps an item resting on a pedestal. It finds an Item among the parent's children, places it on
 * the pedestal, shows a shadow and resizes the item's shadow collider. After a half-second delay
 * it checks each frame whether the item has been picked up or destroyed, restores the collider and
 * looks for a replacement. When no item remains, the pedestal is recorded once as empty in the
 * profile.
 */
using UnityEngine;

namespace Solvenex
{
    public class ItemPedestalCollidePickup : MonoBehaviour
    {
        public GameObject item_sorting_obj;
        private Item item;
        private Transform item_shadow;
        private DDSystem ddSystem;
        private float check_timer = 0.5f;
        /// <summary>
        /// Starts true, so a pedestal that never held an item never writes the profile; it is
        /// cleared whenever an item is placed.
        /// </summary>
        private bool isHadSave = true;

        // Use this for initialization
        void Start()
        {
            item = transform.parent.GetComponentInChildren<Item>();
            item_shadow = transform.parent.Find("noumenon/itemShadow");
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            if (item != null)
            {
                isHadSave = false;
                Vector3 pos = Vector3.zero;
                pos.y = 0.05f;
                pos.z = -0.1f;
                item.transform.localPosition = pos;
                item_shadow.gameObject.SetActive(true);
                // A larger collider while the item sits on the pedestal; it goes back to 2 x 2
                // once the item is picked up.
                item.transform.Find("shadow").GetComponent<BoxCollider2D>().size = new Vector2(7.5f, 4.5f);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // A one-time start-up delay; once it runs out the timer is never reset.
            if (check_timer > 0)
            {
                check_timer -= Time.deltaTime;
                return;
            }
            if (item != null)
            {
                if (!item.isPickup)
                {
                    // Until pickup the item sorts with the pedestal's sorting object; after pickup
                    // it sorts as itself.
                    item.GetComponent<SortingObj>().sortingObject = item_sorting_obj;
                }
                else
                {
                    item.GetComponent<SortingObj>().sortingObject = item.gameObject;
                }
            }

            if (item == null || item.isPickup)  //当拾取或者死亡时
            {
                if (item != null && item.isPickup)
                {
                    item.transform.Find("shadow").GetComponent<BoxCollider2D>().size = new Vector2(2.0f, 2.0f);
                }

                //重置
                item = transform.parent.GetComponentInChildren<Item>();
                item_shadow.gameObject.SetActive(false);
                if (item != null)
                {
                    isHadSave = false;
                    Vector3 pos = Vector3.zero;
                    pos.y = 0.05f;
                    pos.z = -0.1f;
                    item.transform.localPosition = pos;
                    item_shadow.gameObject.SetActive(true);
                    item.transform.Find("shadow").GetComponent<BoxCollider2D>().size = new Vector2(7.2f, 5.0f);
                }
                //支持NetPlayer拾取此item，保存持久数据
                else
                {
                    // The empty state is saved once each time the pedestal empties, so the profile
                    // is not rewritten every frame.
                    if (!isHadSave)
                    {
                        isHadSave = true;
                        ddSystem.profileMgr.profileHolder.SetCurStageChest(transform.parent.name, false);
                    }
                }
            }
        }
    }
}
