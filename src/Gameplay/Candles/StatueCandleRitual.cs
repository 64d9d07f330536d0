/*
 * Watches a set of candles and, the first time all of them are lit together, marks the ritual
 * completed and plays the choir cue.
 */
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Candles
{
    public sealed class StatueCandleRitual : MonoBehaviour
    {
        [SerializeField] private Candle[] _candles = System.Array.Empty<Candle>();

        public bool Completed { get; private set; }
        public int CandleCount => _candles.Length;

        private void Update()
        {
            // An empty array never completes, and once Completed is set it stays set even if
            // candles go out later.
            if (Completed || _candles.Length == 0)
                return;

            foreach (Candle candle in _candles)
            {
                // One missing or unlit candle ends this frame's check; the rest are checked again
                // next frame.
                if (candle == null || !candle.IsLit)
                    return;
            }

            Completed = true;
            ChurchAudio.PlayCue(ChurchSound.Choir);
        }
    }
}
