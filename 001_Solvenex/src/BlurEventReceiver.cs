/*
 * Receives animation events that trigger camera blur and forwards them to the camera controller
 * held by the DDSystem on the object named "system". When the object has a PhotonView that reports
 * isActived, only the owning client applies the blur.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// 模糊技能效果对应的接收动画事件帧
    /// </summary>
    public class BlurEventReceiver : MonoBehaviour
    {
        DDSystem ddSystem;

        /// <summary>
        /// Punを持っていますか
        /// </summary>
        bool isHasPun;

        /// <summary>
        /// Punエンティティ
        /// </summary>
        PhotonView punEnt;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // isHasPun stays false when there is no PhotonView, and then both blur handlers always
            // run.
            if (null != GetComponent<PhotonView>())
            {
                isHasPun = true;
                punEnt = GetComponent<PhotonView>();
            }
        }


        [DoNotRenameAttribute]
        void BlurMotionCamera(float blur_time)
        {
            if (isHasPun)
            {
                if (punEnt.isActived)
                {
                    if (!punEnt.IsMine)
                        return;
                }
            }

            // blur_time comes from the animation event's float parameter.
            ddSystem.camCtrl.blurMotionCamera(blur_time);
        }



        [DoNotRenameAttribute]
        void BlurTiltShiftHdr(float blur_time)
        {
            if (isHasPun)
            {
                if (punEnt.isActived)
                {
                    if (!punEnt.IsMine)
                        return;
                }
            }

            ddSystem.camCtrl.blurTiltShiftHdr(blur_time);
        }

    }// end class define.
}
