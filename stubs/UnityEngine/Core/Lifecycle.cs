// Stand-in for the Unity engine: the MonoBehaviour message calls (found by reflection), coroutines and Invoke schedules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        }

        private static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_MethodCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static int s_DeferDepth;
        private static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();

        internal static Messages For(Type t)
        {
            if (s_Cache.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
            };
            s_Cache[t] = m;
            return m;
        }

        /// <summary>An instance method by name declared on the type or a base (private ones too), taking no or the given count of parameters.</summary>
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            var key = (t, name, paramCount);
            if (s_MethodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type cur = t; cur != null && cur != typeof(object); cur = cur.BaseType)
            {
                foreach (MethodInfo mi in cur.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethodDefinition) { found = mi; break; }
                if (found != null) break;
            }
            s_MethodCache[key] = found;
            return found;
        }

        internal static MethodInfo FindMethod(Type t, string name, object value)
            => value != null ? FindMethod(t, name, 1) ?? FindMethod(t, name, 0) : FindMethod(t, name, 0) ?? FindMethod(t, name, 1);

        internal static object Invoke(Object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        // ---- awaking, enabling, destroying ----
        internal static void BeginDefer() => s_DeferDepth++;
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            while (s_Deferred.Count > 0)
            {
                MonoBehaviour[] pending = s_Deferred.ToArray();
                s_Deferred.Clear();
                foreach (MonoBehaviour mb in pending)
                    if (!mb.m_Destroyed && !mb.m_Awoken && mb.gameObject.activeInHierarchy) Awake(mb);
            }
        }

        internal static void OnAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Awake(mb);
        }

        private static void Awake(MonoBehaviour mb)
        {
            if (s_DeferDepth > 0) { if (!s_Deferred.Contains(mb)) s_Deferred.Add(mb); return; }
            mb.m_Awoken = true;
            Messages msg = For(mb.GetType());
            Live.Add(mb);
            Invoke(mb, msg.Awake);
            if (!mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy && !mb.m_OnEnableCalled) Enable(mb);
        }

        private static void Enable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = true;
            Invoke(mb, For(mb.GetType()).OnEnable);
        }

        private static void Disable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = false;
            Invoke(mb, For(mb.GetType()).OnDisable);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled) Enable(mb);
            else if (!mb.m_Enabled && mb.m_OnEnableCalled) Disable(mb);
        }

        internal static List<(GameObject go, bool active)> Snapshot(GameObject root)
            => root.Descendants(true).Select(g => (g, g.activeInHierarchy)).ToList();

        internal static void Apply(List<(GameObject go, bool active)> before)
        {
            foreach (var (go, was) in before)
            {
                if (go.m_Destroyed) continue;
                bool now = go.activeInHierarchy;
                if (now == was) continue;
                foreach (Component c in go.ComponentList.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (now)
                    {
                        if (!mb.m_Awoken) Awake(mb);
                        else if (mb.m_Enabled && !mb.m_OnEnableCalled) Enable(mb);
                    }
                    else
                    {
                        if (mb.m_OnEnableCalled) Disable(mb);
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void Destroying(Component c, bool wasActive)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (mb.m_OnEnableCalled) Disable(mb);
            mb.StopAllCoroutines();
            Invokes.Cancel(mb);
            if (mb.m_Awoken) Invoke(mb, For(mb.GetType()).OnDestroy);
        }

        // ---- per-frame calls ----
        internal static void Compact() => Live.RemoveAll(m => m.m_Destroyed);

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in Live.ToArray())
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                    mb.m_Started = true;
                    any = true;
                    object r = Invoke(mb, For(mb.GetType()).Start);
                    if (r is IEnumerator routine && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
                if (!any) break;
            }
        }

        internal static void Run(Func<Messages, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in Live.ToArray())
            {
                if (!mb.m_Started || mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                MethodInfo m = pick(For(mb.GetType()));
                if (m != null) Invoke(mb, m);
            }
        }

        internal static void Broadcast(string message, object arg = null)
        {
            foreach (MonoBehaviour mb in Live.ToArray())
            {
                if (mb.m_Destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), message, arg);
                if (m != null) Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }

        internal static void Reset() { Live.Clear(); s_Deferred.Clear(); s_DeferDepth = 0; }
    }

    internal enum CoroutinePhase { Fixed, Update, EndOfFrame }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();
        internal static int FixedStep;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            c.Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.Stop(); return; }
                if (c.Done) return;
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { c.Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                c.Wait = y;
                c.WaitFrame = Time.frameCount;
                c.WaitFixedStep = FixedStep;
                if (y is WaitForSeconds w) c.WaitUntilTime = Time.time + w.m_Seconds;
                return;
            }
        }

        private static bool Ready(Coroutine c, CoroutinePhase phase)
        {
            switch (c.Wait)
            {
                case WaitForEndOfFrame _: return phase == CoroutinePhase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == CoroutinePhase.Fixed && FixedStep > c.WaitFixedStep;
                case WaitForSeconds _: return phase == CoroutinePhase.Update && Time.frameCount > c.WaitFrame && Time.time >= c.WaitUntilTime;
                case Coroutine other: return phase == CoroutinePhase.Update && (other.Done || other.Owner == null || other.Owner.m_Destroyed);
                case AsyncOperation op: return phase == CoroutinePhase.Update && op.isDone;
                default: return phase == CoroutinePhase.Update && Time.frameCount > c.WaitFrame;
            }
        }

        internal static void Resume(CoroutinePhase phase)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.Done) continue;
                if (c.Owner.m_Destroyed || !c.Owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (Ready(c, phase)) Step(c);
            }
            s_All.RemoveAll(c => c.Done);
        }

        internal static void Reset() => s_All.Clear();
    }

    internal static class Invokes
    {
        private sealed class Entry { public MonoBehaviour Owner; public string Name; public float Due; public bool Cancelled; }
        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float delay)
        {
            if (owner == null || owner.m_Destroyed) return;
            s_Entries.Add(new Entry { Owner = owner, Name = name, Due = Time.time + Math.Max(0f, delay) });
        }

        internal static void Cancel(MonoBehaviour owner)
        {
            foreach (Entry e in s_Entries) if (e.Owner == owner) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.Cancelled) continue;
                if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
                if (Time.time < e.Due) continue;
                e.Cancelled = true;
                MethodInfo m = Lifecycle.FindMethod(e.Owner.GetType(), e.Name, 0);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.Name} couldn't be called."); continue; }
                Lifecycle.Invoke(e.Owner, m);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Reset() => s_Entries.Clear();
    }
}
