/*
 * Event record passed to observers: a type tag plus object, int and string payloads.
 */
using UnityEngine;
namespace Solvenex
{
    public class ObEvent
    {
        public ObEventType type;   // 事件类型
        public object obj;         // 事件附带参数
        public int value;          // 事件携带的值
        public string value_str;   // 事件携带的值
    }
}
