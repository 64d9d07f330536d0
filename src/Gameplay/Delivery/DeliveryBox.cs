/*
 * A carryable crate that a hold interaction opens: it spawns its content prefab through an
 * injected ItemFactory, then destroys itself. In Awake it fits itself to the content. It measures
 * the renderer bounds of the content prefab and of its own model, then scales and offsets the
 * model container and the root BoxCollider to the content size plus padding. It also records where
 * the content should spawn. Opening requires Initialize to have run first, and the box must be
 * neither carried nor already opened.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Delivery
{
    [RequireComponent(typeof(Carryable))]
    public class DeliveryBox : MonoBehaviour, IHoldInteraction
    {
        [SerializeField]
        private GameObject _contentPrefab;

        [Header("Корпус коробки")]
        [Tooltip("Дочерний контейнер модели коробки. Поворот самой модели задаётся внутри контейнера.")]
        [SerializeField]
        private Transform _visual;

        [SerializeField]
        private BoxCollider _boxCollider;

        [SerializeField]
        private Vector3 _padding = new Vector3(0.05f, 0.05f, 0.05f);

        private Carryable _carryable;
        private ItemFactory _itemFactory;
        /// <summary>
        /// Spawn point in the box's local space: centred horizontally, with the content's lowest
        /// point resting at padding height above the box bottom.
        /// </summary>
        private Vector3 _contentLocalPosition;

        public bool IsOpened { get; private set; }
        public bool CanExecute => isActiveAndEnabled && _itemFactory != null && !_carryable.IsCarried && !IsOpened;

        private void Awake()
        {
            _carryable = GetComponent<Carryable>();
            // Throws on missing or misplaced references, so a misconfigured box fails as soon as
            // it wakes.
            FitToContent();
            // Звук удара не зависит от префаба — он одинаков для всех коробок.
            gameObject.AddComponent<BoxImpactAudio>();
        }

        public void Initialize(ItemFactory itemFactory)
        {
            _itemFactory = itemFactory ?? throw new ArgumentNullException(nameof(itemFactory));
        }

        [ContextMenu("Fit Box To Content")]
        private void FitToContent()
        {
            if (_contentPrefab == null || _visual == null || _boxCollider == null)
            {
                throw new InvalidOperationException("В DeliveryBox не назначены товар, корпус или коллайдер.");
            }

            if (_visual.parent != transform || _boxCollider.transform != transform)
            {
                throw new InvalidOperationException("Контейнер модели должен быть дочерним объектом DeliveryBox, а Box Collider — на корне.");
            }

            // The content is measured with its root scale, because a spawned copy carries that
            // scale. The model is measured without it, because its localScale is overwritten
            // below.
            Bounds content = CalculateBounds(_contentPrefab, includeRootScale: true);
            Bounds existingVisual = CalculateBounds(_visual.gameObject, includeRootScale: false);
            Vector3 padding = Vector3.Max(_padding, Vector3.zero);
            Vector3 targetSize = content.size + padding * 2f;
            // Each axis is at least 0.05.
            targetSize = Vector3.Max(targetSize, Vector3.one * 0.05f);
            Vector3 colliderCenter = new Vector3(0f, targetSize.y * 0.5f, 0f);
            // Prevents division by zero for a model that is flat along an axis.
            Vector3 visualSize = Vector3.Max(existingVisual.size, Vector3.one * 0.001f);
            // Example: content 0.4 wide with 0.05 padding gives a target of 0.5; a model measuring
            // 1.0 then gets an x scale of 0.5.
            Vector3 scale = new Vector3(
                targetSize.x / visualSize.x,
                targetSize.y / visualSize.y,
                targetSize.z / visualSize.z);

            _visual.localRotation = Quaternion.identity;
            _visual.localScale = scale;
            // Moves the scaled model so its bounds centre lands on the collider centre. Because
            // the centre's y is half the height, the bottom sits at the root's origin.
            _visual.localPosition = colliderCenter - Vector3.Scale(existingVisual.center, scale);
            _boxCollider.center = colliderCenter;
            _boxCollider.size = targetSize;
            // Example: content whose min.y is −0.1, with 0.05 padding, spawns at local y 0.15, so
            // its bottom rests 0.05 above the box floor.
            _contentLocalPosition = new Vector3(-content.center.x, padding.y - content.min.y, -content.center.z);
        }

        public bool TryExecute()
        {
            if (!CanExecute)
            {
                return false;
            }

            Vector3 contentPosition = transform.TransformPoint(_contentLocalPosition);

            // Содержимое не должно задеть стенки только что открытой коробки.
            bool collisionEnabled = _boxCollider.enabled;
            _boxCollider.enabled = false;
            try
            {
                _itemFactory.Create(_contentPrefab, contentPosition, transform.rotation);
            }
            catch
            {
                _boxCollider.enabled = collisionEnabled;
                throw;
            }

            // Set before Destroy, which takes effect at the end of the frame, so CanExecute
            // refuses a second open in the same frame.
            IsOpened = true;
            ChurchAudio.PlayCueAt(ChurchSound.BoxOpen, transform.position);
            Destroy(gameObject);
            return true;
        }

        private static Bounds CalculateBounds(GameObject prefab, bool includeRootScale)
        {
            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(includeInactive: true);
            Bounds bounds = new Bounds();
            bool initialized = false;
            Matrix4x4 worldToRoot = prefab.transform.worldToLocalMatrix;
            if (includeRootScale)
            {
                // Prepending the root's own scale expresses the bounds in root-local units
                // multiplied by the root's localScale.
                worldToRoot = Matrix4x4.Scale(prefab.transform.localScale) * worldToRoot;
            }

            foreach (Renderer renderer in renderers)
            {
                Bounds localBounds;
                // Local bounds come from a skinned mesh, a mesh filter or a sprite; renderers with
                // none of these are skipped.
                if (renderer is SkinnedMeshRenderer skinnedMesh)
                {
                    localBounds = skinnedMesh.localBounds;
                }
                else if (renderer.TryGetComponent(out MeshFilter meshFilter) && meshFilter.sharedMesh != null)
                {
                    localBounds = meshFilter.sharedMesh.bounds;
                }
                else if (renderer is SpriteRenderer spriteRenderer && spriteRenderer.sprite != null)
                {
                    localBounds = spriteRenderer.sprite.bounds;
                }
                else
                {
                    continue;
                }

                Matrix4x4 matrix = worldToRoot * renderer.transform.localToWorldMatrix;
                // Bits 0, 1 and 2 of the index choose min or max on x, y and z, giving all eight
                // corners. Transforming each corner keeps rotated children inside the resulting
                // axis-aligned bounds.
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 local = new Vector3(
                        (corner & 1) == 0 ? localBounds.min.x : localBounds.max.x,
                        (corner & 2) == 0 ? localBounds.min.y : localBounds.max.y,
                        (corner & 4) == 0 ? localBounds.min.z : localBounds.max.z);
                    Vector3 rootPoint = matrix.MultiplyPoint3x4(local);
                    if (!initialized)
                    {
                        // The first corner seeds the bounds, since starting from a default Bounds
                        // would wrongly include the origin.
                        bounds = new Bounds(rootPoint, Vector3.zero);
                        initialized = true;
                    }
                    else
                    {
                        bounds.Encapsulate(rootPoint);
                    }
                }
            }

            if (!initialized)
            {
                throw new InvalidOperationException($"Не найдена геометрия объекта: {prefab.name}.");
            }
            return bounds;
        }
    }
}
