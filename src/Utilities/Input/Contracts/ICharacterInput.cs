/*
 * Character input giving the current mode, move and look as Vector2 values, and a jump event.
 */
using System;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.Input.Contracts
{
    public interface ICharacterInput
    {
        public CommonInputMode CurrentMode { get; }

        public Vector2 Move { get; }
        public Vector2 Look { get; }

        public event Action JumpPressed;
    }
}
