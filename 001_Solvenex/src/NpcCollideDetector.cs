/*
 * Tracks which heroes have locked onto this NPC through a 2D trigger. When a collider tagged
 * hero_shadow enters or stays, and that hero has no ground item, scene item or NPC in focus and is
 * not talking, the NPC is alerted through detectPlayer, the hero's FocusNpc is set to this NPC and
 * the hero joins focus_list. On exit the hero is released and its talk ended, and once focus_list
 * is empty the NPC recovers to normal. The NPC components are reached through the trigger
 * collider's attached rigidbody object. A stage-change subscription, added in Awake and removed in
 * OnDestroy, clears every focus and interrupts talks when the stage changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class NpcCollideDetector : MonoBehaviour, Observer
    {
        /// <summary>
        /// Found among the rigidbody object's children. Its IsCanDetect gates the enter and stay
        /// events, and its focus_hero marks the hero currently in conversation with this NPC.
        /// </summary>
        private NpcFunction npc_func;
        private Npc npc;

        /// <summary>
        /// Heroes whose FocusNpc this detector set. Both adding paths require the hero's FocusNpc
        /// to be null and then set it, so a hero is not added twice while it keeps that focus.
        /// </summary>
        private List<Hero> focus_list;

        void Awake()
        {
            npc_func = GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<NpcFunction>();
            npc = GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>();
            focus_list = new List<Hero>();

            // 在换场景后的处理中
            StageChangedSub.getSingleton().addObserver(this);
        }

        public void ChangeSceneClear()
        {
            // Reachable by name, as NpcFunction.ChangeScene does through
            // SendMessage("ChangeSceneClear"). Only the list is emptied; the heroes' FocusNpc
            // fields are left as they are.
            focus_list.Clear();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // IsCanDetect is false only while NpcAnim reports the afraid state, so a frightened
            // NPC ignores arriving heroes.
            if (!npc_func.IsCanDetect()) return;

            //! 切换场景中，获取的Npc可能会是null
            if (null == npc)
            {
                //! 获取新Npc
                if (GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>())
                {
                    // The reference is refetched only when a child Npc exists; otherwise the event
                    // is dropped, so no null NPC is handed to a hero as its focus.
                    npc = GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>();
                }
                else return;
            }

            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero_col = other.attachedRigidbody.GetComponent<Hero>();
                // A hero already focused on a ground item or a scene item stays with it; NPC focus
                // never overrides those.
                if (hero_col.FocusItemOnGround != null) return;
                if (hero_col.FocusSceneItem != null) return;

                // First come claims the hero. It is taken only if it has no NPC in focus and isn't
                // mid-talk, so two overlapping NPCs cannot both claim it.
                if (hero_col.FocusNpc == null
                    && false == hero_col.m_isTalking
                    )
                {

                    npc_func.detectPlayer();
                    hero_col.FocusNpc = npc;
                    focus_list.Add(hero_col);
                }
            }
        }

        /// <summary>
        /// The enter checks repeat on every physics step. A hero that arrived while busy is claimed
        /// once it becomes free, without having to leave and re-enter.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (!npc_func.IsCanDetect()) return;

            //! 切换场景中，获取的Npc可能会是null
            if (null == npc)
            {
                //! 获取新Npc
                if (GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>())
                {
                    npc = GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>();
                }
                else return;
            }

            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero_col = other.attachedRigidbody.GetComponent<Hero>();
                if (hero_col.FocusItemOnGround != null) return;
                if (hero_col.FocusSceneItem != null) return;

                //! 其他npc与focus_hero重叠时，需要让npc转身
                if (npc_func.focus_hero == hero_col)
                {
                    Vector3 diff = hero_col.transform.position - npc.transform.position;
                    // The sign of diff.x times the facing direction tells whether the hero is
                    // behind the NPC. For example, a hero at x=3 and the NPC at x=5 give
                    // diff.x=-2; with getDir() returning 1 the product is -2, so a turn is
                    // requested.
                    float need_to_turn = diff.x * npc.entity.getDir();
                    if (need_to_turn < 0)
                    {
                        npc.entity.moveHandler.needTurn = true;
                    }

                }
                else if (hero_col.FocusNpc == null
                    && false == hero_col.m_isTalking
                    )
                {

                    npc_func.detectPlayer();
                    hero_col.FocusNpc = npc;
                    focus_list.Add(hero_col);
                }
            }
        }
        /// <summary>
        /// No IsCanDetect check here, so a hero is still released while the NPC is afraid.
        /// </summary>
        void OnTriggerExit2D(Collider2D other)
        {
            //! 切换场景中，获取的Npc可能会是null
            if (null == npc)
            {
                //! 获取新Npc
                if (GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>())
                {
                    npc = GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>();
                }
                else return;
            }

            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero_col = other.attachedRigidbody.GetComponent<Hero>();

                // Only the NPC the hero is focused on releases it. Other NPCs the hero passes
                // through leave its focus alone.
                if (hero_col.FocusNpc == npc)
                {
                    focus_list.Remove(hero_col);

                    hero_col.FocusNpc = null;
                    // The NPC recovers only when its last claimed hero leaves. For example, with
                    // two heroes in range and one leaving, Count is 1 and the tip stays.
                    if (focus_list.Count == 0)
                    {
                        npc_func.recoverNormal();
                    }

                    //! 由用户交互操作结束对话，这里直接中断对话
                    hero_col.EndTalk2NPC();
                    hero_col.FocusNpc = null;
                }

                // This is checked apart from the FocusNpc branch, so the NPC's own talk also ends
                // when its talking hero leaves, even if that hero's FocusNpc points elsewhere.
                if (npc_func.focus_hero == hero_col)
                { 
                    //现有代码逻辑不重置npc_func.focus_hero,由交互按键持续交互面板监听实现重置
                    npc_func.EndTalking();
                }
            }
        }

        void OnDestroy()
        {
            // Unsubscribing keeps the singleton subject from notifying a destroyed component.
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this) ;
        }
        void SceneChange()
        {
            // Nothing is reset unless Photon reports it is connected and ready.
            if(!Photon.Pun.PhotonNetwork.IsConnectedAndReady) {
                return;
            }
            if(null == npc_func) {
                return ;
            }
            //! 如果 NPC 正在对话中，那么对话目标是 npc_func。判定换场景的时候，interrupt
            if(null != npc_func.focus_hero)
            {
                // The talking hero is interrupted first. Its FocusNpc is then cleared, whichever
                // NPC it points to.
                npc_func.focus_hero.InterruptTalking();
                if(null!=npc_func.focus_hero && null!=npc_func.focus_hero.FocusNpc) {
                    npc_func.focus_hero.FocusNpc= null;
                }
            }

            //! 如果玩家正在对话中，那么对话目标是玩家。判定换场景的时候，interrupt
            foreach(Hero h in focus_list) {
                // Each claimed hero loses its focus and has its talk interrupted. The list is
                // emptied only after the loop, because changing a List during foreach throws.
                h.FocusNpc = null ;
                h.InterruptTalking();
            }

            focus_list.Clear ();
            npc_func.recoverNormal();
        }
        public void onNotify(ObEvent obEvent) {
            // Only StageChanged events trigger the reset; other event types are ignored.
            if(obEvent.type == ObEventType.StageChanged) {
                SceneChange ();
            }
        }
    }
}
