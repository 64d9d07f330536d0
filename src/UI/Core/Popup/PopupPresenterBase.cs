/*
 * Drives a popup's life through its view's tweens. Initialize starts the show tween. A close
 * request runs one coroutine that replaces the show tween with the hide tween and raises
 * CloseRequested only after the hide finishes. Dispose kills any tween or coroutine still running
 * and drops the listeners.
 */
using System;
using System.Collections;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using DG.Tweening;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// Shows its view on Initialize. A close request plays the hide animation, then tells the
    /// owning PopupService, which disposes the presenter and destroys the view.
    /// </summary>
    public abstract class PopupPresenterBase : IPresenter
    {
        private readonly ICoroutinesPerformer _coroutines;
        private Tween _animation;
        private Coroutine _closing;

        protected PopupPresenterBase(ICoroutinesPerformer coroutines)
        {
            _coroutines = coroutines;
        }

        public event Action<PopupPresenterBase> CloseRequested;

        protected abstract PopupViewBase PopupView { get; }

        public virtual void Initialize()
        {
            _animation = PopupView.Show();
        }

        public virtual void Dispose()
        {
            _animation?.Kill();
            _coroutines.StopPerform(_closing);
            CloseRequested = null;
        }

        protected void OnCloseRequest()
        {
            // Further requests while the popup is hiding are ignored because _closing stays set,
            // so CloseRequested fires at most once per presenter.
            if (_closing == null)
                _closing = _coroutines.StartPerform(Close());
        }

        private IEnumerator Close()
        {
            _animation?.Kill();
            _animation = PopupView.Hide();
            yield return _animation.WaitForCompletion();

            CloseRequested?.Invoke(this);
        }
    }
}
