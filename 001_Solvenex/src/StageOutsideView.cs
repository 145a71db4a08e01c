/*
 * Scrolls an outside sky and tree layer horizontally in proportion to the camera's x movement.
 * Updates start 0.2 seconds after Start. Each frame, each layer that is set moves by the camera's
 * x change times its own factor, and the camera position is then stored for the next frame.
 */
using UnityEngine;
using System.Collections;

namespace Solvenex{
	public class StageOutsideView : MonoBehaviour {
		
		public GameObject outside_sky;
		public GameObject outside_tree;
		public float sky_move_speed_factor;
		public float tree_move_speed_factor;
		
		private bool isBegin;
		private Vector3 cam_pos_lastFrame;


		private void Start () {
			StartCoroutine(beginDelay());
		}
		
		private IEnumerator beginDelay(){
			yield return new WaitForSeconds(0.2f);
			isBegin = true;
		}
		
		private void Update () {
			if(!isBegin) {
				return;
			}
			if(Camera.main == null) {
				return;
			}
			// The stored position starts as the zero vector, so on the first active frame the
			// delta is the camera's whole x.
			float x_distance = (Camera.main.transform.position.x - cam_pos_lastFrame.x);
			
			if(x_distance != 0) {
				//tree
				float treeDelta = x_distance * tree_move_speed_factor;
				if(outside_tree != null) {
					Vector3 treePos = outside_tree.transform.position;
					treePos.x += treeDelta;
					outside_tree.transform.position = treePos;
				}
				//sky
				if(outside_sky != null) {
					float SkyDelta = x_distance * sky_move_speed_factor;
					Vector3 SkyPos = outside_sky.transform.position;
					SkyPos.x += SkyDelta;
					outside_sky.transform.position = SkyPos;
				}
			}
			cam_pos_lastFrame = Camera.main.transform.position;
		}
		
		
	}
	
}
