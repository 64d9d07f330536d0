/*
 * A view that can show and hide; each call returns a DOTween Tween that callers can await or
 * chain.
 */
using DG.Tweening;

namespace _Project.Develop.Runtime.UI.Core
{
    public interface IShowableView : IView
    {
        Tween Hide();
        Tween Show();
    }
}
