/*
 * Inspector data for one pose: a front and a back sprite, each with its own offset. It counts as
 * complete only when both sprites are assigned.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [Serializable]
    public class GuestSpritePair
    {
        [SerializeField] private Sprite _front;
        [SerializeField] private Sprite _back;
        [Tooltip("Смещение переднего спрайта для этой позы.")]
        [SerializeField] private Vector3 _frontOffset;
        [Tooltip("Смещение заднего спрайта для этой позы.")]
        [SerializeField] private Vector3 _backOffset;

        public Sprite Front => _front;
        public Sprite Back => _back;
        public Vector3 FrontOffset => _frontOffset;
        public Vector3 BackOffset => _backOffset;
        public bool IsComplete => _front != null && _back != null;
    }
}
