// Stand-in for DOTween (core): the DOTween entry class and the per-frame update of running tweens.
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

        [ModuleInitializer]
        internal static void Init()
        {
            Engine.PreLateUpdate += Update;
            Engine.Resetting += Running.Clear;
        }

        internal static void Register(Tween t) => Running.Add(t);
        internal static void Unregister(Tween t) => Running.Remove(t);

        private static void Update()
        {
            if (Running.Count == 0)
                return;
            foreach (var t in Running.ToArray())
            {
                if (!t.active || t.parent != null)
                    continue;
                if (t.Dead)
                {
                    // The target was destroyed: the tween stops quietly.
                    t.active = false;
                    Unregister(t);
                    continue;
                }
                t.position += Time.deltaTime;
                if (t.Goto(t.position) && t.active)
                    t.DoKill();
            }
        }
    }
}
