/*
 * Builds a horizontal row of middle-ground tiles and scrolls it with the camera. Start centres
 * this object and tile_num - 1 copies on x 0 and removes MiddleView from each copy, so this
 * instance alone moves them all. Each frame, every tile shifts by the camera's x movement times
 * v_rate, and nothing moves until the camera has moved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class MiddleView:MonoBehaviour{
        [System.NonSerialized]
		public int tile_num = 1;

		public float v_rate = 1;
		public float width;
		[SerializeField]
		private float init_y;
		

		private Vector3 cam_last_pos = Vector3.zero;

		private List<GameObject> middleV_list;
		
		private void Start(){
			middleV_list = new List<GameObject>();
			middleV_list.Add(gameObject);
			// The spacing is width - 0.01, so adjacent tiles overlap slightly. With tile_num 2 and
			// width 8, the tiles sit at -3.995 and 3.995.
			transform.localPosition = new Vector3(-(width - 0.01f) * (tile_num - 1) / 2f, init_y, 0.5f);
			for(int i = 1; i < tile_num; i++) {
				GameObject cpy = GameObject.Instantiate(gameObject);
				GameObject.DestroyImmediate(cpy.GetComponent<MiddleView>());
				cpy.transform.localPosition = new Vector3((width - 0.01f) * (i - (tile_num - 1) / 2f) , init_y, 0.5f + 0.002f * tile_num);
				cpy.transform.parent = transform.parent;
				middleV_list.Add(cpy);
            }

			// From here on, width is the span of the whole row.
			width *= tile_num;

        }

		private void Update(){

			// The zero vector marks "no camera position stored yet", so the first frame only
			// records it.
			if(Vector3.zero == cam_last_pos) {
				cam_last_pos = Camera.main.transform.localPosition;
				return;
			}
				if(cam_last_pos == Camera.main.transform.localPosition) {
					return;
				}

				float distance_x = (Camera.main.transform.localPosition.x - cam_last_pos.x) * v_rate;
				for(int i = 0; i < middleV_list.Count; i++) {
					Vector3 pos = middleV_list[i].transform.localPosition;
					pos.x = pos.x + distance_x;
					middleV_list[i].transform.localPosition = pos;
				}
				cam_last_pos = Camera.main.transform.localPosition;
			}
	}
}
