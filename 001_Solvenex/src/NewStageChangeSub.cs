/*
 * After the active route has changed, notifies observers with a NewStageChanged event whose obj is
 * the new StageWay.
 */
using UnityEngine;

namespace Solvenex
{
    // 新的当activeStageWay是发生变化之后触发
    public class NewStageChangeSub : Subject
    {
        private static NewStageChangeSub instance;

        // --------------------------
        private NewStageChangeSub()
        {
        }
        /// <summary>
        /// Lazily creates the one subject; both the callers that raise the event and its observers
        /// reach it through this method.
        /// </summary>
        public static NewStageChangeSub GetInstance()
        {
            if (instance == null)
                instance = new NewStageChangeSub();
            return instance;
        }

        // ----------------------
        // 主体
        // 对外方法
        public void NewStageChanged(StageWay activeWay)
        {
            ObEvent eve = new ObEvent();
            eve.type = ObEventType.NewStageChanged;
            eve.obj = activeWay;
            this.notify(eve);
        }
    }
}
