using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 被动道具触发器
    /// 每次触发道具都发送一个事件
    /// </summary>
    public class PassivePropsTriggerSub : Subject
    {

        private static PassivePropsTriggerSub m_instance;

        private PassivePropsTriggerSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static PassivePropsTriggerSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new PassivePropsTriggerSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Notifies that a passive prop was triggered.
        /// </summary>
        /// <param name="prop">Prop.</param>
        public void PassivePropsTrigger(Props prop)
        {
            ObEvent oe = new ObEvent();
            oe.obj = prop;
            oe.type = ObEventType.PassivePropsTrigger;
            this.notify(oe);
        }
    }
}
