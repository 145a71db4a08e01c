/*
 * At each effective stage change, while the current stage still has monsters, rolls a seeded
 * chance to change the global Time.timeScale, speeding it up or slowing it down. Because timeScale
 * is global, the change affects every deltaTime-based timer until something else resets it.
 */
using UnityEngine;

namespace Solvenex
{
    public class BadWatch : PropTreasure, Observer
    {
        //需编辑数值
        public float trigger_prob               = 30;
        public float speed_up_prob              = 20;
        public float speed_down_time_scale      = 0.5F;
        public float speed_up_time_scale        = 1.2F;

        protected override  void PickUp()
        {
            base.PickUp();
            //订阅
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                if (props.Owner == null)
                    return;
                OnTrigger();
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }
        #endregion 

        void OnTrigger()
        {
            // Only rolls while the stage's monster layer still has children.
            if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 0)
            {
                //伪随机，让其他玩家知道它触发了
                var state = Random.state;
                Random.InitState(props.Sync_Seed);
                // Both numbers come in a fixed order from the same seed, so every client gets the
                // same pair.
                int randomNum = Random.Range(0, 100);//概率触发
                int randomNum2 = Random.Range(0, 100);//加速概率
                //提前更新随机种子 供下次使用
                if (props.IsOwner)
                    props.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                Random.state = state;
                // Example with trigger_prob 30 and speed_up_prob 20: rolls 10 and 50 give a time
                // scale of 0.5; rolls 10 and 5 give 1.2; a first roll of 30 or more leaves time
                // unchanged.
                if (randomNum < trigger_prob)
                {
                    if (randomNum2 < speed_up_prob)
                    {
                        Time.timeScale = speed_up_time_scale;
                    }
                    else
                    {
                        Time.timeScale = speed_down_time_scale;
                    }
                    if (props.Owner.IsOwner)
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }

        }
    }
}
