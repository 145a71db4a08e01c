/*
 * Builds a horizontal strip of background tiles and scrolls it with the camera. Start moves this
 * object and tile_num - 1 copies into a row centred on x 0. Each copy has its DistantView
 * component stripped, so only this instance moves the whole list. Every frame, each tile shifts by
 * the camera's x movement times v_rate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class DistantView:MonoBehaviour{
        [System.NonSerialized]
		public int tile_num = 1;

		public float v_rate = 1;
		public float width;
		[SerializeField]
		private float init_y;
		

		private Vector3 cam_last_pos = Vector3.zero;

		private List<GameObject> distanV_list;
		
		private void Start(){
			distanV_list = new List<GameObject>();
			distanV_list.Add(gameObject);
			// Tiles are spaced at width - 0.01 so neighbours overlap slightly. With tile_num 3 and
			// width 10, the tiles sit at -9.99, 0 and 9.99.
			transform.localPosition = new Vector3(-(width - 0.01f) * (tile_num - 1) / 2f, init_y, 0.5f);
			for(int i = 1; i < tile_num; i++) {
				GameObject cpy = GameObject.Instantiate(gameObject);
				GameObject.DestroyImmediate(cpy.GetComponent<DistantView>());
				// Copies get z 0.5 + 0.002*tile_num, a little apart from the original at 0.5.
				cpy.transform.localPosition = new Vector3((width - 0.01f) * (i - (tile_num - 1) / 2f) , init_y, 0.5f + 0.002f * tile_num);
				cpy.transform.parent = transform.parent;
				distanV_list.Add(cpy);
            }

			// After this line, width holds the strip's full span rather than a single tile's.
			width *= tile_num;

        }

		private void Update(){

			if(Vector3.zero == cam_last_pos) {
				cam_last_pos = Camera.main.transform.localPosition;
				return;
			}
				if(cam_last_pos == Camera.main.transform.localPosition) {
					return;
				}

				// A v_rate of 1 moves the strip exactly with the camera's x, while smaller values
				// let it lag behind.
				float distance_x = (Camera.main.transform.localPosition.x - cam_last_pos.x) * v_rate;
				for(int i = 0; i < distanV_list.Count; i++) {
					Vector3 pos = distanV_list[i].transform.localPosition;
					pos.x = pos.x + distance_x;
					distanV_list[i].transform.localPosition = pos;
				}
				cam_last_pos = Camera.main.transform.localPosition;
			}
	}
}
