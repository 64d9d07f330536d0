/*
 * Configures one work shift: its length, how often guests arrive and how many may be present at
 * once, a per-shift guest cap, a quota and the pneumatic machine to use. The getters re-apply the
 * lower bounds.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(fileName = "GameDayConfig", menuName = "Configs/Gameplay/Days/NewGameDayConfig")]
    public class GameDayConfig : ScriptableObject
    {
        [Tooltip("Длительность рабочей смены в секундах после нажатия кнопки начала дня.")]
        [SerializeField, Min(1f)] private float _duration = 300f;

        [SerializeField, Min(0f)] private float _guestInterval = 10f;
        /// <summary>
        /// Min(0f) on these int fields only stops negative values in the Inspector.
        /// </summary>
        [SerializeField, Min(0f)] private int _maxConcurrentGuests = 4;
        [Tooltip("Сколько гостей можно принять за смену. 0 — без ограничения.")]
        [SerializeField, Min(0f)] private int _maxGuestsPerDay;
        [SerializeField, Min(0f)] private int _quota = 10;
        /// <summary>
        /// A plain reference with no null check; PneumaticMachine may return null if the slot is
        /// left empty.
        /// </summary>
        [SerializeField] private PneumaticMachineConfig _pneumaticMachine;

        public PneumaticMachineConfig PneumaticMachine => _pneumaticMachine;
        /// <summary>
        /// Duration is floored at 1 and the other getters at 0, so a stored duration of 0 reads as
        /// 1.
        /// </summary>
        public float Duration => Mathf.Max(1f, _duration);
        public float GuestInterval => Mathf.Max(0f, _guestInterval);
        public int MaxConcurrentGuests => Mathf.Max(0, _maxConcurrentGuests);

        /// <summary>Сколько гостей можно принять за смену. 0 — без ограничения.</summary>
        public int MaxGuestsPerDay => Mathf.Max(0, _maxGuestsPerDay);
        public int Quota => Mathf.Max(0, _quota);
    }
}
