/*
 * Logs world_image's viewport position as seen by main_camera once at Start; 0..1 on each axis is
 * inside the view.
 */
using UnityEngine;

public class TestUGUICamera : MonoBehaviour
{
    public Transform ui_image;
    public Transform world_image;
    public Transform ui_root;
    public Camera main_camera;
	// Use this for initialization
	void Start ()
    {
        ui_root.GetComponent<Canvas>();

        Debug.LogWarning(main_camera.WorldToViewportPoint(world_image.position));

    }
	
}
