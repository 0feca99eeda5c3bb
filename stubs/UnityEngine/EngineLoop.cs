// Stand-in for the Unity engine's player loop: messages by name, coroutines, Time and Debug, and
// EngineLoop, a stand-in-only way for a host to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Send(Component component, string message)
        {
            var type = component.GetType();
            if (!s_methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, message)] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>The component becomes live: Awake once, then OnEnable while enabled.</summary>
        public static void Enter(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb.m_destroyed || !mb.gameObject.IsLive)
            {
                return;
            }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.m_onEnableCalled && mb.gameObject.IsLive)
            {
                mb.m_onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        public static void Leave(Component component, bool destroy)
        {
            if (!(component is MonoBehaviour mb))
            {
                return;
            }
            if (mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = false;
                mb.m_coroutines.Clear();
                Send(mb, "OnDisable");
            }
            if (destroy && mb.m_awoken)
            {
                mb.m_awoken = false;
                Send(mb, "OnDestroy");
            }
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public class WaitForSecondsRealtime : WaitForSeconds
    {
        /// <summary>
        /// This waits on the same frame clock as WaitForSeconds here, whereas Unity's
        /// WaitForSecondsRealtime counts unscaled real time.
        /// </summary>
        public WaitForSecondsRealtime(float time) : base(time)
        {
        }
    }

    public class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private float m_wakeTime;
        private Coroutine m_waitFor;
        internal bool m_done;

        internal Coroutine(IEnumerator routine) => m_stack.Push(routine);

        internal void Step(MonoBehaviour owner)
        {
            if (Time.time < m_wakeTime || (m_waitFor != null && !m_waitFor.m_done))
            {
                return;
            }
            while (m_stack.Count > 0)
            {
                bool more;
                try
                {
                    more = m_stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    m_stack.Clear();
                }
                if (!more)
                {
                    if (m_stack.Count > 0)
                    {
                        m_stack.Pop();
                    }
                    continue;
                }
                switch (m_stack.Peek().Current)
                {
                    case WaitForSeconds wait:
                        m_wakeTime = Time.time + wait.m_seconds;
                        return;
                    case Coroutine other:
                        m_waitFor = other;
                        return;
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
            m_done = true;
            owner.m_coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogException(Exception exception) => System.Console.Error.WriteLine(exception);
    }

    /// <summary>Stand-in only: runs the player loop's frames for a host or a test.</summary>
    public static class EngineLoop
    {
        public static void RunFrames(int count, float dt)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame(dt);
            }
        }

        public static void RunFrame(float dt)
        {
            Time.deltaTime = dt;
            // FixedUpdate runs exactly once per frame here, with a step equal to dt, whereas Unity
            // runs it on its own fixed step, zero or more times a frame.
            Time.fixedDeltaTime = dt;
            Time.time += dt;
            // What is live when the frame starts; what wakes during it waits for the next frame.
            var live = Live();
            foreach (var mb in live)
            {
                if (!mb.m_started && mb.m_onEnableCalled)
                {
                    mb.m_started = true;
                    Messages.Send(mb, "Start");
                }
            }
            Send(live, "FixedUpdate");
            Send(live, "Update");
            // Only enabled behaviours on live objects step their coroutines here, so setting
            // enabled to false pauses them. Unity keeps running a behaviour's coroutines after
            // enabled is set to false, and stops them only when its GameObject is deactivated or
            // the behaviour is destroyed.
            foreach (var mb in live)
            {
                foreach (var coroutine in mb.m_coroutines.ToArray())
                {
                    if (mb.m_onEnableCalled)
                    {
                        coroutine.Step(mb);
                    }
                }
            }
            Send(live, "LateUpdate");
        }

        private static void Send(List<MonoBehaviour> live, string message)
        {
            foreach (var mb in live)
            {
                if (mb.m_started && mb.m_onEnableCalled && !mb.m_destroyed)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        private static List<MonoBehaviour> Live()
        {
            return GameObject.s_scene.Where(x => x.IsLive).SelectMany(x => x.m_components).OfType<MonoBehaviour>().Where(x => x.enabled).ToList();
        }

        /// <summary>Destroys every scene object and sets the clock back to 0.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_scene.Where(x => x.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(go);
            }
            GameObject.s_scene.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
        }
    }
}
