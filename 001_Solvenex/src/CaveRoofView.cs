/*
 * Keeps this object just above the top edge of the orthographic main camera, adding a small lift
 * that grows as the camera climbs from the stage's lowest camera y toward its upper ground y.
 * Movement pauses while a stage change is running.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex{
	public class CaveRoofView:MonoBehaviour{

		public float roof_const_offset = 0.65f;

		private Camera main_camera;
		private float camera_half_height;
		private Vector3 roof_pos;
		private float camera_min_y;
		private float camera_delta_y;
		private const float roof_offset_y = 0.2f;

		private DDSystem ddSystem;

		private void Start(){
			main_camera = Camera.main;
			camera_half_height = main_camera.orthographicSize;
			roof_pos = transform.position;

			GameStage stage = GameObject.Find("stage").GetComponent<GameStage>();
			camera_delta_y = stage.up_ground_y - stage.camera_min_y;
			camera_min_y = stage.camera_min_y;
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}

		private bool isInit = false;
		private bool isStop = false;
		private void LateUpdate(){
			// The first frame with no stage change is skipped. The frame a change begins sets the
			// freeze, and the frame it ends clears the freeze and is also skipped.
			if(isInit == false && !ddSystem.stageCtrl.IsStageChanging)
            {
				isInit = true;
				return;
			}else if(isInit == true && ddSystem.stageCtrl.IsStageChanging && !isStop) {
				isStop = true;
				return;
			}
			else if(isInit == true && !ddSystem.stageCtrl.IsStageChanging && isStop) {
				isStop = false;
				return;
			}
			if (isStop) {
				return;
			}

			if (null == main_camera) {
				main_camera = Camera.main;
			}
			// With camera_min_y 0, up_ground_y 10 and the camera at y 5, the lift is 5/10*0.2 =
			// 0.1; with half height 5 the roof sits at 5+5+0.1+0.65 = 10.75.
			float delta_y = (main_camera.transform.position.y - camera_min_y) / camera_delta_y * roof_offset_y;
			roof_pos.y = main_camera.transform.position.y + camera_half_height + delta_y + roof_const_offset;
			transform.position = roof_pos;
		}
	}

}
