//------------------------------------------------------------------------------
// The game's input wrapper for CommonInput, written in the form of the Input System's generated
// C# class: the Global map (Pause) and the UI map (Cancel, Point, Click, ScrollWheel, Navigate,
// Submit), bound to keyboard and mouse. It has only the members that the game reads.
//------------------------------------------------------------------------------

using System;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input.Unity
{
public partial class @CommonInput: IDisposable
{
    /// <summary>
    /// One asset holds both maps, Global and UI, but each is enabled through its own struct. Pause
    /// can therefore be active while the UI map is off, or the reverse.
    /// </summary>
    public InputActionAsset asset { get; }
    public @CommonInput()
    {
        // Escape is bound in both maps, to Pause and to Cancel, so with both maps enabled one
        // press performs both actions. Navigate gets two 2DVector composites with the same name,
        // one on the arrow keys and one on WASD.
        asset = InputActionAsset.FromJson(@"{
        ""name"": ""CommonInput"",
        ""maps"": [
            {
                ""name"": ""Global"",
                ""actions"": [
                    {
                        ""name"": ""Pause"",
                        ""type"": ""Button""
                    }
                ],
                ""bindings"": [
                    {
                        ""path"": ""<Keyboard>/escape"",
                        ""action"": ""Pause""
                    }
                ]
            },
            {
                ""name"": ""UI"",
                ""actions"": [
                    {
                        ""name"": ""Cancel"",
                        ""type"": ""Button""
                    },
                    {
                        ""name"": ""Point"",
                        ""type"": ""PassThrough"",
                        ""expectedControlType"": ""Vector2""
                    },
                    {
                        ""name"": ""Click"",
                        ""type"": ""PassThrough"",
                        ""expectedControlType"": ""Button""
                    },
                    {
                        ""name"": ""ScrollWheel"",
                        ""type"": ""PassThrough"",
                        ""expectedControlType"": ""Vector2""
                    },
                    {
                        ""name"": ""Navigate"",
                        ""type"": ""PassThrough"",
                        ""expectedControlType"": ""Vector2""
                    },
                    {
                        ""name"": ""Submit"",
                        ""type"": ""Button""
                    }
                ],
                ""bindings"": [
                    {
                        ""path"": ""<Keyboard>/escape"",
                        ""action"": ""Cancel""
                    },
                    {
                        ""path"": ""<Mouse>/position"",
                        ""action"": ""Point""
                    },
                    {
                        ""path"": ""<Mouse>/leftButton"",
                        ""action"": ""Click""
                    },
                    {
                        ""path"": ""<Mouse>/scroll"",
                        ""action"": ""ScrollWheel""
                    },
                    {
                        ""name"": ""WASD"",
                        ""path"": ""2DVector"",
                        ""action"": ""Navigate"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""up"",
                        ""path"": ""<Keyboard>/upArrow"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""down"",
                        ""path"": ""<Keyboard>/downArrow"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""left"",
                        ""path"": ""<Keyboard>/leftArrow"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""right"",
                        ""path"": ""<Keyboard>/rightArrow"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""WASD"",
                        ""path"": ""2DVector"",
                        ""action"": ""Navigate"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""up"",
                        ""path"": ""<Keyboard>/w"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""down"",
                        ""path"": ""<Keyboard>/s"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""left"",
                        ""path"": ""<Keyboard>/a"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""right"",
                        ""path"": ""<Keyboard>/d"",
                        ""action"": ""Navigate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""path"": ""<Keyboard>/enter"",
                        ""action"": ""Submit""
                    },
                    {
                        ""path"": ""<Keyboard>/space"",
                        ""action"": ""Submit""
                    }
                ]
            }
        ]
    }");
        // Global
        m_Global = asset.FindActionMap("Global", throwIfNotFound: true);
        // Any name missing from the JSON throws here, at construction, instead of leaving a null
        // field for later.
        m_Global_Pause = m_Global.FindAction("Pause", throwIfNotFound: true);
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
        m_UI_Point = m_UI.FindAction("Point", throwIfNotFound: true);
        m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
        m_UI_ScrollWheel = m_UI.FindAction("ScrollWheel", throwIfNotFound: true);
        m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
        m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
    }

    /// <summary>
    /// Destroys the one asset, so both maps and all their actions go with it, and the wrapper
    /// should not be used afterwards.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Disables every action in both maps at once. GlobalActions and UIActions offer Enable but no
    /// Disable, so turning a single map off goes through its Get().
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // Global
    private readonly InputActionMap m_Global;
    private readonly InputAction m_Global_Pause;
    /// <summary>
    /// Like UIActions, a struct holding only the wrapper reference. Each read of the Global
    /// property builds a fresh copy that reaches the same map.
    /// </summary>
    public struct GlobalActions
    {
        private @CommonInput m_Wrapper;
        public GlobalActions(@CommonInput wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// Pause is a Button on Escape, so it is performed once on press, not repeatedly while
        /// held.
        /// </summary>
        public InputAction @Pause => m_Wrapper.m_Global_Pause;
        /// <summary>
        /// Get exposes the map itself, for callers that need its enabled state or map-wide
        /// callbacks.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Global; }
        public void Enable() { Get().Enable(); }
    }
    public GlobalActions @Global => new GlobalActions(this);

    // UI
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Cancel;
    /// <summary>
    /// Point is a PassThrough Vector2. It reports each change of the mouse position, in screen
    /// pixels, without the started and canceled steps of a Button.
    /// </summary>
    private readonly InputAction m_UI_Point;
    /// <summary>
    /// Click is a PassThrough on the left mouse button. It reports both press and release as value
    /// changes, unlike a Button, which performs only on press.
    /// </summary>
    private readonly InputAction m_UI_Click;
    /// <summary>
    /// ScrollWheel reads the mouse scroll delta as a Vector2, with y carrying the usual vertical
    /// wheel.
    /// </summary>
    private readonly InputAction m_UI_ScrollWheel;
    /// <summary>
    /// Navigate gives (0, 1) for Up or W alone. The composites default to normalized digital mode,
    /// so holding W and D together gives about (0.707, 0.707), not (1, 1).
    /// </summary>
    private readonly InputAction m_UI_Navigate;
    /// <summary>
    /// Submit is a Button bound to both Enter and Space, and either key performs it.
    /// </summary>
    private readonly InputAction m_UI_Submit;
    /// <summary>
    /// Wraps the UI map the same way as GlobalActions: a copy per read of the UI property, with all
    /// copies sharing one set of actions.
    /// </summary>
    public struct UIActions
    {
        private @CommonInput m_Wrapper;
        public UIActions(@CommonInput wrapper) { m_Wrapper = wrapper; }
        public InputAction @Cancel => m_Wrapper.m_UI_Cancel;
        public InputAction @Point => m_Wrapper.m_UI_Point;
        public InputAction @Click => m_Wrapper.m_UI_Click;
        public InputAction @ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
        public InputAction @Navigate => m_Wrapper.m_UI_Navigate;
        public InputAction @Submit => m_Wrapper.m_UI_Submit;
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        /// <summary>
        /// Enables only the UI map, and Global keeps its own state.
        /// </summary>
        public void Enable() { Get().Enable(); }
    }
    /// <summary>
    /// Each read builds a new UIActions value, so storing one and reusing it behaves the same.
    /// </summary>
    public UIActions @UI => new UIActions(this);
}
}
