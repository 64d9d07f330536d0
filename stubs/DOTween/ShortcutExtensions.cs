// Stand-in for DOTween (shortcuts and the UI / TextMesh Pro modules): DOScale, DOFade and friends.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Lerps
    {
        public static readonly Func<float, float, float, float> Float = (a, b, t) => a + (b - a) * t;
        public static readonly Func<Vector3, Vector3, float, Vector3> Vector =
            (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        public static readonly Func<float, float> SameFloat = v => v;
        public static readonly Func<float, Vector3> Uniform = v => new Vector3(v, v, v);

        public static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float endValue, float duration) =>
            new ValueTweener<float>(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, endValue, duration, Float, SameFloat);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerps.Vector, Lerps.Uniform);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Lerps.Alpha(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerps.Float, Lerps.SameFloat);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) =>
            Lerps.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
