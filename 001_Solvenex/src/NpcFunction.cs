/*
 * Base NPC behaviour shared over Photon. It holds which hero the NPC is talking to and a price
 * index; writing TalkingTargetId or PriceIndex updates the local value and sends an RPC so other
 * clients apply the same one. A talking target id is a PhotonView id: a found view sets focus_hero
 * and npc.m_isTalking, while -1 means nobody and clears both. Virtual hooks for detecting,
 * recovering, talking, input and interaction let subclasses add behaviour. detectPlayer and
 * recoverNormal toggle NpcMoveAI's detect flag and show or hide the tip box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{

    public class NpcFunction : MonoBehaviourPun
    {
        protected NpcAnim npcAnim;
        protected NpcMoveAI moveAI;
        protected Npc npc;

        protected DDSystem ddSystem;

        [System.NonSerialized]
        public bool isDetectPlayer;
        [System.NonSerialized]
        public Hero focus_hero;

        /// <summary>
        /// -1 means no talking target. isCanTalk is true only in that state, which also blocks
        /// detectPlayer while a talk is running.
        /// </summary>
        int m_talkingTargetId = -1;

        #region TalkingTargetId
        public bool isCanTalk()
        {
            if (m_talkingTargetId == -1)
            {
                return true;
            }
            else return false;
        }
        public virtual int TalkingTargetId
        {
            get
            {
                return m_talkingTargetId;
            }

            set
            {
                m_talkingTargetId = value;

                // If the id matches no view, the id is still stored and sent, but focus_hero and
                // m_isTalking keep their old values.
                if (value != -1)
                {
                    var view = PhotonView.Find(value);
                    if (view != null)
                    {
                        this.focus_hero = view.GetComponent<Hero>() ;
                        npc.m_isTalking = true ;
                    }
                }
                else {
                    this.focus_hero = null ;
                    npc.m_isTalking = false;
                }

                // The RPC goes to Others only, because the sender has already applied the value
                // above; each client applies it once.
                photonView.RPC("RpcSetTalkingTargetId", RpcTarget.Others, m_talkingTargetId);
            }
        }

        /// <summary>
        /// Repeats the setter's local branch without resending, so receiving clients don't
        /// broadcast again.
        /// </summary>
        [PunRPC]
        protected void RpcSetTalkingTargetId(int target_id)
        {
            m_talkingTargetId = target_id;
            if (target_id != -1)
            {
                var view = PhotonView.Find(target_id) ;
                if (view != null)
                {
                    this.focus_hero = view.GetComponent<Hero>() ;
                    npc.m_isTalking = true ;
                }
            }
            else {
                this.focus_hero = null ;
                npc.m_isTalking = false;
            }
        }
        #endregion

        //!需要为多人联机设计服务器发送正确的 Hero ID，在客户端的机器中获得唯一绑定临时引用
        public void SetFocusHero(int hero_id)
        {
            // -1 is ignored, so focus_hero can't be cleared through this method. An id with no
            // matching view also leaves it unchanged.
            if(-1 == hero_id) {
                return;
            }
            PhotonView detect_view = PhotonView.Find(hero_id);
            if (detect_view != null)
            {
                this.focus_hero = detect_view.transform.GetComponent<Hero>();
            }
        }

        #region PriceIndex
        int m_priceIndex;
        public virtual int PriceIndex
        {
            get
            {
                return m_priceIndex;
            }

            set
            {
                m_priceIndex = value;

                // Same pattern as TalkingTargetId: set locally, then sent to the other clients.
                photonView.RPC("RpcSetPriceIndex", RpcTarget.Others, m_priceIndex);
            }
        }

        [PunRPC]
        protected void RpcSetPriceIndex(int index)
        {
            m_priceIndex = index;
        }
        #endregion

        public virtual void Awake()
        {
            // Any of these components may be absent. moveAI and npcAnim are null-checked where
            // they are used, and npc is refetched on demand.
            this.npcAnim = GetComponent<NpcAnim>();
            moveAI = GetComponent<NpcMoveAI>();
            this.npc = GetComponent<Npc>();
        }
        public virtual void Start()
        {
            // Looks up the GameObject named system once, so it must already exist when Start runs.
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        protected virtual void Update()
        {

        }

        #region npc对话后续方法
        public virtual void detectPlayer()
        {
            // Does nothing while a talk is in progress, so the tip isn't shown again over an
            // active conversation.
            if (!isCanTalk())
            {
                return;
            }
            isDetectPlayer = true;
            if (null != moveAI)
            {
                moveAI.setDetectPlayer(true);
            }
            ShowTip();
        }

        public bool IsCanDetect()
        {
            // Without NpcAnim the NPC can always detect; otherwise only a non-afraid state allows
            // it.
            if (npcAnim == null) return true;

            if (npcAnim.IsAfraid())
            {
                return false;
            }
            return true;
        }

        public virtual void recoverNormal()
        {
            isDetectPlayer = false;
            if (null != moveAI)
            {
                moveAI.setDetectPlayer(false);
            }
            HideTips();
        }

        IEnumerator DeleteTip()
        {
            yield return new WaitForSeconds(0.5f);
            HideTips();
        }

        public virtual bool Talking(bool isNeedTurn = false)
        {
            if (null==npc)
            {
                // npc is refetched lazily in case none was found in Awake. Talking returns false
                // only when the component is still missing.
                npc = GetComponent<Npc>();
                if (null==npc)
                {
                    return false;
                }
            }

            npc.Talking(isNeedTurn);
            return true;
        }

        /// <summary>
        /// 显示前查tip_box中是否已存在tip obj，防止同时添加多个tip obj
        /// </summary>
        public void ShowTip()
        {
            if (null != tipObj)
            {
                if (null == npc)
                {
                    npc = GetComponent<Npc>();
                    if (null == npc)
                    {
                        return;
                    }
                }
                // Nothing shows unless tipObj is assigned; the tip is added to npc's tip box and
                // the appear animation is played.
                npc.AddTipObj(tipObj);
                npc.tipBox.GetComponent<Animator>().Play("dialogBox_appear");
            }
        }

        public void HideTips()
        {
            if(null != tipObj)
            {
                if (null == npc)
                {
                    npc = GetComponent<Npc>();
                    if (null == npc)
                    {
                        return;
                    }
                }

                //! 为了避免(Npc)tipBox为null导致报错，添加非空判定
                if (npc.tipBox != null)
                {
                    // The disappear animation restarts from normalized time 0 on layer 0, so a
                    // repeated hide replays it in full.
                    npc.tipBox.GetComponent<Animator>().Play("dialogBox_disappear", 0, 0f);
                }
            }
        }

        public virtual void HandleInput(InputController.KeyType key) { }

        public virtual void EndTalking()
        {
            if (null == npc)
            {
                npc = GetComponent<Npc>();
                if (null == npc)
                {
                    return ;
                }
            }

            npc.EndTalking();
        }

        /// <summary>
        /// 在换场景时将dialog_box和tips重置
        /// </summary>
        public void ChangeScene()
        {
            // The talk ends before tips are hidden and detection is reset. ChangeSceneClear is
            // sent last to this GameObject's components, and DontRequireReceiver prevents an error
            // when none of them has that method.
            EndTalking();
            HideTips();
            recoverNormal();

            gameObject.SendMessage("ChangeSceneClear", SendMessageOptions.DontRequireReceiver);
        }

        public virtual void InterruptTalking()
        {
            // By default an interrupt just ends the talk; subclasses can override it to do more.
            EndTalking();
        }

        public virtual void Interaction(int hero_id)
        {
            var isMaster = PhotonNetwork.IsMasterClient;
        }

        /// <summary>
        /// Assigned in the Inspector. While it is null, ShowTip and HideTips do nothing.
        /// </summary>
        public GameObject tipObj;
        public virtual void SetIsCanInteraction(bool isCanInteraction = false)
        {

        }
        #endregion
    }
}
