/*
 * Orders renderers on the "Entity" sorting layer by height each frame. SortingObj instances
 * register themselves here. While isSorting is on and a current stage exists, Update runs three
 * steps in this order: collect the registered objects that are active and in view, push each one's
 * z from its height above the stage's upper ground, then write each object's sortingOrder into its
 * renderers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class SortingOrderCtrl:MonoBehaviour{

		public bool isSorting = false;

		private DDSystem ddSystem;
		private List<SortingObj> sorting_obj_list;
		
		private List<SortingObj> need_sorting_list;

        private int render_Entity_Layer_ID;


        private void Awake() {
			sorting_obj_list = new List<SortingObj>();
			need_sorting_list = new List<SortingObj>();
		}

		private void Start(){
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Only renderers on this layer are touched by the steps below.
            render_Entity_Layer_ID = SortingLayer.NameToID("Entity");
        }
		
		private void Update(){
			if(!isSorting) {
				return;
			}
			if(ddSystem == null) {
				return;
			}
			if(ddSystem.stageCtrl == null) {
				return;
			}
			//has stage ?
			if(null == ddSystem.stageCtrl.cur_stage) {
				return;
			}
			//1.get , less operation&more effect 
			getNeedSortinbObjList();
			// sorting z_axis
			sortingZ_axis();
			// sorting 
			sorting_order();
		}

		private int getNeedSortinbObjList() {
			// Drops the first entry equal to null before the scan.
			sorting_obj_list.Remove(null);
			need_sorting_list.Clear();
            int removeIndex = -1;
            for (int i = 0; i < sorting_obj_list.Count; i++)
            {
                SortingObj sortObj = sorting_obj_list[i];
				if(sortObj != null && sortObj.sortingObject != null && sortObj.gameObject.activeInHierarchy && sortObj.IsInCamera()) {
					need_sorting_list.Add(sortObj);
				}else if(sortObj == null) {
                    removeIndex = i;
                }
			}
            // Only the last null index found in the scan is removed, so any other null entries are
            // dropped on later frames.
            if(removeIndex != -1)
            {
                sorting_obj_list.RemoveAt(removeIndex);
            }
            return need_sorting_list.Count;
		}
		
		private void sortingZ_axis(){
			int needsortObjCount = need_sorting_list.Count;
            float up_y = ddSystem.stageCtrl.cur_stage.up_ground_y;
            for (int j = 0; j < needsortObjCount; j++) 
            {
				SortingObj node = need_sorting_list[j];
				if(node == null) {
					continue;
				}
				if(!node.isNeedSetZ)
                {
					continue;
				}
				Vector3 pos = node.gameObject.transform.position;
				float calcul_y = pos.y - up_y;//计算的原点是地表y

				// Depth grows with height above the upper ground. An object 3 units above it gets
				// z ≈ 1.732, and one below it gets a negative z.
				pos.z = 0.57735f * calcul_y;
				node.gameObject.transform.position = pos;
			}
		}
		
		private void sorting_order(){
			int needsortObjCount = need_sorting_list.Count;
			for (int j = 0; j < needsortObjCount; j++) {
				SortingObj node = need_sorting_list[j];
				// Complex objects must be reset first, so the next loop can tell which renderers
				// still need an order.
				if(null != node && node.isSortingComplex) {
					//clear
					ClearOrderTraversal(node);
				}
			}
			List <Renderer> renderer_list = new List<Renderer>();
			for (int i = 0; i < need_sorting_list.Count; i++) {
				renderer_list.Clear();
				// This uses each object's cached renderer list, so renderers added since its last
				// refresh are not ordered here.
				setOrderTraversal(need_sorting_list[i],need_sorting_list[i].sortingOrder,need_sorting_list[i].isSortingComplex);
			}
		}

		/// <summary>
		/// Sorts need_sorting_list[low..high] by the sortingObject's world y in ascending order,
		/// partitioning recursively around the first element.
		/// </summary>
		private void QuickSort(int low,int high) {
			if (low >= high) {
				return;
			}
			int middle = QuickSortOnce(low, high);
			QuickSort(low, middle - 1);
			QuickSort(middle + 1, high);
		}
		
		private int QuickSortOnce(int low, int high) {
			//base y by down
			SortingObj temp = need_sorting_list[low];
			float comparisonNum = need_sorting_list[low].sortingObject.transform.position.y;
			while (low < high) {
				// Entries from the right that are at or above the pivot stay put, and the first
				// lower one moves into the hole on the left. The left scan then sends a higher one
				// back into the right hole.
				while (need_sorting_list[high].sortingObject.transform.position.y >= comparisonNum && high > low) {
					high--;
				}
				need_sorting_list[low] = need_sorting_list[high];
				while (need_sorting_list[low].sortingObject.transform.position.y <= comparisonNum && high > low) {
					low++;
				}
				need_sorting_list[high] = need_sorting_list[low];
			}
			need_sorting_list[low] = temp;
			return high;
		}

		private void setOrderTraversal(SortingObj sortObj,int order,bool isComplex) {	
			Renderer[] renderers = sortObj.obj_renderer_list;
            for (int i = 0, length = renderers.Length; i < length; i++) 
			{
                Renderer render = renderers[i];
				if (render != null && render.sortingLayerID == render_Entity_Layer_ID) {
					// For complex objects, only renderers still at -1 after the reset take the
					// order. A renderer already given an order earlier in this pass keeps it.
					if(isComplex) {
						if(render.sortingOrder == -1) {
							render.sortingOrder = order;
						}
					}else {
							render.sortingOrder = order;
					}
				}
			}
		}

        /// <summary>
        /// Does the same job as the other overload, but fills the supplied list with a fresh
        /// child-renderer query instead of reading the cached array.
        /// </summary>
        private void setOrderTraversal(SortingObj sortObj, int order, bool isComplex, List<Renderer> renderer_list)
        {
            sortObj.GetComponentsInChildren<Renderer>(renderer_list);
            for (int i = 0, length = renderer_list.Count; i < length; i++)
            {
                Renderer render = renderer_list[i];
                if (render != null && render.sortingLayerID == render_Entity_Layer_ID)
                {
                    if (isComplex)
                    {
                        if (render.sortingOrder == -1)
                        {
                            render.sortingOrder = order;
                        }
                    }
                    else
                    {
                        render.sortingOrder = order;
                    }
                }
            }
        }


        /// <summary>
        /// Resets to -1 every Entity-layer renderer under the object, using a fresh query rather
        /// than the cache.
        /// </summary>
        private void ClearOrderTraversal(SortingObj sortingObj) {
			Renderer[] render_l = sortingObj.GetComponentsInChildren<Renderer>();
            for (int i = 0, length = render_l.Length; i < length; i++)
            {
                Renderer render = render_l[i];
				if (render != null && render.sortingLayerID == render_Entity_Layer_ID) {
					render.sortingOrder = -1;
				}
			}
		}
		

		public void addSortingObj(SortingObj sorting_obj) {
			// Creates the list here in case a SortingObj registers before Awake has run.
			if(null == sorting_obj_list) {
				sorting_obj_list = new List<SortingObj>();
			}
			sorting_obj_list.Add(sorting_obj);
		}	
		
		public void removeSortingObj(SortingObj sorting_obj) {
			sorting_obj_list.Remove(sorting_obj);
		}

	}

}
