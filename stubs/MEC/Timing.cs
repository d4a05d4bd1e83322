// Stand-in for More Effective Coroutines (MEC): IEnumerator<float> coroutines stepped once per frame by a hidden MonoBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle
    {
        internal readonly int id;
        internal CoroutineHandle(int id) { this.id = id; }
    }

    // A yielded value is the Timing.LocalTime at which the coroutine resumes (0 = next frame).
    // float.NaN means "wait until the handle given to WaitUntilDone just before has finished".
    public class Timing : MonoBehaviour
    {
        private class Running
        {
            public CoroutineHandle handle;
            public IEnumerator<float> routine;
            public float resumeAt;
            public CoroutineHandle? waitFor;
            public int lastFrame;
        }

        private static Timing instance;
        private static int lastId;
        private static CoroutineHandle? pendingWait;
        private readonly List<Running> running = new List<Running>();

        public static float LocalTime => Time.time;

        /// <summary>
        /// Every coroutine here is stepped in the Update step only; MEC's RunCoroutine also takes a
        /// segment, such as FixedUpdate or LateUpdate, to run in.
        /// </summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (instance == null)
            {
                var go = new GameObject("Timing Controller");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Timing>();
                pendingWait = null;
            }
            var run = new Running { handle = new CoroutineHandle(++lastId), routine = coroutine };
            instance.running.Add(run);
            // The first step runs at once, the rest on later frames.
            instance.Advance(run);
            return run.handle;
        }

        public static float WaitForSeconds(float seconds) => LocalTime + seconds;

        public static float WaitUntilDone(CoroutineHandle handle)
        {
            pendingWait = handle;
            return float.NaN;
        }

        private bool IsRunning(CoroutineHandle handle) => running.Exists(r => r.handle.id == handle.id);

        private void Update()
        {
            foreach (Running run in running.ToArray())
            {
                if (run.lastFrame == Time.frameCount || !running.Contains(run))
                    continue;
                if (run.waitFor.HasValue)
                {
                    if (IsRunning(run.waitFor.Value))
                        continue;
                    run.waitFor = null;
                }
                else if (LocalTime < run.resumeAt)
                    continue;
                Advance(run);
            }
        }

        private void Advance(Running run)
        {
            run.lastFrame = Time.frameCount;
            bool more;
            try
            {
                more = run.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                more = false;
            }
            if (!more)
            {
                running.Remove(run);
                return;
            }
            float value = run.routine.Current;
            if (float.IsNaN(value) && pendingWait.HasValue)
            {
                run.waitFor = pendingWait;
                pendingWait = null;
            }
            else
                run.resumeAt = value;
        }
    }
}
