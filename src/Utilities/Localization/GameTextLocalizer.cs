/*
 * Looks up game text in the "Game" string table of Unity Localization and reloads that table
 * whenever the selected locale changes. Initialize subscribes to locale changes and starts the
 * first load. Changed fires after each load that is still current, so listeners can refresh their
 * text. Get falls back to the source text while no table is loaded. Dispose unsubscribes and drops
 * all Changed listeners.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace _Project.Develop.Runtime.Utilities.Localization
{
    public class GameTextLocalizer : ITextLocalizer, IInitializable, IDisposable
    {
        private StringTable _table;
        private int _request;
        private bool _disposed;

        public event Action Changed;

        public void Initialize()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            LoadTable();
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            LoadTable();
        }

        private void LoadTable()
        {
            // Each load gets a new sequence number. A callback whose number is no longer current
            // is ignored, so a slow load for an earlier locale cannot replace the table of a newer
            // one. Clearing the table makes Get return source text until the load finishes.
            int request = ++_request;
            _table = null;

            AsyncOperationHandle<StringTable> operation =
                LocalizationSettings.StringDatabase.GetTableAsync("Game");

            operation.Completed += completed =>
            {
                if (_disposed || request != _request)
                    return;

                // On failure the table stays null, but Changed still fires so listeners fall back
                // to source text.
                if (completed.Status == AsyncOperationStatus.Succeeded)
                    _table = completed.Result;

                Changed?.Invoke();
            };
        }

        public string Get(string area, string source)
        {
            if (string.IsNullOrEmpty(source) == false)
                return _table?.GetEntry($"{area}.{source}")?.Value ?? source;

            return source;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            _table = null;
            Changed = null;
        }
    }
}
