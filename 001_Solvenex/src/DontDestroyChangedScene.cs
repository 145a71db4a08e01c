/*
 * Keeps the object alive across scene loads and registers it with DontDestroyObjMgr, so it is
 * removed through destroyAllObj rather than by scene unloading.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 跨场景实例不删除脚本 注意注意 大部分物件这个脚本挂上去之后无法走Destroy(gameObejct)键销毁需要DontDestroyObjMgr的destroyAllObj（）销毁
    /// </summary>
    public class DontDestroyChangedScene : MonoBehaviour
    {
        private void Start() {
            if(GetComponent<PhotonView>()!=null){
                GameObject.DontDestroyOnLoad(this.gameObject);
                DontDestroyObjMgr.getSingleton().addObj(this.gameObject);
                return;
            }
            GameObject.DontDestroyOnLoad(this.gameObject);
            DontDestroyObjMgr.getSingleton().addObj(this.gameObject);
        }
    }
}
