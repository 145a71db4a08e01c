/*
 * Registers an object with the sorting controller and keeps a y-based render order for it. Lower
 * objects get higher orders. Start and Update compute the order and refresh the cached renderer
 * list. The controller later reads IsInCamera, sortingOrder and obj_renderer_list, and OnDestroy
 * unregisters the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class SortingObj:MonoBehaviour{

		public bool isSortingComplex = false;	// obj have complex parts?
		public GameObject sortingObject;	// obj to decide y-position

        private bool isMustSorting;

        [System.NonSerialized]
        public Renderer[] obj_renderer_list;
        [System.NonSerialized]
        public int sortingOrder;
        private int random_add_order;

        public bool isNeedSetZ = true;

        /// <summary>
        /// These objects are refreshed every frame; the others are refreshed about once a second.
        /// </summary>
        private bool isUpdateEachFrame;
        private float next_update_timer;

        private void Start(){
			if(null == sortingObject) {
				sortingObject = gameObject;
			}
			DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			if(ddSystem.sortingCtrl == null) {
                return;
            }
			ddSystem.sortingCtrl.addSortingObj(this);

            if (transform.childCount > 5)
            {
                isMustSorting = true;
            }
            else
            {
                isMustSorting = false;
            }
            obj_renderer_list = GetComponentsInChildren<Renderer>();
            // Objects whose name contains one of these words refresh their renderers every frame.
            if(transform.name.Contains("hero") || transform.name.Contains("character") || transform.name.Contains("boss")||transform.name.Contains("DemonTheLord") || transform.name.Contains("GoblinKing")) {
                isUpdateEachFrame = true;
            }
            else {
                isUpdateEachFrame = false;
            }
            // A random first delay of 0.5 to 1 second spreads the periodic refreshes across
            // frames.
            next_update_timer = Random.Range(0.5f,1f);

            random_add_order = Random.Range(0,10);
            // Take y = 1.234: -123.4 truncates to -123, times 10 is -1230, and adding 6000 gives
            // 4770. The random 0 to 9 then separates objects at the same height.
            sortingOrder = (int)(-sortingObject.transform.position.y * 100f) * 10 + random_add_order+6000;
        }
		
		private void Update(){
            if(isUpdateEachFrame) {
                obj_renderer_list = GetComponentsInChildren<Renderer>();
            }else if(next_update_timer > 0) {
                next_update_timer -= Time.deltaTime;
            }
            else {
                next_update_timer = 1;
                obj_renderer_list = GetComponentsInChildren<Renderer>();
            }

			if(null == sortingObject) {
				return;
			}
			sortingOrder = (int)(-sortingObject.transform.position.y * 100f) * 10 + random_add_order+6000;
		}
		
		private void OnDestroy() {
			GameObject system = GameObject.Find("system");
			if(system != null) {
				DDSystem ddSystem = system.GetComponent<DDSystem>();
				if(ddSystem != null && ddSystem.sortingCtrl != null) {
					ddSystem.sortingCtrl.removeSortingObj(this);
				}
			}
		}
		
		/// <summary>
		/// Reports whether the controller should sort this object this frame.
		/// </summary>
		public bool IsInCamera(){
			if(sortingObject == null) {
				return false;
			}

            if (isMustSorting == true)
            {
                return true;
            }

            // Objects with many children always count as visible, whatever their position.
            if (this.transform.childCount >= 4) {
                return true;
            }

            if (Camera.main == null) {
				return false;
			}
			
			Vector3 obj_pos = sortingObject.transform.position;
			Vector3 cam_pos = Camera.main.transform.position;
			float half_height = Camera.main.orthographicSize;
			// The visible box is 2.3 times the half height on each side in x, and the half height
			// plus 2 in y. With orthographicSize 5 the box is ±11.5 by ±7.
			float half_width = half_height * 2.3f;
			float delta_height = half_height + 2f;
			if(	obj_pos.x < cam_pos.x - half_width ||
			   	obj_pos.x > cam_pos.x + half_width ||
			   	obj_pos.y < cam_pos.y - delta_height ||
			   	obj_pos.y > cam_pos.y + delta_height) {
				return false;
			}	    
			return true;
		}

		/// <summary>
		/// Any zero or positive dir faces right and any negative dir faces left. The side is stored
		/// in the z scale and applied by rotating 180 degrees about y.
		/// </summary>
		public void changeDir(int dir) {
			if(dir>= 0) {
				dir = 1;
			}
			else {
				dir = -1;
			}
			Vector3 scale = transform.localScale;
			scale.z = dir;
			transform.localScale = scale;
			if(dir > 0) {
				Quaternion rote = Quaternion.Euler(new Vector3(0, 0, 0));
				transform.localRotation = rote;
			}else {
				Quaternion rote = Quaternion.Euler(new Vector3(0, 180, 0));
				transform.localRotation = rote;
			}
		
		}
	}
}
