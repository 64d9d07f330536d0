/*
 * Points an InputSystemUIInputModule at the reader's UI actions and keeps the module enabled only
 * while the reader is in UI mode. Initialize may be called again, because it first calls Release
 * to undo the previous binding. Each action is wrapped in an InputActionReference created here,
 * and Release destroys these wrappers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    [RequireComponent(typeof(InputSystemUIInputModule))]
    public class CommonInputUIBinding : MonoBehaviour
    {
        private readonly List<InputActionReference> _references = new List<InputActionReference>();
        private CommonInputReader _reader;
        private InputSystemUIInputModule _module;

        public void Initialize(CommonInputReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            Release();
            _reader = reader;
            _module = GetComponent<InputSystemUIInputModule>();
            // The module stays off while its actions are swapped, and Refresh decides whether to
            // turn it back on.
            _module.enabled = false;

            var actions = reader.Actions;
            _module.actionsAsset = actions.asset;
            _module.point = Reference(actions.UI.Point);
            _module.leftClick = Reference(actions.UI.Click);
            _module.scrollWheel = Reference(actions.UI.ScrollWheel);
            _module.move = Reference(actions.UI.Navigate);
            _module.submit = Reference(actions.UI.Submit);
            _module.cancel = Reference(actions.UI.Cancel);
            // The unused inputs are cleared so the module reads nothing beyond the six actions
            // above.
            _module.rightClick = _module.middleClick = _module.trackedDevicePosition = _module.trackedDeviceOrientation = null;
            _reader.ModeChanged += Refresh;
            Refresh();
        }

        private InputActionReference Reference(InputAction action)
        {
            var reference = InputActionReference.Create(action);
            _references.Add(reference);
            return reference;
        }
        /// <summary>
        /// Runs from Initialize and on every ModeChanged, so the module follows the reader's mode.
        /// </summary>
        private void Refresh() { if (_module != null) _module.enabled = _reader.CurrentMode == CommonInputMode.UI; }

        private void OnDestroy() { Release(); }

        private void Release()
        {
            // Nothing is bound before Initialize, so OnDestroy on an unbound component does
            // nothing.
            if (_reader == null) return;
            _reader.ModeChanged -= Refresh;
            if (_module != null)
            {
                _module.enabled = false;
                _module.point = _module.leftClick = _module.scrollWheel = _module.move = _module.submit = _module.cancel = null;
                _module.actionsAsset = null;
            }
            // InputActionReference.Create makes ScriptableObject instances, and they are destroyed
            // here.
            foreach (var reference in _references) if (reference != null) Destroy(reference);
            _references.Clear();
            _reader = null;
            _module = null;
        }
    }
}
