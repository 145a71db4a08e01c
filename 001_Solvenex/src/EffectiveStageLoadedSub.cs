/*
 * Sends a payload-free EffectiveStageLoaded event to the observers of one shared subject once the
 * selected stage's scene has loaded.
 */
using UnityEngine;

namespace Solvenex
{
    // 选中的当前stage场景加载完成后触发
    public class EffectiveStageLoadedSub : Subject
    {
        private static EffectiveStageLoadedSub instance;

        // ------------------------
        private EffectiveStageLoadedSub()
        {

        }
        public static EffectiveStageLoadedSub GetInstance()
        {
            // Created on first request, and the same object is returned on every later call, so
            // observers registered on it persist.
            if (instance == null)
                instance = new EffectiveStageLoadedSub();
            return instance;
        }

        // ---------------------
        // 主体
        // 对外方法
        public void EffectiveStageLoaded()
        {
            ObEvent eve = new ObEvent();
            eve.type = ObEventType.EffectiveStageLoaded;
            this.notify(eve);
        }
    }
}
