/*
 * Fits this RectTransform's anchors to Screen.safeArea, converting the pixel rectangle into 0–1
 * anchor fractions on Awake and again whenever Update sees the safe area change.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SafeAreaContainer : MonoBehaviour
    {
        private RectTransform _rectTransform;
        private Rect _lastSafeArea;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            UpdateArea();
        }

        private void Update()
        {
            if (Screen.safeArea != _lastSafeArea)
            {
                UpdateArea();
            }
        }

        private void UpdateArea()
        {
            _lastSafeArea = Screen.safeArea;
            
            Vector2 anchorMin = _lastSafeArea.position;
            Vector2 anchorMax = _lastSafeArea.position + _lastSafeArea.size;

            // Example: safe area at (0, 40) with size 1080×2300 on a 1080×2400 screen gives
            // anchorMin (0, 0.0167) and anchorMax (1, 0.975).
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            _rectTransform.anchorMin = anchorMin;
            _rectTransform.anchorMax = anchorMax;
        }
    }
}
