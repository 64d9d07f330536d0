// Stand-in for Yarn Spinner (Yarn.Unity line presenter): shows each line in a TMP text with a typewriter and waits to be advanced.
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Unity
{
    // Hooks called by a LinePresenter while it shows a line.
    public abstract class ActionMarkupHandler : MonoBehaviour
    {
        public abstract void OnPrepareForLine(MarkupParseResult line, TMP_Text text);
        public abstract void OnLineDisplayBegin(MarkupParseResult line, TMP_Text text);
        public abstract YarnTask OnCharacterWillAppear(int currentCharacterIndex, MarkupParseResult line, CancellationToken cancellationToken);
        public abstract void OnLineDisplayComplete();
        public abstract void OnLineWillDismiss();
    }

    // Advancing by input is done by whoever calls DialogueRunner.RequestNextLine; this component holds no logic here.
    public class LineAdvancer : MonoBehaviour
    {
    }

    public class LinePresenter : DialoguePresenterBase
    {
        public CanvasGroup canvasGroup;
        public TMP_Text lineText;
        public TMP_Text characterNameText;
        public List<ActionMarkupHandler> eventHandlers = new List<ActionMarkupHandler>();
        public float lettersPerSecond = 60f;   // 0: the whole line at once

        // The line on show. A line left by a stopped dialogue finishes its waits a frame later; by then a new dialogue may
        // show its own line here, which the old one must not touch.
        private LocalizedLine _shownLine;

        private void Start() => SetVisible(false);

        public override YarnTask OnDialogueStartedAsync()
        {
            SetVisible(false);
            return YarnTask.CompletedTask;
        }

        public override YarnTask OnDialogueCompleteAsync()
        {
            SetVisible(false);
            return YarnTask.CompletedTask;
        }

        public override async YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
        {
            if (lineText == null)
                return;
            // With a name label the name goes there; otherwise the text keeps its `Name: ` prefix.
            var shown = characterNameText != null ? line.TextWithoutCharacterName : line.Text;
            if (characterNameText != null)
                characterNameText.text = line.CharacterName ?? "";
            _shownLine = line;
            lineText.text = shown.Text;
            lineText.maxVisibleCharacters = 0;
            lineText.ForceMeshUpdate();
            SetVisible(true);

            var handlers = new List<ActionMarkupHandler>();
            foreach (var handler in eventHandlers ?? new List<ActionMarkupHandler>())
                if (handler != null)
                    handlers.Add(handler);
            foreach (var handler in handlers)
                handler.OnPrepareForLine(shown, lineText);
            foreach (var handler in handlers)
                handler.OnLineDisplayBegin(shown, lineText);

            int count = lineText.textInfo != null && lineText.textInfo.characterCount > 0 ? lineText.textInfo.characterCount : shown.Text.Length;
            if (lettersPerSecond > 0f)
            {
                double due = YarnFrames.Clock;
                for (int i = 0; i < count && !token.IsHurryUpRequested; i++)
                {
                    foreach (var handler in handlers)
                    {
                        try
                        {
                            await handler.OnCharacterWillAppear(i, shown, token.HurryUpToken);
                        }
                        catch (System.OperationCanceledException)
                        {
                        }
                    }
                    if (_shownLine != line)
                        return;
                    if (YarnFrames.Clock > due + 0.1)
                        due = YarnFrames.Clock;   // a handler paused: the rhythm restarts from now
                    lineText.maxVisibleCharacters = i + 1;
                    due += 1.0 / lettersPerSecond;
                    while (YarnFrames.Clock < due && !token.IsHurryUpRequested)
                        await YarnFrames.NextFrame();
                }
            }
            if (_shownLine != line)
                return;
            lineText.maxVisibleCharacters = count;
            foreach (var handler in handlers)
                handler.OnLineDisplayComplete();

            await YarnFrames.UntilCancelled(token.NextContentToken);

            foreach (var handler in handlers)
                handler.OnLineWillDismiss();
            if (_shownLine == line)
                SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            if (canvasGroup != null)
                canvasGroup.alpha = visible ? 1f : 0f;
        }
    }
}
