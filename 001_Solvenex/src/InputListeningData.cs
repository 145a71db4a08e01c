using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 玩家操作
    /// </summary>
    public class InputListeningData
    {
        /// <summary>
        /// 按下的键
        /// </summary>
        public InputController.KeyType input_key;

        /// <summary>
        /// 按下者
        /// </summary>
        public InControl.InputDevice controller;
    }
}
