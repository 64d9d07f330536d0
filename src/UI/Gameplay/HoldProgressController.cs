/*
 * Keeps a hold-progress ring in sync with a hold interaction through its ProgressChanged event;
 * the per-frame update does nothing.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Utilities.Controllers;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class HoldProgressController : Controller
  {
    private readonly HoldInteractionController _holding;
    private readonly HoldProgressView _view;

    public HoldProgressController(HoldInteractionController holding, HoldProgressView view)
    {
      _holding = holding;
      _view = view;
    }

    protected override void OnEnable()
    {
      _holding.ProgressChanged += _view.SetProgress;
      // Pushes the current value right away, since the event only reports later changes.
      _view.SetProgress(_holding.Progress);
    }

    protected override void OnDisable()
    {
      _holding.ProgressChanged -= _view.SetProgress;
      // The null check uses Unity's overloaded comparison, so a view already destroyed is skipped;
      // otherwise the ring is reset to empty.
      if (_view != null) _view.SetProgress(0f);
    }

    protected override void UpdateLogic(float deltaTime)
    {
    }
  }
}
