/*
 * Lays out the nearby ground tiles in a centred row and closes the row off with invisible side
 * walls. Start places this object and tile_num - 1 copies end to end with no overlap, removing
 * NearbyView from each copy. It then adds a "wall"-tagged object with two kinematic box colliders
 * just beyond the row's outer edges.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class NearbyView:MonoBehaviour{
        [System.NonSerialized]
		public int tile_num = 1;

		public float width;
		public float height;
		public float top_blank = 1;
		private float init_y;
	
		private void Start(){
			// With tile_num 3 and width 10, the tiles sit at -10, 0 and 10, for a total width of
			// 30.
			transform.localPosition = new Vector3(-width * (tile_num - 1) / 2f, init_y, 0.5f);
			for(int i = 1; i < tile_num; i++) {
				GameObject cpy = GameObject.Instantiate(gameObject);
				GameObject.DestroyImmediate(cpy.GetComponent<NearbyView>());
				cpy.transform.localPosition = new Vector3(width * (i - (tile_num - 1) / 2f) , init_y, 0.5f + 0.002f * tile_num);
				cpy.transform.parent = transform.parent;
			}

			float total_width = width * tile_num;

			GameObject wall = new GameObject("wall");
			wall.transform.parent = transform.parent;
			wall.transform.localPosition = Vector3.zero;
			wall.tag = "wall";
			wall.AddComponent<BoxCollider2D>();
			wall.AddComponent<BoxCollider2D>();
			// The first collider guards the left edge and the second the right edge.
			BoxCollider2D[] boxs = wall.GetComponents<BoxCollider2D>();
			// Each wall is 1 unit wide and centred 0.4 past the edge. For a total width of 30 the
			// centres are at ±15.4, and the walls are one unit taller than height.
			boxs[0].offset = new Vector2(-(total_width / 2f) - 0.4f, 0);
			boxs[0].size = new Vector2(1f, height + 1f);
			boxs[1].offset = new Vector2(total_width / 2f + 0.4f, 0);
			boxs[1].size = new Vector2(1f, height + 1f);
			wall.AddComponent<Rigidbody2D>();
			wall.GetComponent<Rigidbody2D>().isKinematic = true;
		}

		private void Update(){
			
		}

		
	}
}
