/*
 * Drives parallax cloud layers and a moon. Start scatters each cloud by up to one unit on every
 * axis, and after a one-second delay widens the wrap bounds from the camera controller. Each late
 * frame, the near, middle and far layer roots and the moon shift by a fraction of the camera's
 * movement since the last frame. Clouds also drift rightward on their own and wrap back to the
 * left bound. Layer following and drifting run only while IsStopCloud is false, and it starts
 * true. The moon follows even while IsStopCloud is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Solvenex{
	public class CloudView:MonoBehaviour{
		
		/// <summary>
		/// The drift speeds are units per second before the depth factor in LateUpdate is applied.
		/// </summary>
		public float nearby_speed_x = 0.08f;
		
		public float distant_speed_x = 0.03f;
		public float nearby_fallowCam_speed_y = 0.05f;
		/// <summary>
		/// A factor of 1 keeps a layer locked to the camera horizontally, and 0 leaves it fixed in
		/// the world; 0.8 and 0.99 fall in between.
		/// </summary>
		public float nearby_fallowCam_speed_x = 0.8f;
		public float distant_followCam_speed_y = 0.02f;
		public float distant_followCam_speed_x = 0.99f;
		public float moon_followCam_speed_x;
		public float moon_followCam_speed_y = 0.95f;
		
		public List<GameObject> nearby_list;
		public List<GameObject> distant_list;
		public float camera_min_x;
		public float camera_max_x;
		private bool isStart = false;


		private Transform nearby_transform;
		public Transform NearbyTransform{
			get{
				return nearby_transform;
			}
		}

		private Transform middle_transform;
		public Transform MiddleTransform {
			get
			{
				return middle_transform;
			}
		}

		private Transform distant_transform;
		private float max_z_order = 12f;
		private Vector3 cam_last_pos = Vector3.zero;
		public Transform moon;

		/// <summary>
		/// Starts true, so clouds stay still until some other code sets IsStopCloud to false.
		/// </summary>
		private bool isStopCloud = true;
		public bool IsStopCloud {
			set {
				isStopCloud = value;
			}
			get
			{
				return isStopCloud;
			}
		}

		private void Start(){
			int i = 0;
			nearby_transform = transform.Find("near");
			middle_transform = transform.Find("middle");
			distant_transform = transform.Find("far");
			
			for(i = 0; i < nearby_list.Count; i++) {
				GameObject node = nearby_list[i];
				Vector3 pos = node.transform.localPosition;
				float y = pos.y + Random.Range(-1.0f, 1.0f);
				float z = pos.z + Random.Range(-1.0f, 1.0f);
				float x = pos.x + Random.Range(-1.0f, 1.0f);
				node.transform.localPosition = new Vector3(x, y, z);
			}

			for(i = 0; i < distant_list.Count; i++) {
				GameObject node = distant_list[i];
				Vector3 pos = node.transform.localPosition;
				float y = pos.y + Random.Range(-1.0f, 1.0f);
				float z = pos.z + Random.Range(-1.0f, 1.0f);
				float x = pos.x + Random.Range(-1.0f, 1.0f);
				node.transform.localPosition = new Vector3(x, y, z);
			}
			StartCoroutine(StartDelay());
		}

		private IEnumerator StartDelay() {
			yield return new WaitForSeconds(1f);
			DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			// The bounds only widen and never shrink. The left wrap point ends at most 13 units
			// left of the camera's minimum x, and the right edge at least 2 units right of its
			// maximum.
			if(camera_min_x > ddSystem.camCtrl.cam_min_x - 13) {
				camera_min_x = ddSystem.camCtrl.cam_min_x - 13;
			}
			if(camera_max_x < ddSystem.camCtrl.cam_max_x + 2) {
				camera_max_x = ddSystem.camCtrl.cam_max_x + 2;
			}
			isStart = true;
		}

		private void LateUpdate(){
			if(isStart == false) {
				return;
			}
			// A zero last position means none has been recorded yet, so this frame only stores the
			// camera position.
			if(Vector3.zero == cam_last_pos) {
				cam_last_pos = Camera.main.transform.localPosition;
				return;
			}
			float distance_x = 0, distance_y = 0;
			if(cam_last_pos != Camera.main.transform.localPosition) {
				distance_x = Camera.main.transform.localPosition.x - cam_last_pos.x;
				distance_y = Camera.main.transform.localPosition.y - cam_last_pos.y;
			    if(!IsStopCloud){
					Vector3 posTemp = nearby_transform.localPosition;
					posTemp.x += (distance_x * nearby_fallowCam_speed_x);
					posTemp.y += (distance_y * nearby_fallowCam_speed_y);
					nearby_transform.localPosition = posTemp;

					posTemp = middle_transform.localPosition;
                    // The middle and far roots both use the distant factors.
                    posTemp.x += (distance_x * distant_followCam_speed_x);
                    posTemp.y += (distance_y * distant_followCam_speed_y);
                    middle_transform.localPosition = posTemp;

                    posTemp = distant_transform.localPosition;
                    posTemp.x += (distance_x * distant_followCam_speed_x);
					posTemp.y += (distance_y * distant_followCam_speed_y);
					distant_transform.localPosition = posTemp;
				}
				// The moon only follows on frames where the vertical step is below one unit, so a
				// larger upward jump leaves it in place.
				if(moon != null && distance_y < 1) {
					Vector3 posTemp = moon.localPosition;
					posTemp.x += (distance_x * moon_followCam_speed_x);
					posTemp.y += (distance_y * moon_followCam_speed_y);
					moon.localPosition = posTemp;
				}
			}
			cam_last_pos = Camera.main.transform.localPosition;
			if(!IsStopCloud){
				int i = 0;
				for(i = 0; i < nearby_list.Count; i++) {
					GameObject node = nearby_list[i];
					Vector3 node_pos = node.transform.localPosition;
					// A cloud past the right bound jumps back to camera_min_x with fresh y and z
					// jitter, which makes the drift loop.
					if(node_pos.x > camera_max_x) {
						float y = node_pos.y + Random.Range(-1.0f, 1.0f);
						float z = node_pos.z + Random.Range(-1.0f, 1.0f);
						node.transform.localPosition = new Vector3(camera_min_x, y, z);
					}
					else {
						// A negative z is clamped to 0 and written back, so the depth factor below
						// stays at or under 1.
						if(node_pos.z < 0) {
							node_pos.z = 0;
						}
						// The speed scales by cos(z/12). At z 0 a near cloud moves 0.08 per
						// second; at z 6 the factor is cos(0.5) ≈ 0.88, about 0.07 per second.
						node_pos.x += Mathf.Cos(node_pos.z / max_z_order) * nearby_speed_x * Time.deltaTime;
						node.transform.localPosition = node_pos;
					}
				}
			
				for(i = 0; i < distant_list.Count; i++) {
					GameObject node = distant_list[i];
					Vector3 node_pos = node.transform.localPosition;
					if(node_pos.x > camera_max_x) {
						float y = node_pos.y + Random.Range(-1.0f, 1.0f);
						float z = node_pos.z + Random.Range(-1.0f, 1.0f);
						node.transform.localPosition = new Vector3(camera_min_x, y, z);
					}
					else {
						if(node_pos.z < 0) {
							node_pos.z = 0;
						}
						node_pos.x += Mathf.Cos(node_pos.z / max_z_order) * distant_speed_x * Time.deltaTime;
						node.transform.localPosition = node_pos;
					}
				}
			}
			
			
		}
	}
}
