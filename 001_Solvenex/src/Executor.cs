/*
 * Runs queued callbacks on Unity's main loop, so code that cannot act immediately can hand work to
 * Update. The queue is static and shared, and each frame drains at most 30 entries, leaving the
 * rest for later frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Solvenex
{
    public class Executor : MonoBehaviour
    {
       
        static Queue<Action> actionQueue = new Queue<Action>();
        static int MaxExecuteActionCount = 30;

        public static void EnqueueAction(Action action)
        {
            Debug.Log("EnqueueAction");
            actionQueue.Enqueue(action);
        }

        void Update()
        {
            // A queue of 45 runs 30 now and 15 next frame; the error is logged whenever the cap is
            // reached, including at exactly 30.
            int executeCount = actionQueue.Count > MaxExecuteActionCount ? MaxExecuteActionCount : actionQueue.Count;

            if (executeCount >= MaxExecuteActionCount)
            {
                Debug.LogError("Execute Action Too Much : " + executeCount);
            }

            while (executeCount-- > 0)
            {
                Action action = actionQueue.Dequeue();
                // Null entries are still dequeued and count toward the frame's budget, but are
                // skipped.
                if (action != null)
                {
                    action();
                }
            }
        }

    }
}
