/*
 * Maps prestige to a level of guest and income settings, and maps a 1-based day number to a shift
 * length and a quota. GetLevel scans the Levels array. Duration and Quota index parallel arrays
 * whose first entry is day 1, and both fall back to fixed values when their array is empty.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(menuName = "Configs/Church/Progression")]
    public sealed class ChurchProgressionConfig : ScriptableObject
    {
        /// <summary>
        /// Unity serializes each level in the Levels array. The field initializers give a new entry
        /// the same values as the first default level.
        /// </summary>
        [Serializable]
        public sealed class PrestigeLevel
        {
            /// <summary>
            /// A level applies once prestige is at or above this threshold. The first default level
            /// keeps 0, so it matches any non-negative prestige.
            /// </summary>
            public int Threshold;
            [Min(1f)] public float GuestInterval = 18f;
            [Min(1)] public int ConcurrentGuests = 4;
            public Vector2Int Wallet = new Vector2Int(20, 30);
            public Vector2Int SermonPayment = new Vector2Int(9, 12);
            [Range(0f, 1f)] public float OfferingChance = 0.03f;
            [Min(0.1f)] public float TubeIntervalMultiplier = 1f;
        }

        [Tooltip("Уровни по возрастанию престижа. Деньги гостя включают резерв после проповеди.")]
        public PrestigeLevel[] Levels =
        {
            new PrestigeLevel(),
            new PrestigeLevel { Threshold = 10, GuestInterval = 14f, ConcurrentGuests = 6, Wallet = new Vector2Int(28, 42), SermonPayment = new Vector2Int(11, 15), OfferingChance = .12f, TubeIntervalMultiplier = .85f },
            new PrestigeLevel { Threshold = 25, GuestInterval = 11f, ConcurrentGuests = 8, Wallet = new Vector2Int(40, 60), SermonPayment = new Vector2Int(11, 16), OfferingChance = .25f, TubeIntervalMultiplier = .7f },
            new PrestigeLevel { Threshold = 50, GuestInterval = 8f, ConcurrentGuests = 12, Wallet = new Vector2Int(60, 90), SermonPayment = new Vector2Int(15, 22), OfferingChance = .4f, TubeIntervalMultiplier = .55f }
        };

        [Min(0)] public int DonationReserve = 8;
        public float[] ShiftDurations = { 240f, 270f, 300f, 330f, 360f, 390f, 420f };
        public int[] Quotas = { 10, 20, 35, 50, 70, 90, 120 };

        /// <summary>
        /// Starts from Levels[0], then takes any non-null level whose threshold is at or below
        /// prestige and not below the current pick. With the default levels, prestige 30 passes 0,
        /// 10 and 25 and returns the level at 25. Because of &gt;=, the later entry wins when two
        /// levels share a threshold. When Levels is empty, a default PrestigeLevel is returned.
        /// </summary>
        public PrestigeLevel GetLevel(int prestige)
        {
            PrestigeLevel result = Levels != null && Levels.Length > 0 ? Levels[0] : new PrestigeLevel();
            if (Levels != null)
                foreach (var level in Levels)
                    if (level != null && level.Threshold <= prestige && level.Threshold >= result.Threshold) result = level;
            return result;
        }

        /// <summary>
        /// Maps day 1 to index 0 and caps the index at 6 and at the last entry. With the default
        /// array, day 10 maps to index 6 and gives 420. Days 0 or below use the first entry, an
        /// empty array gives 300, and the result is never below 1.
        /// </summary>
        public float Duration(int day) => ShiftDurations == null || ShiftDurations.Length == 0 ? 300f : Mathf.Max(1f, ShiftDurations[Mathf.Clamp(day - 1, 0, Mathf.Min(6, ShiftDurations.Length - 1))]);
        /// <summary>
        /// Unlike Duration, any day past 7 gives a quota of 0 rather than repeating the last entry.
        /// With the defaults, day 3 reads Quotas[2] = 35. Negative entries read as 0.
        /// </summary>
        public int Quota(int day) => day <= 7 && Quotas != null && Quotas.Length > 0 ? Mathf.Max(0, Quotas[Mathf.Clamp(day - 1, 0, Quotas.Length - 1)]) : 0;
    }
}
