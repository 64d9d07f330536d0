/*
 * Mouse sensitivity value with a change event that carries a float.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Settings
{
    public interface ILookSensitivity
    {
        float MouseSensitivity { get; }

        event Action<float> MouseSensitivityChanged;
    }
}
