/*
 * Start finds the item shadow under the parent's noumenon child and the DDSystem. Update does
 * nothing beyond counting down a one-second delay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex {
    public class PVP_Pedestal_CollidePickup : MonoBehaviour
    {
        public GameObject item_sorting_obj;

        private Item item;
        private float check_timer = 1.0f;
        private Transform item_shadow;
        private DDSystem ddSystem;

        void Start()
        {
            item_shadow = this.transform.parent.Find("noumenon/itemShadow");
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            
        }

        // Update is called once per frame
        void Update()
        {
            // Returns every frame until about one second has passed.
            if(check_timer > 0){
                check_timer -= Time.deltaTime;
                return;
            }

        }
    }
}
