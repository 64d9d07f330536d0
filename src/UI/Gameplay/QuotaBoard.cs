using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Marks a quota board: texts under it keep their own styling when ChurchUITheme restyles a scene.
    /// </summary>
    public class QuotaBoard : MonoBehaviour
    {
    }
}
