/*
 * Vertical input drives velocity along the facing direction, and horizontal input turns around the
 * up axis.
 */
using UnityEngine;

namespace ExitGames.Demos.DemoPunVoice
{
    public class ThirdPersonController : BaseController
    {
        //设置转弯速度
        [SerializeField]
        float movingTurnSpeed = 360f;


        protected override void Move(float h, float v)
        {
            rigidBody.velocity = v * speed * transform.forward;

            // movingTurnSpeed is in degrees per second, so h = 1 makes a full turn in one second.
            transform.rotation *= Quaternion.AngleAxis(movingTurnSpeed * h * Time.deltaTime, Vector3.up);

        }

    }
}
