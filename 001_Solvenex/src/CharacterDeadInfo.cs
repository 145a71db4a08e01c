using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// The hero death info.
    /// 玩家死亡信息结构体
    /// </summary>
    public class CharacterDeadInfo
    {
        /// <summary>
        /// 猎手
        /// </summary>
        public Transform killer;

        /// <summary>
        /// 死者
        /// </summary>
        public Transform theDead;
    }
}
