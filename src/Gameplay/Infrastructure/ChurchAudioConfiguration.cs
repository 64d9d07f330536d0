/*
 * Asset holding the fallback church sound bank loaded from Resources.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public sealed class ChurchAudioConfiguration : ScriptableObject
    {
        public ChurchSoundBank Bank;
    }
}
