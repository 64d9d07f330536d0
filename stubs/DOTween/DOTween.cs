// Stand-in for DOTween (core): the DOTween entry class and the per-frame update of running tweens.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        // Root tweens (not inside a sequence), in creation order.
        private static readonly List<Tween> Running = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        // Kills every tween (or those whose tweener target is the given object).
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in Running.ToArray())
                if (t is Tweener tw && ReferenceEquals(tw.target, target))
                {
                    t.Kill(complete);
                    n++;
                }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = Running.ToArray();
            foreach (var t in all)
                t.Kill(complete);
            return all.Length;
        }

        [ModuleInitializer]
        internal static void Init()
        {
            Engine.PreLateUpdate += Update;
            Engine.Resetting += Running.Clear;
        }

        internal static void Register(Tween t) => Running.Add(t);
        internal static void Unregister(Tween t) => Running.Remove(t);

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void Update()
        {
            if (Running.Count == 0)
                return;
            foreach (var t in Running.ToArray())
            {
                if (!t.active || !t.playing || t.parent != null)
                    continue;
                if (t.Dead)
                {
                    // The target was destroyed: the tween stops quietly.
                    t.active = false;
                    Unregister(t);
                    continue;
                }
                t.position += t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                if (t.Goto(t.position) && t.active)
                    t.DoKill();
            }
        }
    }
}
