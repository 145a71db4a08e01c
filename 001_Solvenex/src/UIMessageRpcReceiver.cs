/*
 * Receives Photon RPCs carrying UI messages and forwards each one to a scene object looked up by
 * name. Awake stores the component in a static field that Instance returns. RpcUICallMethodEvent
 * forwards a message only if its method name is in the fixed set, while RpcUIInputEvent always
 * forwards it as HandleInputNetCallBack.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class UIMessageRpcReceiver : MonoBehaviourPun
    {
        private static UIMessageRpcReceiver m_instance;

        private void Awake(){
            // A later Awake replaces the stored instance, so Instance returns the most recently
            // awakened receiver.
            m_instance = this;
        }
        public static UIMessageRpcReceiver Instance
        {
            get 
            {
                return m_instance;
            }
        }

        // The UI callbacks the game sends through RpcUICallMethodEvent; no other method is called by name.
        private static readonly HashSet<string> callableMethodNames = new HashSet<string>
        {
            "GeniusLevelUpNetCallback", "SacrificeNetCallback", "ContiunesCallBack", "GetStaticsData", "ReStartGameCallBack",
            "BackToMainMenuCallBack", "ToFirstRoundOverCallBack", "RpcReadyStartGame", "RpcChangeFace", "RpcKickPlayer",
            "OtherBackToMainMenuCallBack", "OtherExitGameCallBack", "RPCConfirm", "ShowAnimOverCallBack", "AnimOverCallBack",
            "ShowStatisticsUICallBack", "OnEventReadyStartStageOneClient", "OnEventClientReceiveLagMsg"
        };

        [PunRPC]
        protected void RpcUICallMethodEvent(UICallMethodEventMessage msg)
        {
            // Names outside the set are dropped silently, with no log.
            if (!callableMethodNames.Contains(msg.method_name))
                return;
            // GameObject.Find matches only active objects, so an inactive receiver goes to the
            // error branch.
            GameObject receiver_obj = GameObject.Find(msg.receiver_name);
            if (receiver_obj != null)
            {
                // BroadcastMessage reaches the object and its children, and RequireReceiver logs
                // an error if none handles the method.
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
                receiver_obj.BroadcastMessage("HandleInputNetCallBack",msg,SendMessageOptions.RequireReceiver);
            }
            else
            {
                Debug.LogError("UI input rpc without receiver : " + msg.receiver_name);
            }
        }
    }
}
