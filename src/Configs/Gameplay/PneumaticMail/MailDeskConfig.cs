/*
 * Tuning for the pneumatic mail desk: paper looks, desk and paper sizes, drag, stamp, camera and
 * dispatch timing, and the two stamp sprites. Most getters clamp the stored value again, so a
 * value changed outside the inspector still lands in range. CameraFieldOfView, DispatchUpSpeed,
 * DispatchLifetime, CameraApproachOffset and the sizes are returned unclamped. PickPaperStyle
 * selects one entry from the style list.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.PneumaticMail
{
    [CreateAssetMenu(menuName = "Configs/Gameplay/Pneumatic Mail/Document Desk")]
    public sealed class MailDeskConfig : ScriptableObject
    {
        /// <summary>
        /// Starts empty rather than null, so PickPaperStyle can read Length without a null check.
        /// </summary>
        [SerializeField] private PaperStyle[] _paperStyles = Array.Empty<PaperStyle>();
        [SerializeField, Range(0f, 1f)] private float _cameraApproachOffset = 0.7f;
        [SerializeField, Range(1, 3)] private int _maxDocuments = 3;
        [SerializeField] private Vector2 _surfaceSize = new Vector2(2.4f, 1.2f);
        [SerializeField] private Vector2 _paperSize = new Vector2(0.36f, 0.28f);
        [SerializeField, Min(1f)] private float _dragResponse = 14f;
        [SerializeField, Min(0.1f)] private float _maxDragSpeed = 6f;
        [SerializeField, Min(0.01f)] private float _stampLift = 0.13f;
        [SerializeField, Min(0.01f)] private float _stampDockRadius = 0.18f;
        [SerializeField, Min(0.1f)] private float _cameraHeight = 1.9f;
        [SerializeField, Range(20f, 90f)] private float _cameraFieldOfView = 45f;
        [SerializeField, Min(0.01f)] private float _cameraTransition = 0.35f;
        [SerializeField, Min(0f)] private float _dispatchShakeTime = 0.65f;
        [SerializeField, Min(0.1f)] private float _dispatchSpeed = 4f;
        [SerializeField, Min(0f)] private float _dispatchUpSpeed = 2.8f;
        [SerializeField, Min(0.1f)] private float _dispatchLifetime = 2.5f;
        [SerializeField] private Sprite _completionStamp;
        [SerializeField] private Sprite _certificationStamp;

        /// <summary>
        /// Kept within 1–3 even if the serialized value holds, say, 0 or 7.
        /// </summary>
        public int MaxDocuments => Mathf.Clamp(_maxDocuments, 1, 3);
        public Vector2 SurfaceSize => _surfaceSize;
        public Vector2 PaperSize => _paperSize;
        public float DragResponse => Mathf.Max(1f, _dragResponse);
        public float MaxDragSpeed => Mathf.Max(0.1f, _maxDragSpeed);
        public float StampLift => Mathf.Max(0.01f, _stampLift);
        public float StampDockRadius => Mathf.Max(0.01f, _stampDockRadius);
        /// <summary>
        /// Clamped to at least 0.5, a higher floor than the 0.1 the inspector Min allows; a stored
        /// 0.2 is read as 0.5.
        /// </summary>
        public float CameraHeight => Mathf.Max(0.5f, _cameraHeight);
        public float CameraFieldOfView => _cameraFieldOfView;
        public float CameraTransition => Mathf.Max(0.01f, _cameraTransition);
        public float DispatchShakeTime => Mathf.Max(0f, _dispatchShakeTime);
        public float DispatchSpeed => Mathf.Max(0.1f, _dispatchSpeed);
        public float DispatchUpSpeed => _dispatchUpSpeed;
        public float DispatchLifetime => _dispatchLifetime;
        public float CameraApproachOffset => _cameraApproachOffset;
        public Sprite CompletionStamp => _completionStamp;
        public Sprite CertificationStamp => _certificationStamp;

        /// <summary>
        /// Returns null when no styles exist. A positive orderId maps to a fixed style: with 3
        /// styles, orderId 5 gives (5 − 1) % 3 = 1, the second style, so the same order always
        /// looks the same. An orderId of 0 or less picks at random; the int Random.Range excludes
        /// its upper bound, so any index is valid.
        /// </summary>
        public PaperStyle PickPaperStyle(int orderId = 0)
        {
            return _paperStyles.Length == 0 ? null :
                _paperStyles[orderId > 0 ? (orderId - 1) % _paperStyles.Length : UnityEngine.Random.Range(0, _paperStyles.Length)];
        }

        [Serializable]
        public sealed class PaperStyle
        {
            public Sprite Sprite;
            /// <summary>
            /// Defaults to the same dimensions as the desk's _paperSize default.
            /// </summary>
            public Vector2 Size = new(0.36f, 0.28f);

            [Tooltip("Доля листка под текст: центр X/Z и размер X/Z (0–1).")]
            public Rect TextArea = new(0.16f, 0.34f, 0.68f, 0.48f);
        }
    }
}
