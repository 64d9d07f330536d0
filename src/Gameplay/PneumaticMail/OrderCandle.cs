using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Candles;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// A candle of one order type, taken from a box. It is carried to a free place of the candle
    /// table, placed, and lit with matches in hand; while it burns it fulfils the earliest opened
    /// order of its type. Any candle that is not burning, a burnt-out stub above all, goes into the
    /// charcoal bin.
    /// </summary>
    public sealed class OrderCandle : PneumaticInteractable, ITrashItem
    {
        private static readonly Color CharcoalColor = new Color(0.12f, 0.11f, 0.10f);

        private PneumaticMailController _machine;
        private CandleOrderTypeConfig _type;
        private Candle _candle;
        private Carryable _carryable;
        private CandleSlot _slot;
        private bool _fulfilled;

        public bool IsLit => _candle != null && _candle.IsLit;
        public bool IsSpent { get; private set; }
        /// <summary>
        /// Only a fresh candle goes on the table; a lit or spent one has been used.
        /// </summary>
        public bool CanPlace => _machine != null && !IsLit && !IsSpent;
        public bool CanDiscard => !IsLit;

        /// <summary>
        /// A candle standing on the table is lit with Interact; a loose candle or a stub is taken
        /// with PickUp.
        /// </summary>
        public override InteractionInputType InputType => _slot != null && !IsSpent ? InteractionInputType.Interact : InteractionInputType.PickUp;
        public override string InteractionText => IsSpent ? "Убрать огарок"
            : _slot == null ? $"Взять свечу: {DisplayName}"
            : IsLit ? "Свеча горит" : $"Зажечь свечу: {DisplayName}";

        private string DisplayName => _type != null ? _type.DisplayName : "свеча";

        public void Initialize(PneumaticMailController machine, CandleOrderTypeConfig type)
        {
            _machine = machine;
            _type = type;
            // This component handles the candle's interaction, so the prefab's generic ones are
            // removed, as the controller does for tubes.
            foreach (InteractableObject component in GetComponentsInChildren<InteractableObject>(true))
            {
                component.enabled = false;
                Destroy(component);
            }
            _carryable = PneumaticObjects.PrepareCarryable(gameObject);
            _candle = GetComponentInChildren<Candle>(true);
            if (_candle == null)
                _candle = gameObject.AddComponent<Candle>();
            // The candle stays out until lit on the table, then burns exactly the type's duration.
            _candle.ConfigureUnlit(type.BurnDuration);
            _candle.BurnedOut += OnBurnedOut;
            Paint(type.WaxMaterial, type.WaxColor);
        }

        public bool TryPlace(CandleSlot slot, Hero.Hero hero)
        {
            if (!CanPlace || _slot != null || slot == null || slot.Occupant != null)
                return false;
            if (hero != null && hero.CarriedItem?.Body == _carryable.Body)
                hero.Drop();
            PlaceAt(slot);
            return true;
        }

        /// <summary>
        /// Stands the candle upright on the slot, held still and parented to it so it follows the
        /// table. A candle moved from another slot frees that one.
        /// </summary>
        public void PlaceAt(CandleSlot slot)
        {
            if (_slot != null && _slot.Occupant == this)
                _slot.SetOccupant(null);
            _slot = slot;
            slot.SetOccupant(this);
            Rigidbody body = _carryable.Body;
            body.linearVelocity = body.angularVelocity = Vector3.zero;
            body.isKinematic = true;
            transform.SetParent(slot.transform, true);
            transform.SetPositionAndRotation(slot.PlacementPosition, Quaternion.Euler(0f, slot.transform.eulerAngles.y, 0f));
            // The lowest point of the visuals rests on the place, wherever the prefab's pivot is.
            transform.position += Vector3.up * (slot.PlacementPosition.y - PneumaticObjects.VisualBounds(gameObject).min.y);
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            if (_slot == null || IsSpent)
                return TakeInHands(hero);
            if (IsLit)
                return InteractionResult.Rejected("Свеча уже горит.");
            Rigidbody held = hero.CarriedItem?.Body;
            if (held == null || !held.TryGetComponent(out Matches _))
                return InteractionResult.Rejected("Нужно держать спички в руках.");
            _candle.TryIgnite();
            ChurchAudio.PlayCueAt(ChurchSound.CandleIgnite, transform.position);
            TryFulfill();
            return InteractionResult.Success();
        }

        public void Discard()
        {
            LeaveSlot();
            if (_machine != null)
                _machine.ForgetCandle(this);
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        /// <summary>
        /// A burning candle keeps trying, so one lit before its form was read still fulfils the
        /// order once the form is opened.
        /// </summary>
        private void Update()
        {
            if (IsLit && !_fulfilled)
                TryFulfill();
        }

        private void TryFulfill()
        {
            if (_machine != null && _machine.TryFulfill(_type, out _))
                _fulfilled = true;
        }

        private InteractionResult TakeInHands(Hero.Hero hero)
        {
            if (hero.CarriedItem != null)
                return InteractionResult.Rejected("Сначала освободите руки.");
            CandleSlot slot = _slot;
            LeaveSlot();
            if (hero.TryPickUp(_carryable))
                return InteractionResult.Success();
            // A refused pick-up puts a stub back where it stood instead of letting it fall.
            if (slot != null)
                PlaceAt(slot);
            return InteractionResult.Rejected(IsSpent ? "Не удалось взять огарок." : "Не удалось поднять свечу.");
        }

        private void LeaveSlot()
        {
            if (_slot == null)
                return;
            if (_slot.Occupant == this)
                _slot.SetOccupant(null);
            _slot = null;
            transform.SetParent(null, true);
            _carryable.Body.isKinematic = false;
        }

        /// <summary>
        /// The stub stays one item with the candle: the charcoal model replaces the wax, or without
        /// one the wax turns dark.
        /// </summary>
        private void OnBurnedOut()
        {
            IsSpent = true;
            if (_type.CharcoalPrefab == null)
            {
                Paint(null, CharcoalColor);
                return;
            }
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
                renderer.enabled = false;
            GameObject charcoal = Instantiate(_type.CharcoalPrefab, transform.position, transform.rotation, transform);
            foreach (Rigidbody body in charcoal.GetComponentsInChildren<Rigidbody>(true))
            {
                body.isKinematic = true;
                body.detectCollisions = false;
            }
            foreach (Collider collider in charcoal.GetComponentsInChildren<Collider>(true))
                collider.enabled = false;
            PneumaticObjects.SetInteractionLayer(charcoal);
        }

        /// <summary>
        /// Colours the wax renderers; the flame and particles keep their own look.
        /// </summary>
        private void Paint(Material material, Color color)
        {
            Transform flame = _candle.FlameTransform;
            var properties = new MaterialPropertyBlock();
            properties.SetColor("_BaseColor", color);
            properties.SetColor("_Color", color);
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer || (flame != null && renderer.transform.IsChildOf(flame)))
                    continue;
                if (material != null)
                    renderer.sharedMaterial = material;
                else
                    renderer.SetPropertyBlock(properties);
            }
        }

        private void OnDestroy()
        {
            if (_candle != null)
                _candle.BurnedOut -= OnBurnedOut;
            if (_slot != null && _slot.Occupant == this)
                _slot.SetOccupant(null);
            if (_machine != null)
                _machine.ForgetCandle(this);
        }
    }
}
