/*
 * Runs one Yarn dialogue node at a time and turns its outcome into an InteractionResult.
 * Initialize must be called first: it gathers the line presenters' canvas groups, adds paged
 * controls and disables input on those groups. PlayAsync switches input to UI mode with a free
 * cursor and clears the success variable. It then starts the node and polls every frame until the
 * runner stops, the token is cancelled, cancel is pressed or the component is disabled. Its
 * finally block stops the runner and restores input mode and cursor. SkipToEnd marks success and
 * stops the runner, so the waiting PlayAsync returns Success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Yarn.Unity;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Input.Common;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public class YarnDialogueService : MonoBehaviour
    {
        /// <summary>
        /// The Yarn script sets this to true to mark the story as completed; it is reset to false
        /// before every run.
        /// </summary>
        const string SuccessVariable = "$interaction_success";

        [SerializeField]
        DialogueRunner _runner;

        ICommonInput _input;
        /// <summary>
        /// Set across the whole await in PlayAsync, so a second call is rejected until the first
        /// finishes.
        /// </summary>
        bool _busy;
        bool _cancelRequested;

        public bool IsBusy => _busy;

        public void Initialize(ICommonInput input)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
            if (_runner == null)
                throw new InvalidOperationException("В YarnDialogueService назначьте Dialogue Runner.");

            // Collects distinct canvas groups from every line presenter, inactive ones included,
            // so SetDialogueInput can toggle them all.
            var inputGroups = new List<CanvasGroup>();
            foreach (var presenter in _runner.GetComponentsInChildren<LinePresenter>(true))
                if (presenter.canvasGroup != null && !inputGroups.Contains(presenter.canvasGroup))
                    inputGroups.Add(presenter.canvasGroup);
            _lineInputGroups = inputGroups.ToArray();

            gameObject.AddComponent<PagedDialogueControls>().Initialize(_runner);
            SetDialogueInput(false);
        }

        public async Task<InteractionResult> PlayAsync(string nodeName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_input == null)
                return InteractionResult.Unavailable("Диалоги ещё не готовы.");
            if (!isActiveAndEnabled || _runner == null || !_runner.isActiveAndEnabled)
                return InteractionResult.Unavailable("Система диалогов отключена.");
            if (_runner.YarnProject == null)
                return InteractionResult.Failed("Не назначен Yarn Project.");
            if (string.IsNullOrWhiteSpace(nodeName))
                return InteractionResult.Failed("Не указано имя узла истории.");
            // Rejects the call if this service or the runner already has a dialogue running.
            if (_busy || _runner.IsDialogueRunning)
                return InteractionResult.Rejected("Уже идёт другой разговор.");
            if (_input.CurrentMode != CommonInputMode.Gameplay)
                return InteractionResult.Unavailable("Сейчас нельзя начать разговор.");

            // Captured only after the Gameplay-mode check, so the saved mode is Gameplay; the
            // finally block restores it along with the cursor state.
            var previousMode = _input.CurrentMode;
            var previousLock = Cursor.lockState;
            var previousCursorVisible = Cursor.visible;
            _busy = true;
            _cancelRequested = false;
            _input.CancelPressed += RequestCancel;
            try
            {
                SetDialogueInput(true);
                _input.SetMode(CommonInputMode.UI);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                _runner.VariableStorage.SetValue(SuccessVariable, false);
                await _runner.StartDialogue(nodeName);
                var dialogueTask = _runner.DialogueTask;
                // Polls once per frame; an early return here still passes through finally, which
                // stops the runner.
                while (_runner != null && _runner.IsDialogueRunning)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (_cancelRequested || !isActiveAndEnabled)
                        return InteractionResult.Rejected("Разговор прерван.");
                    await Task.Yield();
                }
                // Awaiting the finished dialogue task rethrows any exception it ended with.
                await dialogueTask;
                cancellationToken.ThrowIfCancellationRequested();
                if (_cancelRequested || !isActiveAndEnabled)
                    return InteractionResult.Rejected("Разговор прерван.");
                if (_runner == null)
                    return InteractionResult.Unavailable("Система диалогов недоступна.");
                // A missing or false success variable gives Rejected rather than Success.
                var completed = _runner.VariableStorage.TryGetValue<bool>(SuccessVariable, out var success) && success;
                return completed
                    ? InteractionResult.Success()
                    : InteractionResult.Rejected("Разговор завершён без выполнения истории.");
            }
            finally
            {
                try
                {
                    // Stops a dialogue still running after an early return, a cancellation or an
                    // exception, so it does not carry on after input is restored.
                    if (_runner != null && _runner.IsDialogueRunning)
                        await _runner.Stop();
                }
                finally
                {
                    SetDialogueInput(false);
                    _input.CancelPressed -= RequestCancel;
                    // Input mode and cursor are restored only while this component exists and its
                    // scene is loaded.
                    if (this != null && gameObject.scene.isLoaded)
                    {
                        _input.SetMode(previousMode);
                        Cursor.lockState = previousLock;
                        Cursor.visible = previousCursorVisible;
                    }
                    _busy = false;
                }
            }
        }

        public async void SkipToEnd()
        {
            if (!_busy || _runner == null || !_runner.IsDialogueRunning)
                return;
            // Setting success before Stop makes the waiting PlayAsync report Success once the
            // runner stops.
            _runner.VariableStorage.SetValue(SuccessVariable, true);
            await _runner.Stop();
        }

        void RequestCancel()
        {
            _cancelRequested = true;
        }

        void SetDialogueInput(bool active)
        {
            foreach (var group in _lineInputGroups)
            {
                if (group == null) continue;
                group.blocksRaycasts = active;
                group.interactable = active;
            }
        }

        CanvasGroup[] _lineInputGroups = Array.Empty<CanvasGroup>();

        /// <summary>
        /// Flags cancellation so a running PlayAsync returns Rejected at its next check, and turns
        /// off input on the line groups.
        /// </summary>
        void OnDisable()
        {
            _cancelRequested = true;
            SetDialogueInput(false);
        }
    }
}
