// Stand-in for DOTween (core): settings chained on tweens and controls of running tweens.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.Duration, t);
            return s;
        }

        // Starts together with the previously added tween.
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(s.LastStart, t);
            return s;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // Runs from the given value to the end value given at creation.
        public static T From<T>(this T t, float fromValue) where T : Tweener
        {
            t.SetFrom(fromValue);
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
                return;
            if (complete && t.parent == null)
                t.Goto(t.Duration);
            t.DoKill();
        }

        // For coroutines: waits until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => t == null || !t.active || t.completed);
    }
}
