// Stand-in for DOTween (core): settings chained on tweens and controls of running tweens.
using System.Threading.Tasks;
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

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(s.Duration, callback);
            return s;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        // Runs from the given value to the end value given at creation.
        public static T From<T>(this T t, float fromValue) where T : Tweener
        {
            t.SetFrom(fromValue);
            return t;
        }

        // Runs from the end value given at creation to the current value.
        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFromCurrent();
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
                return;
            if (complete && t.parent == null && !float.IsInfinity(t.FullDuration))
                t.Goto(t.FullDuration);
            t.DoKill();
        }

        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || float.IsInfinity(t.FullDuration))
                return;
            t.Goto(t.FullDuration);
            if (t.parent == null)
                t.DoKill();
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.completed;
        public static bool IsComplete(this Tween t) => t != null && t.completed;

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        // For coroutines: waits until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => t == null || !t.active || t.completed);

        public static Task AsyncWaitForCompletion(this Tween t)
        {
            if (t == null || !t.active || t.completed)
                return Task.CompletedTask;
            t.finished ??= new TaskCompletionSource<bool>();
            return t.finished.Task;
        }
    }
}
