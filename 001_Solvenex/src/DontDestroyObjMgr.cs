/*
 * A lazily created singleton keeps every object passed to addObj and tears them all down in one
 * pass. Objects with an active PhotonView are removed through Photon, and the rest are destroyed
 * immediately.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 注意卸载附加DontDestroyObjm以后不能使用Destroy(gameObj)方法需要调用destroyAllObj方法
    /// </summary>
    public class DontDestroyObjMgr
    {
        private static DontDestroyObjMgr mgr;
        private List<GameObject> objs;
        private DontDestroyObjMgr() {
            objs = new List<GameObject>();
        }

        public static DontDestroyObjMgr getSingleton()
        {
            if (mgr == null)
            {
                mgr = new DontDestroyObjMgr();
            }

            return mgr;
        }

        public void addObj(GameObject obj) {
            // Duplicates are not filtered, so the same object may be listed twice.
            objs.Add(obj);
        }

        public void destroyAllObj()
        {
            foreach (GameObject obj in objs)
            {
                // Unity's overloaded null check also skips objects already destroyed elsewhere.
                if (null != obj)
                {
                    PhotonView view = obj.GetComponent<PhotonView>();
                    if (view != null && view.isActived)
                    {
                        // Networked objects are removed through PhotonNetwork. Anything else is
                        // destroyed at once, not at the end of the frame.
                        PhotonNetwork.Destroy(view);
                    }
                    else
                    {
                        GameObject.DestroyImmediate(obj);
                    }                   
                }
            }

            // Clearing the list leaves the singleton ready for the next batch of registrations.
            objs.Clear();
        }

    }
}
