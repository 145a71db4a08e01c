/*
 * Notifies observers, through a single lazily created subject, that the effective stage switch has
 * finished; the event carries no payload.
 */
using UnityEngine;

namespace Solvenex
{
    // 生效的当前stage切换完成后触发
    public class EffectiveStageChangeSub : Subject
    {
        private static EffectiveStageChangeSub effectiveStageChangeSub = null;

        private EffectiveStageChangeSub()
        {
        }

        public static EffectiveStageChangeSub GetInstance()
        {
            if (effectiveStageChangeSub == null)
            {
                effectiveStageChangeSub = new EffectiveStageChangeSub();
            }
            return effectiveStageChangeSub;
        }

        public void NewEffetiveStage()
        {
            ObEvent e = new ObEvent();
            // obj is left null, so listeners get no stage object from the event.
            e.obj = null;
            e.type = ObEventType.EffectiveStageChange;
            this.notify(e);
        }
    }
}
