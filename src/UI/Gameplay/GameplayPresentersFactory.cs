/*
 * Builds gameplay presenters by pulling their services out of the DI container at call time, so
 * each new presenter gets whatever the container resolves at that moment.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class GameplayPresentersFactory
  {
    private readonly DIContainer _container;

    public GameplayPresentersFactory(DIContainer container) =>
      _container = container;

    public PausePopupPresenter CreatePausePopupPresenter(PausePopupView view) =>
      new PausePopupPresenter(_container.Resolve<ICoroutinesPerformer>(),
        view,
        _container.Resolve<ICommonInput>());
  }
}
