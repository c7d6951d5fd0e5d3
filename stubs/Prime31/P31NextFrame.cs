// Stand-in helper for the Prime31 plug-ins: delivers their callbacks on the next frame, on the main thread, as a device does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    internal sealed class P31NextFrame : MonoBehaviour
    {
        static P31NextFrame s_runner;
        static List<Action> s_pending = new List<Action>();

        internal static void Call(Action action)
        {
            s_pending.Add(action);
            if (s_runner == null)
            {
                var go = new GameObject("Prime31NextFrame");
                DontDestroyOnLoad(go);
                s_runner = go.AddComponent<P31NextFrame>();
            }
        }

        void Update()
        {
            if (s_pending.Count == 0) return;
            var due = s_pending.ToArray();
            s_pending.Clear();
            foreach (var action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        void OnDestroy()
        {
            if (s_runner == this) { s_runner = null; s_pending.Clear(); }
        }
    }
}
