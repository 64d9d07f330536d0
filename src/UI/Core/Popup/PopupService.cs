/*
 * Pairs each popup presenter it opens with its view and an optional closed callback, keyed by the
 * presenter. Opening creates the view under PopupLayer, builds the presenter through the factory,
 * records it, subscribes to its close request and initializes it, which starts the show animation.
 * A close request removes the entry, disposes the presenter, destroys the view and then runs the
 * callback. Dispose closes whatever is still open without running the callbacks.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// Opens popups on the scene's popup layer and closes them on their presenters' request. Popups
    /// still open when the scene container is disposed are closed with it.
    /// </summary>
    public abstract class PopupService : IDisposable
    {
        private readonly ProjectPresentersFactory _presentersFactory;
        private readonly Dictionary<PopupPresenterBase, OpenPopup> _openPopups = new Dictionary<PopupPresenterBase, OpenPopup>();

        protected PopupService(ViewsFactory viewsFactory, ProjectPresentersFactory presentersFactory)
        {
            ViewsFactory = viewsFactory;
            _presentersFactory = presentersFactory;
        }

        protected ViewsFactory ViewsFactory { get; }

        protected abstract Transform PopupLayer { get; }

        public ConfirmPopupPresenter OpenConfirmation(string titleKey, string messageKey, Action confirmed, Action closed = null)
        {
            var view = ViewsFactory.Create<ConfirmPopupView>(ViewIDs.ConfirmPopup, PopupLayer);
            var presenter = _presentersFactory.CreateConfirmPopupPresenter(view, titleKey, messageKey, confirmed);
            OnPopupCreated(presenter, view, closed);
            return presenter;
        }

        public SettingsPopupPresenter OpenSettings(Action closed = null)
        {
            var view = ViewsFactory.Create<SettingsPopupView>(ViewIDs.SettingsPopup, PopupLayer);
            var presenter = _presentersFactory.CreateSettingsPopupPresenter(view);
            OnPopupCreated(presenter, view, closed);
            return presenter;
        }

        public void Dispose()
        {
            // A snapshot of the entries is iterated, so the loop does not depend on the dictionary
            // that Clear empties afterwards.
            foreach (KeyValuePair<PopupPresenterBase, OpenPopup> popup in new List<KeyValuePair<PopupPresenterBase, OpenPopup>>(_openPopups))
                Close(popup.Key, popup.Value);

            _openPopups.Clear();
        }

        protected void OnPopupCreated(PopupPresenterBase presenter, PopupViewBase view, Action closed = null)
        {
            // The entry and the subscription come before Initialize, so the show animation starts
            // only for a popup the service already tracks; Add throws if the same presenter is
            // opened twice.
            _openPopups.Add(presenter, new OpenPopup(view, closed));
            presenter.CloseRequested += OnCloseRequested;
            presenter.Initialize();
        }

        private void OnCloseRequested(PopupPresenterBase presenter)
        {
            // Remove with out both finds and drops the entry; a presenter that is unknown or
            // already closed is ignored, so a late event cannot close it twice.
            if (!_openPopups.Remove(presenter, out OpenPopup popup))
                return;

            Close(presenter, popup);
            popup.Closed?.Invoke();
        }

        private static void Close(PopupPresenterBase presenter, OpenPopup popup)
        {
            // The base Dispose sets CloseRequested to null, which detaches this service's handler
            // without an explicit unsubscribe.
            presenter.Dispose();

            if (popup.View != null)
                UnityEngine.Object.Destroy(popup.View.gameObject);
        }

        private readonly struct OpenPopup
        {
            public OpenPopup(PopupViewBase view, Action closed)
            {
                View = view;
                Closed = closed;
            }

            public PopupViewBase View { get; }
            public Action Closed { get; }
        }
    }
}
