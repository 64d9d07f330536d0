/*
 * Lets the player set a carried Placeable item down at an aimed spot. A session runs from the
 * placement press until confirm or cancel. It hides the real item, turns off its collisions and
 * shows a PlacementPreview ghost. Each update, PlacementProbe judges where a ray from the screen
 * center lands and whether the item fits there. On confirm, the carrier drops the item and
 * Placeable.TryPlace is asked to put it at the probed pose. Finish ends every session by restoring
 * the saved renderer and collision state. A non-null _preview marks a session as active.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Placement
{
    public class PlacementController : Controller
    {
        private readonly ICarrier _carrier;
        private readonly Camera _camera;
        private readonly InteractionController _interaction;
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        private readonly PlacementConfig _config;
        private readonly PlacementProbe _probe;
        private Placeable _source;
        /// <summary>
        /// Compared against the carrier each frame to notice the item being dropped or swapped.
        /// </summary>
        private ICarryable _heldItem;
        private Rigidbody _body;
        private PlacementPreview _preview;
        private Renderer[] _renderers;
        /// <summary>
        /// Holds the enabled flags of _renderers from session start, index for index, so Finish
        /// puts each renderer back exactly as it was.
        /// </summary>
        private bool[] _rendererStates;
        private bool _previousDetectCollisions;
        private float _yaw;
        /// <summary>
        /// The last probe result; OnConfirm re-evaluates before using it.
        /// </summary>
        private Vector3 _position;
        private Quaternion _rotation;
        private bool _canPlace;

        public PlacementController(
            ICarrier carrier,
            Transform playerRoot,
            Camera camera,
            InteractionController interaction,
            IInteractionInput input,
            ICommonInput commonInput,
            PlacementConfig config)
        {
            _carrier = carrier;
            _camera = camera;
            _interaction = interaction;
            _input = input;
            _commonInput = commonInput;
            _config = config;
            _probe = new PlacementProbe(config, playerRoot);
        }

        protected override void OnEnable()
        {
            _input.PlacementPressed += OnBegin;
            _input.PlacementConfirmPressed += OnConfirm;
            _input.PlacementCancelPressed += Finish;
            _commonInput.ModeChanged += OnModeChanged;
        }

        protected override void OnDisable()
        {
            _input.PlacementPressed -= OnBegin;
            _input.PlacementConfirmPressed -= OnConfirm;
            _input.PlacementCancelPressed -= Finish;
            _commonInput.ModeChanged -= OnModeChanged;
            // Ends any running session, so a disabled controller leaves no hidden item or ghost
            // behind.
            Finish();
        }

        private void OnBegin()
        {
            if (_interaction.IsBusy)
            {
                return;
            }

            // A session starts only when the interaction controller is idle and the carrier really
            // holds an item whose rigidbody object has a Placeable.
            var carried = _carrier.CarriedItem;
            if (carried == null || carried.Body == null || !carried.IsCarried ||
                !carried.Body.TryGetComponent(out Placeable source))
            {
                return;
            }

            _source = source;
            _heldItem = carried;
            _body = carried.Body;
            // The original state is captured before the try block, so the Finish in the catch can
            // restore it.
            _previousDetectCollisions = _body.detectCollisions;
            _renderers = source.GetComponentsInChildren<Renderer>(true);
            _rendererStates = new bool[_renderers.Length];
            for (var index = 0; index < _renderers.Length; index++)
            {
                _rendererStates[index] = _renderers[index].enabled;
            }

            // If building the preview throws, for example an ArgumentNullException for a missing
            // preview material, Finish undoes whatever was already changed and the exception is
            // rethrown.
            try
            {
                _preview = new PlacementPreview(source, _config.PreviewMaterial,
                    _config.ValidColor, _config.InvalidColor);
                foreach (var renderer in _renderers)
                {
                    renderer.enabled = false;
                }

                _body.detectCollisions = false;
                // Rotation starts from the item's current heading; only yaw is ever changed.
                _yaw = source.transform.eulerAngles.y;
                _input.SetPlacementMode(true);
                UpdatePreview();
            }
            catch
            {
                Finish();
                throw;
            }
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_preview == null)
            {
                return;
            }
            // The session is abandoned if the item is destroyed or disabled, or if the carrier no
            // longer holds this same item.
            if (_source == null || !_source.isActiveAndEnabled || _carrier.CarriedItem != _heldItem || !_heldItem.IsCarried)
            {
                Finish();
                return;
            }

            var step = _input.PlacementRotation;
            // Only the sign of the input counts. With a RotationStep of 15, an input of 0.3 or 5
            // turns the item 15 degrees and −0.3 turns it −15, on each frame the input is
            // non-zero.
            if (step != 0f)
            {
                _yaw += Mathf.Sign(step) * _config.RotationStep;
            }
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            _rotation = Quaternion.Euler(0f, _yaw, 0f);
            var ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            // False means there is no usable hit, so the ghost is hidden. True shows the ghost at
            // the pose, tinted by _canPlace.
            if (_probe.Evaluate(_source, ray, _rotation, out _position, out _canPlace))
            {
                _preview.SetPose(_position, _rotation, _canPlace);
            }
            else
            {
                _preview.SetVisible(false);
            }
        }

        private void OnConfirm()
        {
            if (_preview == null || _source == null)
            {
                return;
            }
            if (_carrier.CarriedItem != _heldItem || !_heldItem.IsCarried)
            {
                Finish();
                return;
            }
            // Re-probes on this frame so the drop uses a fresh pose and validity. An invalid spot
            // keeps the session open.
            UpdatePreview();
            if (!_canPlace)
            {
                return;
            }

            // The carrier releases the item before TryPlace is called. The session ends whether or
            // not placement succeeded.
            _carrier.Drop();
            var placed = _source.TryPlace(_position, _rotation);
            if (placed)
            {
                Debug.Log($"[Placement] Цель: {_position}; " +
                          $"Transform: {_source.transform.position}; " +
                          $"Rigidbody: {_body.position}", _source);
            }
            Finish();
            if (!placed)
            {
                Debug.LogWarning("[Placement] Не удалось установить предмет.");
            }
        }

        private void OnModeChanged()
        {
            // Switching input away from Gameplay cancels placement.
            if (_commonInput.CurrentMode != CommonInputMode.Gameplay)
            {
                Finish();
            }
        }

        /// <summary>
        /// Works with no session running: every restore step checks for null, destroyed renderers
        /// are skipped, and placement input mode is always switched off.
        /// </summary>
        private void Finish()
        {
            _preview?.Dispose();
            _preview = null;
            if (_renderers != null)
            {
                for (var index = 0; index < _renderers.Length; index++)
                {
                    if (_renderers[index] != null)
                    {
                        _renderers[index].enabled = _rendererStates[index];
                    }
                }
            }
            if (_body != null)
            {
                _body.detectCollisions = _previousDetectCollisions;
            }
            _renderers = null;
            _rendererStates = null;
            _source = null;
            _heldItem = null;
            _body = null;
            _canPlace = false;
            _input.SetPlacementMode(false);
        }
    }

    /// <summary>
    /// A ghost copy of the item's PreviewPrefab, drawn with one private copy of the preview
    /// material tinted with the valid or invalid color. It starts inactive and appears on the first
    /// SetPose. Dispose destroys both the ghost and the material copy.
    /// </summary>
    public class PlacementPreview : IDisposable
    {
        private readonly GameObject _instance;
        private readonly Material _material;
        private readonly Color _validColor;
        private readonly Color _invalidColor;
        /// <summary>
        /// Starts false to match the initial invalid tint, so SetPose only rewrites the color when
        /// validity changes.
        /// </summary>
        private bool _canPlace;

        public PlacementPreview(Placeable source, Material previewMaterial, Color validColor, Color invalidColor)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (previewMaterial == null)
            {
                throw new ArgumentNullException(nameof(previewMaterial));
            }
            _validColor = validColor;
            _invalidColor = invalidColor;
            _instance = UnityEngine.Object.Instantiate(source.PreviewPrefab,
                source.transform.position, source.transform.rotation);
            _instance.name = "PlacementPreview";
            _instance.SetActive(false);
            // The ghost has no parent, so copying the item's world scale into localScale makes it
            // the same size as the item.
            _instance.transform.localScale = source.transform.lossyScale;
            // This is a copy, so tinting never changes the configured material asset.
            _material = new Material(previewMaterial);
            _material.color = _invalidColor;

            var transforms = _instance.GetComponentsInChildren<Transform>(true);
            foreach (var item in transforms)
            {
                item.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            }
            var renderers = _instance.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                // Every material slot gets the same tinted copy; a renderer with no materials
                // still gets one slot.
                var count = Mathf.Max(1, renderer.sharedMaterials.Length);
                var materials = new Material[count];
                for (var index = 0; index < count; index++)
                {
                    materials[index] = _material;
                }
                renderer.sharedMaterials = materials;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
        }

        public void SetPose(Vector3 position, Quaternion rotation, bool canPlace)
        {
            _instance.transform.SetPositionAndRotation(position, rotation);
            if (_canPlace != canPlace)
            {
                _canPlace = canPlace;
                _material.color = canPlace ? _validColor : _invalidColor;
            }
            SetVisible(true);
        }

        public void SetVisible(bool visible)
        {
            if (_instance.activeSelf != visible)
            {
                _instance.SetActive(visible);
            }
        }

        public void Dispose()
        {
            if (_instance != null)
            {
                UnityEngine.Object.Destroy(_instance);
            }
            if (_material != null)
            {
                UnityEngine.Object.Destroy(_material);
            }
        }
    }

    /// <summary>
    /// Decides where and whether an item can go along a ray. Evaluate returns false when there is
    /// nothing to show. It returns true with canPlace set only when every test passes: the nearest
    /// hit is on a surface layer no steeper than MaxSlope, the check box overlaps nothing but the
    /// item itself, and four support rays find level ground under the corners.
    /// </summary>
    public class PlacementProbe
    {
        private const float SurfaceLift = 0.02f;

        private readonly PlacementConfig _config;
        private readonly Transform _playerRoot;
        /// <summary>
        /// Buffers are reused across calls instead of allocating each frame. 64 entries is the most
        /// either query can report.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[64];
        private readonly Collider[] _overlaps = new Collider[64];

        public PlacementProbe(PlacementConfig config, Transform playerRoot)
        {
            _config = config;
            _playerRoot = playerRoot;
        }

        public bool Evaluate(Placeable source, Ray ray, Quaternion rotation, out Vector3 position, out bool canPlace)
        {
            position = Vector3.zero;
            canPlace = false;
            var mask = _config.SurfaceMask.value | _config.ObstacleMask.value;
            var count = UnityEngine.Physics.RaycastNonAlloc(ray, _hits, _config.MaxDistance,
                mask, QueryTriggerInteraction.Ignore);
            // A full buffer is treated as no result.
            if (count == _hits.Length)
            {
                return false;
            }
            var selected = -1;
            var distance = float.PositiveInfinity;
            // Non-alloc results come in no set order, so the nearest hit is found by hand,
            // skipping the item's own colliders and the player's.
            for (var index = 0; index < count; index++)
            {
                var collider = _hits[index].collider;
                if (collider.transform.IsChildOf(source.transform) ||
                    collider.transform.IsChildOf(_playerRoot) ||
                    _hits[index].distance >= distance)
                {
                    continue;
                }
                distance = _hits[index].distance;
                selected = index;
            }
            if (selected < 0)
            {
                return false;
            }

            var hit = _hits[selected];
            position = hit.point + Vector3.up * SurfaceLift;
            // Tests the hit layer's bit in SurfaceMask: a hit on layer 8 checks 1 << 8 = 256.
            // Obstacle hits and steep surfaces still return true, so the ghost shows there in the
            // invalid color.
            var surface = (_config.SurfaceMask.value & (1 << hit.collider.gameObject.layer)) != 0;
            if (!surface || Vector3.Angle(hit.normal, Vector3.up) > _config.MaxSlope)
            {
                return true;
            }

            var scale = source.transform.lossyScale;
            // Absolute values stop a mirrored, negative scale from producing negative extents.
            scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            // CheckCenter and CheckSize are in the item's local units; they are scaled to world
            // size and turned by the preview rotation.
            var center = position + rotation * Vector3.Scale(source.CheckCenter, scale);
            var halfExtents = Vector3.Scale(source.CheckSize, scale) * 0.5f;
            var overlapCount = UnityEngine.Physics.OverlapBoxNonAlloc(center, halfExtents,
                _overlaps, rotation, _config.ObstacleMask, QueryTriggerInteraction.Ignore);
            // A full overlap buffer, or any collider that does not belong to the item, makes the
            // spot invalid.
            if (overlapCount == _overlaps.Length)
            {
                return true;
            }
            for (var index = 0; index < overlapCount; index++)
            {
                if (!_overlaps[index].transform.IsChildOf(source.transform))
                {
                    return true;
                }
            }

            for (var x = -1; x <= 1; x += 2)
            {
                for (var z = -1; z <= 1; z += 2)
                {
                    // Corners sit 0.45 of CheckSize from the center, just inside the box edges:
                    // CheckSize.x = 1 and CheckCenter.x = 0 give x = ±0.45.
                    var local = new Vector3(source.CheckCenter.x + source.CheckSize.x * x * 0.45f,
                        0f, source.CheckCenter.z + source.CheckSize.z * z * 0.45f);
                    // Each ray starts 0.1 above the position and runs 0.2 down. With the 0.02
                    // lift, it spans from 0.12 above the aimed hit to 0.08 below it. A corner
                    // fails if it finds no ground, the ground is too steep, or the ground is more
                    // than 0.08 off the hit height.
                    var start = position + rotation * Vector3.Scale(local, scale) + Vector3.up * 0.1f;
                    if (!UnityEngine.Physics.Raycast(start, Vector3.down,
                            out var support, 0.2f, _config.SurfaceMask,
                            QueryTriggerInteraction.Ignore) ||
                        Vector3.Angle(support.normal, Vector3.up) > _config.MaxSlope ||
                        Mathf.Abs(support.point.y - hit.point.y) > 0.08f)
                    {
                        return true;
                    }
                }
            }
            canPlace = true;
            return true;
        }
    }
}
