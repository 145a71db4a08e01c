/*
 * Counts the DailyTaskType names to get the number of task kinds, and defines a serializable
 * record tying one kind to an icon and intro text.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public partial class DailyTaskMgr : MonoBehaviour, Observer
    {
        public static int GetDailyTypeCount()
        {
            return Enum.GetNames(typeof(DailyTaskType)).Length;
        }

        [Serializable]
        public class DailyTaskInfo
        {
            public DailyTaskType type;
            public Sprite icon;
            public DictionaryOfGameLanguageAndString intro;
        }
    }
}
