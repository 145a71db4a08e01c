/*
 * Moves a camera RTS-style each frame: left drag pans it over the ground, the scroll wheel dollies
 * it along its view axis, and right drag orbits it around a pivot distance units ahead. Zooming
 * changes distance by the same amount the camera moves, so the pivot stays where it was.
 */
using UnityEngine;


public class MouseOrbit_ForRTS_CSharp : MonoBehaviour
{
    public float ZoomSpeed = 10.0f;
    public float MovingSpeed = 0.5f;
    public float RotateSpeed = 1.0f;
    public float distance = 5.0f;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            float moveX = Input.GetAxis("Mouse X") * MovingSpeed;
            float moveZ = Input.GetAxis("Mouse Y") * MovingSpeed;
            // Only the yaw is used, so panning stays horizontal however far the camera is pitched.
            Quaternion moveON = Quaternion.Euler(0, this.transform.rotation.eulerAngles.y, 0);
            this.transform.position = moveON * new Vector3(-moveX, 0, -moveZ) + this.transform.position;
        }


        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            float value = -Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed;
            this.transform.Translate(0, 0, -value);
            distance += value;
        }

        if (Input.GetMouseButton(1))
        {
            float leftX = Input.GetAxis("Mouse X") * RotateSpeed;
            float leftZ = -Input.GetAxis("Mouse Y") * RotateSpeed;
            // The pivot is computed before rotating and the position is rebuilt from it
            // afterwards, so the camera swings around that point instead of spinning in place.
            Vector3 originPoint = (this.transform.rotation * new Vector3(0, 0, distance) + transform.position);
            this.transform.Rotate(0, leftX, 0, Space.World);
            this.transform.Rotate(leftZ, 0, 0);
            this.transform.position = this.transform.rotation * new Vector3(0, 0, -distance) + originPoint;
        }

    }
}
