/*
 * A marker that OfferingBox adds to the carryable content it spawns.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Offerings
{
    [DisallowMultipleComponent]
    public sealed class OpenedOffering : MonoBehaviour
    {
    }
}
