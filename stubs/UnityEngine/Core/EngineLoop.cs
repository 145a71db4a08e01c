// Stand-in for the Unity engine: the frame loop the host calls (Time, Start/Update/FixedUpdate/LateUpdate, coroutines, Invoke, deferred Destroy, scene loads).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<(Object obj, float due)> s_Destroys = new List<(Object, float)>();

        /// <summary>Seconds one Tick() advances the clock by (default 1/60).</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>True once Application.Quit went through (wantsToQuit allowed it).</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised at the end of every frame, after end-of-frame coroutines and destroys.</summary>
        public static event Action FrameEnded;

        public static void Tick() => Tick(FrameDeltaTime);

        public static void Tick(float deltaSeconds)
        {
            SceneManagement.SceneManager.ProcessPending();
            Lifecycle.Compact();

            Time.frameCount++;
            Time.unscaledDeltaTime = deltaSeconds;
            Time.unscaledTime += deltaSeconds;
            float dt = Math.Min(deltaSeconds, Time.maximumDeltaTime) * Time.timeScale;
            Time.deltaTime = dt;
            Time.time += dt;

            Lifecycle.RunStarts();

            // fixed steps up to the new time
            if (Time.fixedDeltaTime > 0f)
            {
                int steps = 0;
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f && steps++ < 10)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Lifecycle.Run(m => m.FixedUpdate);
                    Coroutines.FixedStep++;
                    Coroutines.Resume(CoroutinePhase.Fixed);
                    Time.deltaTime = dt;
                }
                if (Time.fixedTime + Time.fixedDeltaTime <= Time.time) Time.fixedTime = Time.time;
            }

            Lifecycle.RunStarts();
            Lifecycle.Run(m => m.Update);
            Invokes.Run();
            Coroutines.Resume(CoroutinePhase.Update);
            SceneManagement.SceneManager.ProcessAsync();
            Lifecycle.Run(m => m.LateUpdate);
            Coroutines.Resume(CoroutinePhase.EndOfFrame);
            RunDestroys();
            FrameEnded?.Invoke();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Tick();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame) or maxFrames ran; answers whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return false;
                Tick();
            }
            return condition();
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyQueued && delay <= 0f) return;
            if (delay <= 0f) obj.m_DestroyQueued = true;
            s_Destroys.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        private static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var due = s_Destroys.FindAll(d => d.due <= Time.time);
            s_Destroys.RemoveAll(d => d.due <= Time.time);
            foreach (var (obj, _) in due) if (!Object.IsNull(obj)) obj.DestroyNow();
        }

        /// <summary>Destroys every object, forgets all schedules and scenes and resets the clock (for a fresh run in the same process).</summary>
        public static void Reset()
        {
            foreach (GameObject root in new List<GameObject>(SceneManagement.SceneManager.AllRoots())) root.DestroyNow();
            s_Destroys.Clear();
            Lifecycle.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            SceneManagement.SceneManager.Reset();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.fixedTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            QuitRequested = false;
        }
    }
}
