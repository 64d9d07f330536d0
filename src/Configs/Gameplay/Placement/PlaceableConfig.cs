/*
 * Per-item placement data: a preview prefab and an overlap-check box given relative to the item's
 * root.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Placement
{
    [CreateAssetMenu(fileName = "PlaceableConfig", menuName = "Configs/Gameplay/Placement/NewPlaceableConfig")]
    public class PlaceableConfig : ScriptableObject
    {
        [SerializeField] private GameObject _previewPrefab;

        [Header("Область проверки относительно корня предмета")]
        [SerializeField] private Vector3 _checkCenter = new Vector3(0f, 0.5f, 0f);
        [SerializeField] private Vector3 _checkSize = new Vector3(0.6f, 1f, 0.6f);

        public GameObject PreviewPrefab => _previewPrefab;
        public Vector3 CheckCenter => _checkCenter;
        public Vector3 CheckSize => _checkSize;
    }
}
