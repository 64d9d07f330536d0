//------------------------------------------------------------------------------
// The game's input wrapper for InteractionInputActions, written in the form of the Input System's
// generated C# class: the Interaction map (PickUp on the left mouse button, Throw on the right,
// Drop on Q, Interact on E, Placement on R, Rotate on the Q/E axis; the reader ignores Drop and
// Interact while placing). It has only the members that the game reads.
//------------------------------------------------------------------------------

using System;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input
{
public partial class @InteractionInputActions: IDisposable
{
    /// <summary>
    /// Each instance parses its own asset from the JSON below, so two wrappers hold separate
    /// actions that are enabled and disabled independently of each other.
    /// </summary>
    public InputActionAsset asset { get; }
    public @InteractionInputActions()
    {
        // Q and E are each bound twice: Q to Drop and to the negative side of the Rotate axis, E
        // to Interact and to its positive side. One press of Q therefore performs Drop and also
        // sets Rotate to -1, while E performs Interact and sets Rotate to +1. Holding both keys
        // gives 0, because neither side of the 1D axis wins by default.
        asset = InputActionAsset.FromJson(@"{
        ""name"": ""InteractionInputActions"",
        ""maps"": [
            {
                ""name"": ""Interaction"",
                ""actions"": [
                    {
                        ""name"": ""PickUp"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Throw"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Drop"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Interact"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Placement"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Rotate"",
                        ""type"": ""Value"",
                        ""expectedControlType"": ""Axis""
                    }
                ],
                ""bindings"": [
                    {
                        ""path"": ""<Mouse>/leftButton"",
                        ""action"": ""PickUp""
                    },
                    {
                        ""path"": ""<Mouse>/rightButton"",
                        ""action"": ""Throw""
                    },
                    {
                        ""path"": ""<Keyboard>/q"",
                        ""action"": ""Drop""
                    },
                    {
                        ""path"": ""<Keyboard>/e"",
                        ""action"": ""Interact""
                    },
                    {
                        ""path"": ""<Keyboard>/r"",
                        ""action"": ""Placement""
                    },
                    {
                        ""name"": ""QE"",
                        ""path"": ""1DAxis"",
                        ""action"": ""Rotate"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""negative"",
                        ""path"": ""<Keyboard>/q"",
                        ""action"": ""Rotate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""positive"",
                        ""path"": ""<Keyboard>/e"",
                        ""action"": ""Rotate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    }
                ]
            }
        ]
    }");
        // Interaction
        m_Interaction = asset.FindActionMap("Interaction", throwIfNotFound: true);
        // With throwIfNotFound, a name that does not match the JSON throws here in the constructor
        // instead of leaving a null field that would fail only on first use.
        m_Interaction_PickUp = m_Interaction.FindAction("PickUp", throwIfNotFound: true);
        m_Interaction_Throw = m_Interaction.FindAction("Throw", throwIfNotFound: true);
        m_Interaction_Drop = m_Interaction.FindAction("Drop", throwIfNotFound: true);
        m_Interaction_Interact = m_Interaction.FindAction("Interact", throwIfNotFound: true);
        m_Interaction_Placement = m_Interaction.FindAction("Placement", throwIfNotFound: true);
        m_Interaction_Rotate = m_Interaction.FindAction("Rotate", throwIfNotFound: true);
    }

    /// <summary>
    /// Object.Destroy removes the asset after the current frame rather than at once, and the
    /// wrapper should not be used after Dispose.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Disables every map in the asset. Here that is the single Interaction map, so it has the same
    /// effect as Interaction.Disable().
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // Interaction
    private readonly InputActionMap m_Interaction;
    /// <summary>
    /// Set once in the constructor and read only through the InteractionActions struct below.
    /// </summary>
    private readonly InputAction m_Interaction_PickUp;
    private readonly InputAction m_Interaction_Throw;
    private readonly InputAction m_Interaction_Drop;
    private readonly InputAction m_Interaction_Interact;
    private readonly InputAction m_Interaction_Placement;
    private readonly InputAction m_Interaction_Rotate;
    /// <summary>
    /// A struct holding just a reference to the wrapper, so every read of the Interaction property
    /// makes a new copy. All copies reach the same map and actions, so enabling through one copy is
    /// seen by the others.
    /// </summary>
    public struct InteractionActions
    {
        private @InteractionInputActions m_Wrapper;
        public InteractionActions(@InteractionInputActions wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// PickUp is on the left mouse button, which CombatInputActions does not bind, so both maps
        /// can be enabled together without sharing a control.
        /// </summary>
        public InputAction @PickUp => m_Wrapper.m_Interaction_PickUp;
        public InputAction @Throw => m_Wrapper.m_Interaction_Throw;
        public InputAction @Drop => m_Wrapper.m_Interaction_Drop;
        public InputAction @Interact => m_Wrapper.m_Interaction_Interact;
        public InputAction @Placement => m_Wrapper.m_Interaction_Placement;
        public InputAction @Rotate => m_Wrapper.m_Interaction_Rotate;
        public InputActionMap Get() { return m_Wrapper.m_Interaction; }
        /// <summary>
        /// Enables only the Interaction map. The actions do nothing until this or the asset is
        /// enabled, since an asset loaded from JSON starts disabled.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
    }
    public InteractionActions @Interaction => new InteractionActions(this);
}
}
