/*
 * Holds a debug switch for a large amount of money and the amount to use.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(fileName = "Cheats", menuName = "Configs/Debug/Cheats")]
    public sealed class DebugCheatsConfig : ScriptableObject
    {
        [SerializeField, InspectorName("Много денег")] private bool _lotsOfMoney;
        [Tooltip("При включении галочки бюджет пополнится до этой суммы. Уже накопленные деньги не уменьшаются.")]
        [SerializeField, Min(1), InspectorName("Сумма денег")] private int _moneyAmount = 1_000_000;

        public bool LotsOfMoney => _lotsOfMoney;
        /// <summary>
        /// Reads are floored at 1, so a stored 0 or a negative amount returns 1.
        /// </summary>
        public int MoneyAmount => Mathf.Max(1, _moneyAmount);
    }
}
