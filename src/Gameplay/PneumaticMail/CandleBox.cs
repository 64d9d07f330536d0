/*
 * A box that hands the hero a candle of its configured type on interaction. The candle itself
 * comes from the PneumaticMailController passed to Initialize, and Initialize must run first:
 * until then Perform answers Unavailable. Initialize also puts the box on the interaction layer
 * and makes sure it has a collider.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class CandleBox : PneumaticInteractable
    {
        [Tooltip("Тип свечи, которую эта коробка выдаёт по E.")]
        [SerializeField] private CandleOrderTypeConfig _type;
        [SerializeField] private Transform _interactionPoint;
        
        private PneumaticMailController _machine;

        public override Transform InteractionPoint => _interactionPoint ? _interactionPoint : transform;
        public override string InteractionText => _type != null ? $"Взять свечу: {_type.DisplayName}" : "Коробка свечей не настроена";

        public void Initialize(PneumaticMailController machine)
        {
            _machine = machine;
            PneumaticObjects.SetInteractionLayer(gameObject);
            BoxCollider collider = PneumaticObjects.EnsureCollider(gameObject);
            // Without an assigned point, one is created as a child at the collider's local center,
            // so the prompt anchors to the middle of the box and not to its pivot.
            if (_interactionPoint == null)
            {
                _interactionPoint = new GameObject("Candle box interaction point").transform;
                _interactionPoint.SetParent(transform, false);
                _interactionPoint.localPosition = collider.center;
            }
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            // The empty-hands check comes before the readiness and type checks, so a hero who is
            // carrying something gets the "free your hands" rejection even if the box is not set
            // up yet.
            if (hero.CarriedItem != null)
                return InteractionResult.Rejected("Сначала освободите руки.");
            if (_machine == null)
                return InteractionResult.Unavailable("Коробка ещё не готова.");
            return _type != null ? _machine.TakeCandle(_type, hero) : InteractionResult.Unavailable("У коробки не назначен тип свечи.");
        }
    }
}
