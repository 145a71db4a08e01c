/*
 * Adds a camera that keeps its starting offset from the character and eases toward it after every
 * move. SetCamera records the offset, then each Move runs the base movement and CameraFollow.
 */
using UnityEngine;

namespace ExitGames.Demos.DemoPunVoice
{

    public class OrthographicController : ThirdPersonController
    {
        public float smoothing = 5f;	// The speed with which the camera will be following.

        Vector3 offset;	

        protected override void Init()
        {
            base.Init();

            //初始化相机
            ControllerCamera = Camera.main;
        }

        protected override void SetCamera()
        {
            base.SetCamera();
            //设置初始点
            offset = camTrans.position - transform.position;
        }

        protected override void Move(float h, float v)
        {

            base.Move(h, v);
            CameraFollow();
        }

        void CameraFollow()
        {
            Vector3 targetCamPos = transform.position + offset;
            // Lerp moves smoothing times deltaTime of the gap per call. For example, 5 × 0.02 =
            // 0.1, so the camera covers a tenth of the gap. Values above 1 snap it to the target.
            camTrans.position = Vector3.Lerp(camTrans.position, targetCamPos, smoothing * Time.deltaTime);
        }

    }

}
