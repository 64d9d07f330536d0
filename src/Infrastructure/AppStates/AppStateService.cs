/*
 * Holds the application's current state. On each real change it switches the common input mode,
 * freezes or restores time around Paused, and raises Changed with the new state.
 */
using System;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure.AppStates
{
    public class AppStateService
    {
        private readonly ICommonInput _input;
        
        public AppState Current { get; private set; }

        public event Action<AppState> Changed;

        public AppStateService(ICommonInput input)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public void SetState(AppState state)
        {
            // The mode is chosen before the equality check, so an unknown state value throws
            // before anything is changed.
            var inputMode = state switch
            {
                AppState.Loading => CommonInputMode.Disabled,
                AppState.MainMenu => CommonInputMode.UI,
                AppState.Gameplay => CommonInputMode.Gameplay,
                AppState.Paused => CommonInputMode.UI,
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            };
            
            // Setting the current state again does nothing and raises no event.
            if (Current == state)
                return;

            // Only Paused stops time; leaving Paused restores a time scale of 1, and other
            // transitions leave it as it is.
            if (state == AppState.Paused)
                Time.timeScale = 0f;
            else if (Current == AppState.Paused)
                Time.timeScale = 1f;
            
            _input.SetMode(inputMode);
            
            Current = state;
            Changed?.Invoke(state);
        }
    }
}
