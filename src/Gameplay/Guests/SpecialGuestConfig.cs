/*
 * Holds the tuning for the special guests. It sets the daily dancer chance, how long the dancer
 * dances, and how often and how much it pays. It also sets the animation and wandering pace, the
 * observer's entry time, the random dancer arrival window, and the guest configs and frames both
 * guests use.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [CreateAssetMenu(
        fileName = "SpecialVisitors",
        menuName = "Configs/Gameplay/Guests/Special Visitors")]
    public sealed class SpecialGuestConfig : ScriptableObject
    {
        [InspectorName("Шанс танцора за смену")]
        [Range(0f, 1f)]
        public float DancerChance = 0.05f;

        [InspectorName("Всего секунд танца")]
        [Min(1f)]
        public float DanceDuration = 30f;

        [InspectorName("Интервал выплаты")]
        [Min(0.1f)]
        public float PaymentInterval = 2f;

        [InspectorName("Долларов за выплату")]
        [Min(1)]
        public int Payment = 1;

        [Min(1f)]
        public float DanceFrameRate = 8f;

        [Min(1f)]
        public float DanceSegmentDuration = 6f;

        [Min(0f)]
        public float EntranceDelay = 8f;

        /// <summary>
        /// x and y are the lowest and highest seconds after the doors open; the director draws one
        /// value between them per day.
        /// </summary>
        public Vector2 DancerArrivalDelay = new Vector2(20f, 60f);

        public GuestConfig Dancer;
        public GuestConfig Observer;
        public Sprite[] DanceFrames;
    }
}
