using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// The game's time scale; pausing sets it to 0 and resuming puts the old value back.
    /// </summary>
    public static class MyTime
    {
        public static float timeScale
        {
            get { return Time.timeScale; }
            set { Time.timeScale = value; }
        }
    }
}
