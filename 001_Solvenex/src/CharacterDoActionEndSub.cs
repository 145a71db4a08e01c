/*
 * Tells observers that an entity finished an action. The event's obj holds the entity's Transform
 * and value_str holds the action name, so listeners read both fields rather than obj alone.
 */
using UnityEngine;
namespace Solvenex
{
    /// <summary>
    /// 实体角色执行完一个命令之后
    /// obj 是执行命令的实体物件
    /// value_str 是执行的动作名称
    /// </summary>
    public class CharacterDoActionEndSub : Subject
    {

        /// <summary>
        /// Lazily created by GetInstance; the private constructor prevents other instances.
        /// </summary>
        private static CharacterDoActionEndSub m_instance;

        private CharacterDoActionEndSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static CharacterDoActionEndSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CharacterDoActionEndSub();
            }

            return m_instance;
        }

        public void DoActionEnd(Transform hero_transform, string action_name)
        {
            ObEvent oe = new ObEvent();
            oe.type = ObEventType.CharacterDoActionEnd;
            oe.obj = hero_transform;
            oe.value_str = action_name;
            this.notify(oe);
        }
    }
}
