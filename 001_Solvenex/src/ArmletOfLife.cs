/*
 * A one-time revive treasure. When its owner dies in a scene whose name lacks "chapter", it marks
 * itself used, cancels the game-over countdown, blocks input and unsubscribes. It then runs two
 * chained coroutines of 2 seconds each. The first shows the revive effect and reports the trigger.
 * The second hides the effect and revives the owner at revive_hp_percent on the owning client. It
 * then restores input and applies the revived effects. Finally it removes the item from the
 * owner's bag and lowers its drop count by one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex {
public class ArmletOfLife : PropTreasure, Observer
    {
        //需编辑数值
        public float revive_hp_percent = 1;    
        
        /// <summary>
        /// isUsed is set at the moment of death to block a second revive, while isUsedEnd, exposed
        /// by IsUsed, turns true only after the first 2-second wait.
        /// </summary>
        private bool isUsed = false;
        private bool isUsedEnd = false;

        public bool IsUsed
        { get => isUsedEnd; }

        protected override  void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
            CharacterDeadSub.GetInstance().addObserver(this);
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        #region 观察者接口
        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
            CharacterDeadSub.GetInstance().removeObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            // Once used, every later event is ignored, even before the type check.
            if (isUsed)
                return;
            if (obEvent.type == ObEventType.CharacterDead)
            {

                if (props.Owner == null)
                    return;

                // CharacterDead events are expected to carry a CharacterDeadInfo whose theDead is
                // the dying character.
                CharacterDeadInfo deadInfo = (CharacterDeadInfo)obEvent.obj;
                BeAttacked(deadInfo.theDead);
            }   

        }
        #endregion



        void BeAttacked(Transform character)
        {
            if (isUsed)
                return;

            string sceneName = SceneManager.GetActiveScene().name;
            // In any scene whose name contains "chapter" nothing happens and the item stays unused
            // for a later death.
            if (sceneName.Contains("chapter"))
            {
                return;
            }
            else
            {
                // Deaths are matched to the owner by transform name.
                if (!character.name.Equals(props.Owner.transform.name))
                    return;
                //该英雄死亡
                isUsed = true;

                //死亡界面倒计时取消掉（必须在这调 因为死亡后物体失活）
                props.Owner.isCanGameOver= false;
                // The revive UI is only asked to show success when more than one hero exists.
                if (ddSystem.heros.Count > 1)
                    UIMgr.Instance.reviveUIMgr.GetReviveUI(props.Owner.transform.name).ReviveSucceed();


                props.Owner.IgnoreInput(true);

                // Unsubscribing here means no later event reaches this item once the revive has
                // started.
                CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
                CharacterDeadSub.GetInstance().removeObserver(this);

                //银环光芒
                StartCoroutine(Reborn());


            }
        }

        IEnumerator Reborn()
        {
            //等待动画
            yield return new WaitForSeconds(2.0F);

            Debug.Log("reborn");
            isUsedEnd = true;
            if (props.Owner.IsOwner)
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            //遮罩

            props.Owner.ShowReviveEffect(true);
            //复活动画
            StartCoroutine(RebornAnim());

            


        }

        IEnumerator RebornAnim()
        {
            //等待动画
            yield return new WaitForSeconds(2.0F);

            props.Owner.ShowReviveEffect(false);
            //复活、动画、遮罩取消
            if (props.Owner.IsOwner)
                props.Owner.Reborn(revive_hp_percent);
            props.Owner.IgnoreInput(false);
            //赋予复活了的效果
            props.Owner.RebornWithProps();
            // The treasure is consumed here, after the revive, by removal from the owner's bag
            // system.
            ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).RemoveProps(props);
            ddSystem.propsMgr.AddDropPropsNumByName(props.itemName, -1);

            Debug.LogWarning("reborn anim end");
            if (props.Owner.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.Raise_Dead);

        }
    }
}
