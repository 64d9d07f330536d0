/*
 * A carryable gift box that must be picked up and set down again before it can be opened.
 * CarryStarted sets _wasPickedUp, which CanExecute needs together with the box resting unopened.
 * TryExecute then spawns a content prefab, tags its Carryable with OpenedOffering and destroys the
 * box. NeedsService drives the ServiceRequestOutline bound in Awake, highlighting the box while it
 * sits unopened.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Delivery;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.UI.Gameplay;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Offerings
{
    [RequireComponent(typeof(Carryable))]
    public class OfferingBox : MonoBehaviour, IHoldInteraction, IServiceRequestSource
    {
        [SerializeField] private GameObject _contentPrefab;
        [SerializeField] private GameObject[] _contentVariants = Array.Empty<GameObject>();
        [SerializeField] private Transform _contentPoint;

        private Carryable _carryable;
        private bool _wasPickedUp;

        public bool IsOpened { get; private set; }
        public bool NeedsService => !IsOpened && _carryable != null && !_carryable.IsCarried;
        public bool CanExecute => isActiveAndEnabled && _wasPickedUp && !_carryable.IsCarried && !IsOpened;

        private void Awake()
        {
            _carryable = GetComponent<Carryable>();
            var outline = GetComponent<ServiceRequestOutline>();
            if (outline == null)
            {
                outline = gameObject.AddComponent<ServiceRequestOutline>();
            }
            outline.Bind(this);
            gameObject.AddComponent<BoxImpactAudio>();
            // A box with neither a single prefab nor any variant fails here in Awake, not later
            // when it is opened.
            if (_contentPrefab == null && _contentVariants.Length == 0)
            {
                throw new InvalidOperationException("В OfferingBox не назначен префаб содержимого.");
            }
        }

        private void OnEnable()
        {
            _carryable.CarryStarted += OnPickedUp;
        }

        private void OnDisable()
        {
            _carryable.CarryStarted -= OnPickedUp;
        }

        private void OnPickedUp()
        {
            _wasPickedUp = true;
        }

        public bool TryExecute()
        {
            if (!CanExecute)
            {
                return false;
            }

            ChurchAudio.PlayCueAt(ChurchSound.BoxOpen, transform.position);
            var point = _contentPoint == null ? transform : _contentPoint;
            // Variants take precedence over _contentPrefab. Random.Range with int bounds excludes
            // the upper value, so each index from 0 to Length−1 can be picked.
            var prefab = _contentVariants.Length == 0
                ? _contentPrefab
                : _contentVariants[UnityEngine.Random.Range(0, _contentVariants.Length)];
            var content = Instantiate(prefab, point.position, point.rotation)
                .GetComponentInChildren<Carryable>(true);
            if (content != null && content.GetComponent<OpenedOffering>() == null)
            {
                content.gameObject.AddComponent<OpenedOffering>();
            }
            // Destroy is deferred to the end of the frame, so IsOpened is set first, which makes
            // NeedsService and CanExecute false for the rest of the frame.
            IsOpened = true;
            Development.ChurchTutorials.Record("offering_opened");
            Destroy(gameObject);
            return true;
        }

    }
}
