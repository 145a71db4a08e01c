/*
 * Spins the object about Z by a per-frame step fixed from Start's frame time, holding X and Y at
 * zero.
 */
using UnityEngine;

public class AlwaysRotate : MonoBehaviour {

	private float RotateByAngle;

	void Start () {
		RotateByAngle = -Time.deltaTime * vSpeed;
	}
	void Update () {
		Vector3 angle = transform.rotation.eulerAngles;
		angle.x = 0f;
		angle.y = 0f;
		angle.z += RotateByAngle;
		transform.rotation = Quaternion.Euler(angle);
	}

	public float vSpeed = 5f;
}
