using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Clips the sprites under hide_transform at the height of hide_sign, measured in the viewport
    /// of the given camera (the UI camera when a burrowing monster is shown in a panel), so the part
    /// below the ground line is hidden.
    /// </summary>
    public class ClipSpriteWithSign : MonoBehaviour
    {
        public Transform hide_sign;
        public Transform hide_transform;

        private Camera special_camera;

        public void SetSpecialCamera(Camera cam)
        {
            special_camera = cam;
        }

        void Update()
        {
            if (hide_sign == null || hide_transform == null)
            {
                return;
            }
            Camera cam = special_camera != null ? special_camera : Camera.main;
            if (cam == null)
            {
                return;
            }
            setClipY(hide_transform, cam.WorldToViewportPoint(hide_sign.position).y);
        }

        void setClipY(Transform t, float y)
        {
            var r = t.GetComponent<SpriteRenderer>();
            if (r != null)
            {
                r.material.SetFloat("_Down_y", y);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                setClipY(t.GetChild(i), y);
            }
        }
    }
}
