/*
 * Turns animation events on a character into camera shakes and controller rumble. The camera and
 * joystick handlers first return early for objects whose name contains "phantom". When the Hero's
 * PhotonView reports isActived, they also return early for views the local client does not own, so
 * only the local character shakes the screen. Camera handlers reach the CameraCtrl through
 * DDSystem and take it from the main camera if it is missing. Controller handlers go through
 * DDSystem's joystick controller, while the two self variants go straight to the Hero.
 */
using System.Globalization;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// 挂载摄像机晃动动画接收器（通过动画事件帧触发晃动动作）
    /// </summary>
    public class ShakeCameraReceiver : MonoBehaviour
    {
        DDSystem ddSystem;
        Hero hero;


        void Start()
        {
            GameObject go = GameObject.Find("system");
            if (null != go)
            {
                ddSystem = go.GetComponent<DDSystem>();
            }

            // hero is null on objects without a Hero component; the phantom and ownership checks
            // are then skipped and every event shakes.
            hero = GetComponent<Hero>();
        }

        [DoNotRenameAttribute]
        void ShakeCamera()
        {
            if (null != hero)
            {
                // Any object whose name contains "phantom" never shakes through these handlers.
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            // When DDSystem has no camera controller yet, it is taken from the main camera and
            // stored back on DDSystem for later calls.
            if (ddSystem.camCtrl == null)
            {
                ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
            }

            ddSystem.camCtrl.Shake();
        }// end func ShakeCamera.




        [DoNotRenameAttribute]
        void ShakeCameraSoft()
        {
            if (null != hero)
            {
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            if (ddSystem.camCtrl == null)
            {
                ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
            }

            ddSystem.camCtrl.SoftShake();
        }// end func ShakeCameraSoft.


        /// <summary>
        /// 抖动摄像机，带参数
        /// </summary>
        /// <param name="time_amount"></param>
        [DoNotRenameAttribute]
        void ShakeCameraWithPara(string time_amount)
        {
            if (null != hero)
            {
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            // Expects a parameter of the form "time_amount": for example, "0.5_0.2" gives time 0.5
            // and amount 0.2. A string without an underscore makes temp[1] throw before any shake.
            string[] temp = time_amount.Split('_');
            // InvariantCulture keeps '.' as the decimal separator whatever the player's locale.
            float time = float.Parse(temp[0], CultureInfo.InvariantCulture);
            float amount = float.Parse(temp[1], CultureInfo.InvariantCulture);

            // A missing DDSystem or CameraCtrl makes this handler do nothing.
            if (null == ddSystem)
                return;

            if (ddSystem.camCtrl == null)
            {
                ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
            }

            if (null != ddSystem.camCtrl)
            {
                // 有参数
                ddSystem.camCtrl.Shake(time, amount);
            }

        }// end func ShakeCameraWithPara.



        [DoNotRenameAttribute]
        void ShakeController()
        {
            if (null != hero)
            {
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            // The event without parameters uses a fixed duration of 0.3; ShakeControllerSoft uses
            // the same duration with the soft variant.
            ddSystem.joystickCtrl.ShakeJoystick(0.3f);
        }// end func ShakeController



        [DoNotRenameAttribute]
        void ShakeControllerSoft()
        {
            if (null != hero)
            {
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            ddSystem.joystickCtrl.SoftShakeJoystick(0.3f);
        }// end func ShakeControllerSoft



        [DoNotRenameAttribute]
        void ShakeControllerWithPara(string time_amount)
        {
            if (null != hero)
            {
                if (hero.transform.name.Contains("phantom"))
                {
                    return;
                }

                // PV 所有权鉴定
                if (hero.photonView.isActived)
                {
                    if (!hero.photonView.IsMine)
                    {
                        return;
                    }
                }
            }

            string[] temp = time_amount.Split('_');

            float time = float.Parse(temp[0], CultureInfo.InvariantCulture);
            float amount = float.Parse(temp[1], CultureInfo.InvariantCulture);


            // The parsed amount is passed twice, as both of the last two arguments.
            ddSystem.joystickCtrl.ShakeJoystick(time, amount, amount);
        }// end func ShakeControllerWithPara

        /// <summary>
        /// Skips the phantom and ownership checks and asks the Hero itself to rumble its controller
        /// for shakeTime.
        /// </summary>
        [DoNotRenameAttribute]
        void ShakeSelfController(float shakeTime)
        {
            // This local hero is looked up again here and shadows the field filled in Start.
            var hero = this.GetComponent<Hero>();
            if (null != hero)
            {
                hero.ShakeJoystick(shakeTime);
            }
        }

        /// <summary>
        /// Same path as ShakeSelfController, but calls ShakeJoystickSoft.
        /// </summary>
        [DoNotRenameAttribute]
        void ShakeSelfControllerSoft(float shakeTime)
        {
            var hero = this.GetComponent<Hero>();
            if (null != hero)
            {
                hero.ShakeJoystickSoft(shakeTime);
            }
        }
    }// end class define
}
