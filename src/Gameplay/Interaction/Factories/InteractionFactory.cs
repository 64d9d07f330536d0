/*
 * Assembles the controller set for one interactor. The constructor checks the shared dependencies
 * up front, including the UI views that Create will need, so a misconfigured scene fails when the
 * factory is built. Create builds a sphere scanner and gives it to an InteractionController. The
 * feedback, hold and hold-progress controllers all take that same interaction controller or the
 * hold controller, so they share one current target and one busy state. Carrier interactors also
 * get carry input and placement controllers. Everything is returned as one CompositeController.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Carrying.Controllers;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Gameplay.Interaction.Scanning;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Gameplay.Placement;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Factories
{
    public class InteractionFactory
    {
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        private readonly GameplayUIRoot _ui;
        private readonly OutlineConfig _outlineConfig;
        private readonly PlacementConfig _placementConfig;

        public InteractionFactory(
            IInteractionInput input,
            ICommonInput commonInput,
            GameplayUIRoot ui,
            OutlineConfig outlineConfig,
            PlacementConfig placementConfig)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
            // The conditional uses Unity's bool conversion, so a destroyed GameplayUIRoot is
            // rejected too. The ?? checks above catch only plain null references.
            _ui = ui ? ui : throw new ArgumentNullException(nameof(ui));
            _outlineConfig = outlineConfig
                ? outlineConfig
                : throw new ArgumentNullException(nameof(outlineConfig));

            // Checking the views here makes missing UI fail at construction rather than on the
            // first call to Create.
            if (_ui.Crosshair == null)
                throw new InvalidOperationException("GameplayUIRoot requires a CrosshairView.");

            if (_ui.HoldProgress == null)
                throw new InvalidOperationException("GameplayUIRoot requires a HoldProgressView.");

            // The preview material is checked along with the config, so PlacementController is
            // never built without one.
            if (placementConfig == null || placementConfig.PreviewMaterial == null)
                throw new InvalidOperationException(
                    "Не настроен PlacementConfig или материал предпросмотра.");

            _placementConfig = placementConfig;
        }

        public CompositeController Create(
            IInteractor interactor,
            Transform reachOrigin,
            Camera camera,
            InteractionConfig config)
        {
            // Only interactor is checked here. The SphereInteractionScanner constructor throws for
            // a null reachOrigin, camera or config, or for a radius that is not positive and
            // finite, before any controller exists.
            if (interactor == null)
                throw new ArgumentNullException(nameof(interactor));

            SphereInteractionScanner scanner = new(
                interactor,
                reachOrigin,
                camera,
                config);

            InteractionController interaction = new(
                interactor,
                scanner,
                _input,
                _commonInput);

            InteractionFeedbackController feedback = new(
                interaction,
                _commonInput,
                _ui.Crosshair,
                _outlineConfig.Color,
                _outlineConfig.Width);

            // The hold controller takes the same InteractionController as the feedback controller,
            // so its target comparison follows the same CurrentTarget.
            HoldInteractionController hold = new(
                interaction,
                _input,
                _commonInput,
                config.HoldInteractionDuration);

            // The presenter receives the hold controller and the HoldProgress view that the
            // constructor confirmed is present.
            HoldProgressController holdPresenter = new(hold, _ui.HoldProgress);

            // Only ICarrier interactors get the carry input and placement controllers, giving six
            // controllers in total. Any other interactor gets the four listed at the end.
            if (interactor is ICarrier carrier)
            {
                CarryInputController carryInput = new(
                    carrier,
                    _input,
                    camera.transform);

                // Placement receives the interaction controller and the carrier, alongside the
                // config validated in the constructor.
                PlacementController placement = new(
                    carrier,
                    interactor.BodyTransform,
                    camera,
                    interaction,
                    _input,
                    _commonInput,
                    _placementConfig);

                return new CompositeController(new Controller[]
                {
                    interaction,
                    feedback,
                    carryInput,
                    hold,
                    holdPresenter,
                    placement
                });
            }

            return new CompositeController(new Controller[] { interaction, feedback, hold, holdPresenter });
        }
    }
}
