// Stand-in for Yarn Spinner (Yarn.Unity runner): runs a node's lines through the presenters and its <<set>> commands into the variable storage.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Unity
{
    public class LocalizedLine
    {
        public MarkupParseResult Text;                      // the whole line, `Name: ` included
        public MarkupParseResult TextWithoutCharacterName;
        public string CharacterName;                        // null when the line has no `Name: ` prefix

        private static readonly Regex NamePrefix = new Regex(@"^([^:\[\]\\]+):\s*");

        /// <summary>
        /// The id argument is ignored here, whereas Yarn Spinner's LocalizedLine keeps the line's
        /// text ID.
        /// </summary>
        internal static LocalizedLine Build(string id, string raw)
        {
            var line = new LocalizedLine { Text = MarkupParseResult.Parse(raw) };
            var match = NamePrefix.Match(raw);
            if (match.Success && match.Groups[1].Value.Trim().Length > 0)
            {
                line.CharacterName = match.Groups[1].Value.Trim();
                line.TextWithoutCharacterName = MarkupParseResult.Parse(raw.Substring(match.Length));
                line.Text.Attributes.Insert(0, new MarkupAttribute
                {
                    Name = "character", Position = 0, Length = match.Length,
                    Properties = new Dictionary<string, MarkupValue> { ["name"] = MarkupValue.Parse(line.CharacterName, true) },
                });
            }
            else
                line.TextWithoutCharacterName = line.Text;
            return line;
        }
    }

    public struct LineCancellationToken
    {
        public CancellationToken HurryUpToken;      // finish showing the line now
        public CancellationToken NextContentToken;  // the line is done: move on

        public bool IsHurryUpRequested => HurryUpToken.IsCancellationRequested;
    }

    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public abstract YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token);
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;
        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract void SetValue(string variableName, string stringValue);
        public abstract void SetValue(string variableName, float floatValue);
        public abstract void SetValue(string variableName, bool boolValue);
        public abstract bool TryGetValue<T>(string variableName, out T result);
    }

    public class InMemoryVariableStorage : VariableStorageBehaviour
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Any name is accepted here. Yarn Spinner's InMemoryVariableStorage throws an
        /// ArgumentException for a name that does not start with $.
        /// </summary>
        public override void SetValue(string variableName, string stringValue) => _values[variableName] = stringValue;
        public override void SetValue(string variableName, float floatValue) => _values[variableName] = floatValue;
        public override void SetValue(string variableName, bool boolValue) => _values[variableName] = boolValue;

        public override bool TryGetValue<T>(string variableName, out T result)
        {
            result = default;
            if (!_values.TryGetValue(variableName, out var value))
                return false;
            if (value is T same)
            {
                result = same;
                return true;
            }
            try
            {
                result = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }
    }

    public class DialogueRunner : MonoBehaviour
    {
        [SerializeField] private YarnProject yarnProject;
        [SerializeField] private VariableStorageBehaviour variableStorage;
        [SerializeField] private List<DialoguePresenterBase> dialoguePresenters = new List<DialoguePresenterBase>();

        // One run of StartDialogue; a stopped run leaves its loop at the next step.
        private sealed class Run
        {
            public bool Over;
            public CancellationTokenSource HurryUp, NextContent;
            public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
        }

        private Run _run;

        public YarnProject YarnProject { get => yarnProject; set => yarnProject = value; }

        public List<DialoguePresenterBase> DialoguePresenters { get => dialoguePresenters; set => dialoguePresenters = value; }

        // Defaults to a VariableStorageBehaviour on this object, else a new InMemoryVariableStorage component.
        public VariableStorageBehaviour VariableStorage
        {
            get
            {
                if (variableStorage == null)
                {
                    variableStorage = GetComponent<VariableStorageBehaviour>();
                    if (variableStorage == null)
                        variableStorage = gameObject.AddComponent<InMemoryVariableStorage>();
                }
                return variableStorage;
            }
            set => variableStorage = value;
        }

        public bool IsDialogueRunning { get; private set; }

        // Completes when the current (or last) dialogue has ended.
        public YarnTask DialogueTask => new YarnTask(_run != null ? _run.Done.Task : Task.CompletedTask);

        // Completes once the dialogue has started; the lines then run on their own.
        public async YarnTask StartDialogue(string nodeName)
        {
            if (IsDialogueRunning)
            {
                Debug.LogError($"Can't start dialogue '{nodeName}': a dialogue is already running.");
                return;
            }
            var run = new Run();
            _run = run;
            var node = yarnProject != null ? yarnProject.FindNode(nodeName) : null;
            if (node == null)
            {
                Debug.LogError(yarnProject == null ? "DialogueRunner has no Yarn Project." : $"No node named '{nodeName}' in the Yarn Project.");
                run.Over = true;
                run.Done.TrySetResult(true);
                return;
            }
            IsDialogueRunning = true;
            await ForEachPresenter(p => p.OnDialogueStartedAsync());
            if (!run.Over)
                _ = RunNode(run, node);
        }

        public async YarnTask Stop()
        {
            var run = _run;
            if (run == null || run.Over)
                return;
            run.Over = true;
            IsDialogueRunning = false;
            run.HurryUp?.Cancel();
            run.NextContent?.Cancel();
            await ForEachPresenter(p => p.OnDialogueCompleteAsync());
            run.Done.TrySetResult(true);
        }

        public void RequestHurryUpLine() => _run?.HurryUp?.Cancel();

        public void RequestNextLine()
        {
            _run?.HurryUp?.Cancel();
            _run?.NextContent?.Cancel();
        }

        private async Task RunNode(Run run, YarnNode node)
        {
            try
            {
                for (int i = 0; i < node.Statements.Count && !run.Over; i++)
                {
                    var statement = node.Statements[i];
                    switch (statement.Kind)
                    {
                        case YarnStatementKind.Set:
                            switch (statement.Value)
                            {
                                case bool b: VariableStorage.SetValue(statement.Variable, b); break;
                                case float f: VariableStorage.SetValue(statement.Variable, f); break;
                                default: VariableStorage.SetValue(statement.Variable, (string)statement.Value); break;
                            }
                            break;
                        case YarnStatementKind.Command:
                            // Commands are only logged in this stub. Yarn Spinner's runner
                            // dispatches them to registered command handlers, including the
                            // built-in wait, and waits for them before continuing.
                            Debug.LogWarning($"No handler for the command <<{statement.Text}>> (node '{node.Name}').");
                            break;
                        default:
                            await RunLine(run, LocalizedLine.Build($"line:{node.Name}-{statement.LineNumber}", statement.Text));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (run.Over)
                return;
            await ForEachPresenter(p => p.OnDialogueCompleteAsync());
            if (run.Over)
                return;
            run.Over = true;
            IsDialogueRunning = false;
            run.Done.TrySetResult(true);
        }

        private async Task RunLine(Run run, LocalizedLine line)
        {
            run.HurryUp = new CancellationTokenSource();
            run.NextContent = new CancellationTokenSource();
            var token = new LineCancellationToken { HurryUpToken = run.HurryUp.Token, NextContentToken = run.NextContent.Token };
            await ForEachPresenter(p => p.RunLineAsync(line, token));
            run.HurryUp = run.NextContent = null;
        }

        // Runs the call on every presenter at once and waits for all; a presenter's failure is logged.
        private async Task ForEachPresenter(Func<DialoguePresenterBase, YarnTask> call)
        {
            var tasks = new List<Task>();
            foreach (var presenter in dialoguePresenters ?? new List<DialoguePresenterBase>())
            {
                if (presenter == null)
                    continue;
                try
                {
                    tasks.Add(call(presenter).AsTask());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var task in tasks)
            {
                try
                {
                    await task;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
