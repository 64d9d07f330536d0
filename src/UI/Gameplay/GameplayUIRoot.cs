using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// The gameplay canvas: layers for the HUD and popups, and the HUD views the interaction
    /// feedback drives.
    /// </summary>
    public class GameplayUIRoot : MonoBehaviour
    {
        [field: SerializeField] public Transform HUDLayer { get; private set; }
        [field: SerializeField] public Transform PopupsLayer { get; private set; }
        [field: SerializeField] public CrosshairView Crosshair { get; private set; }
        [field: SerializeField] public HoldProgressView HoldProgress { get; private set; }
    }
}
