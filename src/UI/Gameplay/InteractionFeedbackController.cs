/*
 * Drives the gameplay crosshair, the context control hints and the outline on the object under
 * aim. It reacts to input mode and interaction target events to show or hide these, and each frame
 * rewrites the hint row for the current target. Everything is shown only in gameplay input mode,
 * and disabling the controller unsubscribes and hides it all.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class InteractionFeedbackController : Controller
  {
    private readonly Color _color;
    private readonly CrosshairView _crosshair;
    private readonly InteractionController _interaction;
    private readonly ICommonInput _input;
    private readonly float _width;
    private InputHintView _hint;
    /// <summary>
    /// Outline currently shown; it is hidden before any other target is outlined.
    /// </summary>
    private InteractionOutlineTarget _target;

    public InteractionFeedbackController(InteractionController interaction, ICommonInput input,
      CrosshairView crosshair, Color color, float width)
    {
      _interaction = interaction;
      _input = input;
      _crosshair = crosshair;
      _color = color;
      _width = width;
    }

    protected override void OnEnable()
    {
      _input.ModeChanged += RefreshMode;
      _interaction.TargetChanged += RefreshTarget;
      // Applies the current mode at once, which also creates the hint row and outlines any
      // existing target.
      RefreshMode();
    }

    protected override void OnDisable()
    {
      _input.ModeChanged -= RefreshMode;
      _interaction.TargetChanged -= RefreshTarget;
      ClearOutline();
      if (_hint != null) _hint.gameObject.SetActive(false);
      if (_crosshair != null) _crosshair.gameObject.SetActive(false);
    }

    protected override void UpdateLogic(float deltaTime)
    {
      // Without a crosshair no hint row is ever created, so this also stops all per-frame work.
      if (_hint == null || _input.CurrentMode != CommonInputMode.Gameplay) return;
      var target = _interaction.CurrentTarget;
      _hint.gameObject.SetActive(target != null);
      if (target != null)
      {
        // Pick-up targets use the left mouse button; every other input type uses E.
        var key = target.InputType == InteractionInputType.PickUp ? "LMB" : "E";
        var hold = (target as Component)?.GetComponentInParent<IHoldInteraction>();
        // When a hold interaction in the target's parents can run, a second E hint is added; Show
        // ignores repeats, so calling it each frame is cheap.
        if (hold != null && hold.CanExecute) _hint.Show((key, target.InteractionText), ("E", "(зажать) — распаковать"));
        else _hint.Show((key, target.InteractionText));
      }
    }

    private void RefreshMode()
    {
      var gameplay = _input.CurrentMode == CommonInputMode.Gameplay;
      if (_crosshair == null) return;
      // Created lazily under the same parent as the crosshair.
      if (_hint == null) _hint = InputHintView.Create(_crosshair.transform.parent);
      _hint.gameObject.SetActive(gameplay && _interaction.CurrentTarget != null);
      _crosshair.gameObject.SetActive(gameplay);
      RefreshTarget(gameplay ? _interaction.CurrentTarget : null);
    }

    private void RefreshTarget(IInteractable target)
    {
      ClearOutline();
      if (_input.CurrentMode != CommonInputMode.Gameplay)
        return;
      // The second check uses Unity's null comparison to drop targets that were destroyed.
      if (!(target is Component component) || component == null)
        return;
      // Chairs and guest chairs never get an outline.
      if (component.GetComponentInParent<Develop.Runtime.Gameplay.Interaction.Actions.SitOnChairAction>() != null ||
        component.GetComponentInParent<Develop.Runtime.Gameplay.Guests.GuestChair>() != null) return;

      _target = component.GetComponentInParent<InteractionOutlineTarget>();
      // Reuses an outline component on the target or its parents, otherwise adds one to the target
      // itself, where it then stays.
      if (_target == null)
        _target = component.gameObject.AddComponent<InteractionOutlineTarget>();
      _target.Show(_color, _width);
    }

    private void ClearOutline()
    {
      if (_target != null)
        _target.Hide();
      _target = null;
    }
  }
}
