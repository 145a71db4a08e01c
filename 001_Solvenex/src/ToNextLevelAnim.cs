using UnityEngine;
using ND;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
    /// <summary>
    /// Keeps the transition animation on the camera, at z 0.
    /// </summary>
    public class ToNextLevelAnim : MonoBehaviour
    {
        DDSystem ddSystem;
        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 targetPos = ddSystem.camCtrl.transform.position;
            targetPos.z = 0;
            transform.position = targetPos;
        }
        /// <summary>
        /// Called by name from an animation event, so the name must not change.
        /// </summary>
        [DoNotRenameAttribute]//不要改变, 接收事件
        void EvtAnimEnd()
        {
            // While a Ludeo profile string is loaded, the end of the animation does not advance
            // the level.
            if (LudeoManager.Instance && LudeoManager.Instance.ProfileString != null)
            {
                return;
            }
            ddSystem.stageCtrl.ToNextLevelCallBack();
        }
    }
}
