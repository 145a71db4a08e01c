// Stand-in for the Photon Voice 2 demo's ExitGames.Demos.DemoPunVoice.BaseController, the base of
// the copied ThirdPersonController/OrthographicController: finds the rigidbody and camera, then
// turns the horizontal/vertical input axes into Move calls each physics step.
using UnityEngine;

namespace ExitGames.Demos.DemoPunVoice
{
    public abstract class BaseController : MonoBehaviour
    {
        protected Camera ControllerCamera;
        protected Rigidbody rigidBody;
        protected Transform camTrans;
        [SerializeField] protected float speed = 5f;

        private void Awake()
        {
            Init();
        }

        private void Start()
        {
            SetCamera();
        }

        protected virtual void Init()
        {
            rigidBody = GetComponent<Rigidbody>();
            if (ControllerCamera == null) ControllerCamera = Camera.main;
        }

        protected virtual void SetCamera()
        {
            camTrans = ControllerCamera.transform;
        }

        private void FixedUpdate()
        {
            if (rigidBody == null) return;
            Move(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        }

        protected abstract void Move(float h, float v);
    }
}
