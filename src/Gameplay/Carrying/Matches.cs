/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying
{
    public class Matches : MonoBehaviour
    {
    }
}
