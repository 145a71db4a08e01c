using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class UIMessageRpcReceiver : MonoBehaviourPun
    {
        private static UIMessageRpcReceiver m_instance;

        private void Awake(){
            // The last instance to wake becomes the static instance. It is never cleared on
            // destroy.
            m_instance = this;
        }
        public static UIMessageRpcReceiver Instance
        {
            get 
            {
                return m_instance;
            }
        }

        [PunRPC]
        protected void RpcUICallMethodEvent(UICallMethodEventMessage msg)
        {
            // The receiver is looked up by global GameObject name, so only one object with that
            // name gets the call.
            GameObject receiver_obj = GameObject.Find(msg.receiver_name);
            if (receiver_obj != null)
            {
                // Calls the method on every component of the object and its children.
                // RequireReceiver logs an error when none implements it.
                receiver_obj.BroadcastMessage(msg.method_name,msg,SendMessageOptions.RequireReceiver);
            }
            else
            {
                Debug.LogError("UI call method rpc without receiver : " + msg.receiver_name + " method name : " + msg.method_name);
            }
        }

        [PunRPC]
        protected void RpcUIInputEvent(UIInputEventMessage msg)
        {
            GameObject receiver_obj = GameObject.Find(msg.receiver_name);
            if (receiver_obj != null)
            {
                // Same dispatch, but always to HandleInputNetCallBack.
                receiver_obj.BroadcastMessage("HandleInputNetCallBack",msg,SendMessageOptions.RequireReceiver);
            }
            else
            {
                Debug.LogError("UI input rpc without receiver : " + msg.receiver_name);
            }
        }
    }
}
