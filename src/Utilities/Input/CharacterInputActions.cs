//------------------------------------------------------------------------------
// The game's input wrapper for CharacterInputActions, written in the form of the Input System's
// generated C# class: the Player map (Move on WASD, Look on the mouse delta, Jump on space). It
// has only the members that the game reads.
//------------------------------------------------------------------------------

using System;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input
{
public partial class @CharacterInputActions: IDisposable
{
    /// <summary>
    /// The asset is built from JSON in the constructor and owned by this wrapper; every action
    /// below belongs to it, so destroying it in Dispose ends all of them.
    /// </summary>
    public InputActionAsset asset { get; }
    public @CharacterInputActions()
    {
        // Builds a runtime asset with one map, Player. Move reads a Vector2 from a 2DVector
        // composite whose up, down, left and right parts are W, S, A and D, so holding W and D
        // gives a diagonal value. Look reads the mouse delta, and Jump is a button bound to space.
        asset = InputActionAsset.FromJson(@"{
        ""name"": ""CharacterInputActions"",
        ""maps"": [
            {
                ""name"": ""Player"",
                ""actions"": [
                    {
                        ""name"": ""Move"",
                        ""type"": ""Value"",
                        ""expectedControlType"": ""Vector2""
                    },
                    {
                        ""name"": ""Look"",
                        ""type"": ""Value"",
                        ""expectedControlType"": ""Vector2""
                    },
                    {
                        ""name"": ""Jump"",
                        ""type"": ""Button""
                    }
                ],
                ""bindings"": [
                    {
                        ""name"": ""WASD"",
                        ""path"": ""2DVector"",
                        ""action"": ""Move"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""up"",
                        ""path"": ""<Keyboard>/w"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""down"",
                        ""path"": ""<Keyboard>/s"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""left"",
                        ""path"": ""<Keyboard>/a"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""right"",
                        ""path"": ""<Keyboard>/d"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""path"": ""<Mouse>/delta"",
                        ""action"": ""Look""
                    },
                    {
                        ""path"": ""<Keyboard>/space"",
                        ""action"": ""Jump""
                    }
                ]
            }
        ]
    }");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // Each lookup throws if the name is missing from the JSON, so a mismatch fails at
        // construction rather than on first use.
        m_Player_Move = m_Player.FindAction("Move", throwIfNotFound: true);
        m_Player_Look = m_Player.FindAction("Look", throwIfNotFound: true);
        m_Player_Jump = m_Player.FindAction("Jump", throwIfNotFound: true);
    }

    public void Dispose()
    {
        // Object.Destroy frees the asset at the end of the frame; actions obtained from this
        // wrapper should not be used after this call.
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Disables every map in the asset, whereas PlayerActions.Disable affects only the Player map.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Cached once by the constructor, so the PlayerActions accessors hand out the same InputAction
    /// instances on every access.
    /// </summary>
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Jump;
    /// <summary>
    /// A lightweight value view over the wrapper: copying it is cheap, and every copy reads the
    /// same cached map and actions.
    /// </summary>
    public struct PlayerActions
    {
        private @CharacterInputActions m_Wrapper;
        public PlayerActions(@CharacterInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Move => m_Wrapper.m_Player_Move;
        public InputAction @Look => m_Wrapper.m_Player_Look;
        public InputAction @Jump => m_Wrapper.m_Player_Jump;
        public InputActionMap Get() { return m_Wrapper.m_Player; }
        /// <summary>
        /// Enable and Disable act on the whole Player map, turning Move, Look and Jump on or off
        /// together.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
    }
    /// <summary>
    /// A new struct is built on each access; it holds only the wrapper reference, so this costs no
    /// more than the copy.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);
}
}
