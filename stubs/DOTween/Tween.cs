// Stand-in for DOTween (core): tweens, tweeners and sequences that advance on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// This Ease has only the sine, quad, cubic, quart and back curves. DOTween's own enum also has
    /// expo, circ, elastic, bounce, flash and other values, which do not exist in this stub.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InBack, OutBack, InOutBack
    }

    public abstract class Tween
    {
        internal Ease ease;
        internal bool active = true;            // false once killed
        internal bool completed;
        internal Sequence parent;
        internal float position;                // elapsed time of a root tween

        internal Tween(Ease defaultEase)
        {
            ease = defaultEase;
            DOTween.Register(this);
        }

        internal abstract float Duration { get; }
        internal abstract void Render(float localTime);
        internal virtual bool Dead => false;    // a tweener whose target was destroyed

        // Shows the tween at time t (its own clock). Returns true once at or past its end.
        internal bool Goto(float t)
        {
            if (t < 0f || Dead)
                return false;
            float d = Duration;
            bool end = t >= d;
            Render(end ? d : t);
            if (end)
                completed = true;
            return end;
        }

        internal void DoKill()
        {
            if (!active)
                return;
            active = false;
            if (this is Sequence s)
                s.KillChildren();
            DOTween.Unregister(this);
        }
    }

    public abstract class Tweener : Tween
    {
        internal object target;

        /// <summary>
        /// Here every tweener starts at a fixed OutQuad. In DOTween it takes
        /// DOTween.defaultEaseType, which is OutQuad unless changed, and this stub has no such
        /// setting.
        /// </summary>
        internal Tweener() : base(Ease.OutQuad) { }

        internal override bool Dead => target is UnityEngine.Object o && o == null;
        internal abstract void SetFrom(float value);
    }

    // A tweener over one value of type T, read and written through the target's property.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _get;
        private readonly Action<T> _set;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<float, T> _fromFloat;
        private readonly float _duration;
        private T _start, _end;
        private bool _started;

        public ValueTweener(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<float, T> fromFloat)
        {
            this.target = target;
            _get = get;
            _set = set;
            _end = end;
            _duration = duration;
            _lerp = lerp;
            _fromFloat = fromFloat;
        }

        internal override float Duration => _duration;

        internal override void Render(float localTime)
        {
            if (!_started)
            {
                _started = true;
                _start = _get();
            }
            float p = _duration > 0f ? Mathf.Clamp01(localTime / _duration) : 1f;
            _set(_lerp(_start, _end, Easing.Evaluate(ease, p)));
        }

        // From: the target jumps to the from value at once and the tween runs from there to the end value.
        internal override void SetFrom(float value)
        {
            _start = _fromFloat(value);
            _started = true;
            if (!Dead)
                _set(_start);
        }
    }

    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float At;
            public Tween Tween;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _duration;
        private float _lastStart;

        internal Sequence() : base(Ease.Linear) { }

        internal override float Duration => _duration;

        internal void Add(float at, Tween tween)
        {
            DOTween.Unregister(tween);
            tween.parent = this;
            tween.position = 0f;
            _items.Add(new Item { At = at, Tween = tween });
            _lastStart = at;
            _duration = Mathf.Max(_duration, at + tween.Duration);
        }

        internal float LastStart => _lastStart;

        internal override void Render(float localTime)
        {
            if (ease != Ease.Linear && ease != Ease.Unset && _duration > 0f)
                localTime = Easing.Evaluate(ease, localTime / _duration) * _duration;
            foreach (var item in _items)
                if (item.Tween.active)
                    item.Tween.Goto(localTime - item.At);
        }

        internal void KillChildren()
        {
            foreach (var item in _items)
            {
                if (item.Tween is Sequence s)
                    s.KillChildren();
                item.Tween.active = false;
            }
        }
    }

    internal static class Easing
    {
        private const float Back = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < .5f ? 2f * t * t : 1f - MathF.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < .5f ? 4f * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - MathF.Pow(1f - t, 4f);
                case Ease.InOutQuart: return t < .5f ? 8f * t * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 4f) / 2f;
                case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1f + (Back + 1f) * MathF.Pow(t - 1f, 3f) + Back * MathF.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    const float b2 = Back * 1.525f;
                    return t < .5f
                        ? MathF.Pow(2f * t, 2f) * ((b2 + 1f) * 2f * t - b2) / 2f
                        : (MathF.Pow(2f * t - 2f, 2f) * ((b2 + 1f) * (t * 2f - 2f) + b2) + 2f) / 2f;
                default: return t;
            }
        }
    }
}
