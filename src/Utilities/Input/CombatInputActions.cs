//------------------------------------------------------------------------------
// The game's input wrapper for CombatInputActions, written in the form of the Input System's
// generated C# class: the Combat map (Fire on F; the left mouse button is already PickUp's). It
// has only the members that the game reads.
//------------------------------------------------------------------------------

using System;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input
{
public partial class @CombatInputActions: IDisposable
{
    public InputActionAsset asset { get; }
    public @CombatInputActions()
    {
        asset = InputActionAsset.FromJson(@"{
        ""name"": ""CombatInputActions"",
        ""maps"": [
            {
                ""name"": ""Combat"",
                ""actions"": [
                    {
                        ""name"": ""Fire"",
                        ""type"": ""Button""
                    }
                ],
                ""bindings"": [
                    {
                        ""path"": ""<Keyboard>/f"",
                        ""action"": ""Fire""
                    }
                ]
            }
        ]
    }");
        // Combat
        m_Combat = asset.FindActionMap("Combat", throwIfNotFound: true);
        m_Combat_Fire = m_Combat.FindAction("Fire", throwIfNotFound: true);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    public void Disable()
    {
        asset.Disable();
    }

    // Combat
    private readonly InputActionMap m_Combat;
    private readonly InputAction m_Combat_Fire;
    public struct CombatActions
    {
        private @CombatInputActions m_Wrapper;
        public CombatActions(@CombatInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Fire => m_Wrapper.m_Combat_Fire;
        public InputActionMap Get() { return m_Wrapper.m_Combat; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
    }
    public CombatActions @Combat => new CombatActions(this);
}
}
