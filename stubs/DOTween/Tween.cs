// Stand-in for DOTween (core): tweens, tweeners and sequences that advance on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InBack, OutBack, InOutBack
    }

    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;                 // -1: forever
        internal LoopType loopType;
        internal bool independentUpdate;
        internal Ease ease;
        internal bool active = true;            // false once killed
        internal bool playing = true;
        internal bool completed;
        internal Sequence parent;
        internal float position;                // elapsed time of a root tween, delay included
        internal TweenCallback onComplete, onKill;
        internal TaskCompletionSource<bool> finished;

        internal Tween(Ease defaultEase)
        {
            ease = defaultEase;
            DOTween.Register(this);
        }

        internal abstract float Duration { get; }
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;
        internal abstract void Render(float localTime);
        internal virtual bool Dead => false;    // a tweener whose target was destroyed

        // Shows the tween at time t (its own clock, delay included). Returns true once at or past its end.
        internal bool Goto(float t)
        {
            if (t < delay || Dead)
                return false;
            float inner = t - delay, d = Duration;
            bool end = loops >= 0 && inner >= d * loops;
            float local;
            if (end)
                local = loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : d;
            else if (d <= 0f)
                local = d;
            else
            {
                int n = (int)(inner / d);
                local = inner - n * d;
                if (loopType == LoopType.Yoyo && n % 2 == 1)
                    local = d - local;
            }
            Render(local);
            if (end && !completed)
            {
                completed = true;
                DOTween.Invoke(onComplete);
                finished?.TrySetResult(true);
            }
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
            DOTween.Invoke(onKill);
            finished?.TrySetResult(true);
        }
    }

    public abstract class Tweener : Tween
    {
        internal object target;

        internal Tweener() : base(Ease.OutQuad) { }

        internal override bool Dead => target is UnityEngine.Object o && o == null;
        internal abstract void SetFrom(float value);
        internal abstract void SetFromCurrent();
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

        internal override void SetFromCurrent()
        {
            _start = _end;
            _end = _get();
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
            public TweenCallback Callback;
            public bool Fired;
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
            float full = tween.loops < 0 ? tween.delay + tween.Duration : tween.FullDuration;
            _duration = Mathf.Max(_duration, at + full);
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            _items.Add(new Item { At = at, Callback = callback });
            _duration = Mathf.Max(_duration, at);
        }

        internal void AddInterval(float interval) => _duration += interval;
        internal float LastStart => _lastStart;

        internal override void Render(float localTime)
        {
            if (ease != Ease.Linear && ease != Ease.Unset && _duration > 0f)
                localTime = Easing.Evaluate(ease, localTime / _duration) * _duration;
            for (int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (item.Callback != null)
                {
                    if (!item.Fired && localTime >= item.At)
                    {
                        item.Fired = true;
                        _items[i] = item;
                        DOTween.Invoke(item.Callback);
                    }
                }
                else if (item.Tween.active)
                    item.Tween.Goto(localTime - item.At);
            }
        }

        internal void KillChildren()
        {
            foreach (var item in _items)
                if (item.Tween != null)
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
