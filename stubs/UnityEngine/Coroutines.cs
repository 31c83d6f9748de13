// Stand-in for the Unity engine's coroutines and player loop: yield instructions, Coroutine, and
// EngineLoop (not an engine type) which the start and the tests use to run frames by hand.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Run as a nested enumerator that yields null until the predicate holds, so one already true does not wait.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !m_Predicate();
        public void Reset() { }
    }

    /// <summary>A running coroutine: a stack of enumerators, the nested ones on top.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_All = new List<Coroutine>();
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour m_Owner;
        internal object m_Wait;      // null (next frame), WaitForEndOfFrame or another Coroutine
        internal int m_WakeFrame;    // the first frame in which it may go on
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Step()
        {
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { m_Done = true; Debug.LogException(e); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                if (y is Coroutine other && other.m_Done) continue;
                m_Wait = y is WaitForEndOfFrame || y is Coroutine ? y : null;
                // Yielded inside a frame, WaitForEndOfFrame goes on at that frame's end; all else waits for the next frame.
                m_WakeFrame = Time.frameCount + (y is WaitForEndOfFrame && EngineLoop.s_InFrame ? 0 : 1);
                return;
            }
        }

        internal bool Ready(bool endOfFrame) => !m_Done && m_WakeFrame <= Time.frameCount && (endOfFrame
            ? m_Wait is WaitForEndOfFrame
            : m_Wait == null || (m_Wait is Coroutine c && c.m_Done));
    }

    /// <summary>Not an engine type: runs the player loop one frame at a time.</summary>
    public static class EngineLoop
    {
        internal static bool s_InFrame;

        public static bool HasRunningCoroutines => Coroutine.s_All.Exists(c => !c.m_Done);

        /// <summary>Start for new behaviours, Update in creation order, coroutines waiting for the
        /// next frame, then WaitForEndOfFrame; input given for this frame is cleared at the end.</summary>
        public static void RunFrame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            s_InFrame = true;
            try
            {
                foreach (Behaviour b in Behaviour.s_All.ToArray())
                    if (b.m_Live && !b.m_Started)
                    {
                        b.m_Started = true;
                        if (b.Send("Start") is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
                    }
                foreach (Behaviour b in Behaviour.s_All.ToArray())
                    if (b.m_Live && b.m_Started) b.Send("Update");
                foreach (Coroutine c in Coroutine.s_All.ToArray())
                    if (c.Ready(false)) c.Step();
                foreach (Coroutine c in Coroutine.s_All.ToArray())
                    if (c.Ready(true)) c.Step();
            }
            finally
            {
                s_InFrame = false;
                Coroutine.s_All.RemoveAll(c => c.m_Done);
                Input.EndFrame();
            }
        }

        /// <summary>Runs frames while a coroutine runs or a Start is due; returns the frames run.</summary>
        public static int RunUntilIdle(int maxFrames = 100000)
        {
            int frames = 0;
            while (frames < maxFrames && (HasRunningCoroutines || Behaviour.s_All.Exists(b => b.m_Live && !b.m_Started)))
            {
                RunFrame();
                frames++;
            }
            return frames;
        }

        /// <summary>Destroys every GameObject and clears coroutines, input, time and the quit flag.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go.transform.m_Parent is null) Object.Destroy(go);
            GameObject.s_All.Clear();
            Behaviour.s_All.Clear();
            Coroutine.s_All.Clear();
            Input.Reset();
            Time.Reset();
            Application.QuitRequested = false;
        }
    }
}
