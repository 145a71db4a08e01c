/*
 * Broadcasts the route that is about to become active to every observer registered on one shared
 * subject, by wrapping it in an ObEvent of type BeforeStageChange.
 */
using UnityEngine;

namespace Solvenex
{
    // 一场战斗开始而已经激活的路线变化之前。
    // 参数：激活的路线。
    public class BeforeStageChangeSub : Subject
    {
        /// <summary>
        /// Created on the first getInstance call and reused afterwards; the private constructor
        /// keeps it the only instance.
        /// </summary>
        private static BeforeStageChangeSub instance = null;

        private BeforeStageChangeSub()
        {
        }

        public static BeforeStageChangeSub getInstance()
        {
            if (instance == null)
            {
                instance = new BeforeStageChangeSub();
            }
            return instance;
        }

        //-----------------
        // 主体函数
        public void BeforeStageChange(StageWay activeWay)
        {
            ObEvent eve = new ObEvent();
            eve.type = ObEventType.BeforeStageChange;
            eve.obj = activeWay;
            this.notify(eve);
        }
    }
}
