/*
 * Popup service for the gameplay scene: it places popups under the gameplay UI root's popups layer
 * and opens the pause popup by pairing a view from the shared views factory with a presenter from
 * the gameplay presenters factory.
 */
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class GameplayPopupService : PopupService
  {
    private readonly GameplayPresentersFactory _gameplayPresentersFactory;
    private readonly GameplayUIRoot _root;

    public GameplayPopupService(
      ViewsFactory viewsFactory,
      ProjectPresentersFactory projectPresentersFactory,
      GameplayPresentersFactory gameplayPresentersFactory,
      GameplayUIRoot root
    ) : base(viewsFactory, projectPresentersFactory)
    {
      _gameplayPresentersFactory = gameplayPresentersFactory;
      _root = root;
    }

    protected override Transform PopupLayer => _root.PopupsLayer;

    public PausePopupPresenter OpenPause(System.Action closed = null)
    {
      // The view is created first because the presenter takes it as a constructor argument;
      // OnPopupCreated then hands both, plus the optional closed callback, to the base service.
      var view = ViewsFactory.Create<PausePopupView>(ViewIDs.PausePopup, PopupLayer);
      var presenter = _gameplayPresentersFactory.CreatePausePopupPresenter(view);
      OnPopupCreated(presenter, view, closed);
      return presenter;
    }
  }
}
