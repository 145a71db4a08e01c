/*
 * Switches two object groups in opposite directions: ShowStageWay activates stageWayObjects and
 * deactivates sceneObjects, and HideStageWay does the reverse. Null entries and null or empty
 * arrays are skipped.
 */
using UnityEngine;

namespace Solvenex
{
	public class StageWayObjects : MonoBehaviour 
	{
		public StageWay stageWay;
		public GameObject[] stageWayObjects;
		public GameObject[] sceneObjects;

		void Awake ()
		{
			// A StageWay assigned in the inspector is kept; GetStageWay instead always overwrites
			// it with the component on this GameObject, which may be null.
			if (stageWay == null) {
				stageWay = this.transform.GetComponent<StageWay> ();
			}
		}

		public void GetStageWay ()
		{
			stageWay = this.transform.GetComponent<StageWay> ();
		}

		public void ShowStageWay ()
		{
			if (stageWayObjects != null && stageWayObjects.Length > 0) {
				foreach (GameObject o in stageWayObjects) {
					if (o != null) {
						o.SetActive (true);
					}
				}
			}

			if (sceneObjects != null && sceneObjects.Length > 0) {
				foreach (GameObject o in sceneObjects) {
					if (o != null) {
						o.SetActive (false);
					}
				}
			}
		}

		public void HideStageWay ()
		{
			if (stageWayObjects != null && stageWayObjects.Length > 0) {
				foreach (GameObject o in stageWayObjects) {
					if (o != null) {
						o.SetActive (false);
					}
				}
			}

			if (sceneObjects != null && sceneObjects.Length > 0) {
				foreach (GameObject o in sceneObjects) {
					if (o != null) {
						o.SetActive (true);
					}
				}
			}
		}
	}
}
