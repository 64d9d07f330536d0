using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Delivery

{

    /// <summary>
    /// One per GameObject.
    /// </summary>
    [DisallowMultipleComponent]

    public sealed class BoxImpactAudio : MonoBehaviour 
    {

    }

}
