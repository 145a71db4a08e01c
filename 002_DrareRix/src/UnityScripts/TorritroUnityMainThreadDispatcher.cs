using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace DrareRix.UnityScripts
{
    /// <summary>
    /// Runs actions queued from any thread on the main thread, in queue order, during Update.
    /// </summary>
    internal class TorritroUnityMainThreadDispatcher : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> m_actions = new ConcurrentQueue<Action>();

        public static void Enqueue(Action action)
        {
            if (action != null)
            {
                m_actions.Enqueue(action);
            }
        }

        private void Update()
        {
            while (m_actions.TryDequeue(out Action action))
            {
                action();
            }
        }
    }
}
