// Stand-in for Yarn Spinner (Yarn.Unity project): the dialogue nodes, read from the Yarn scripts shipped under Resources/Dialogues.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Yarn.Unity
{
    // The nodes come from every *.yarn file under <AppContext.BaseDirectory>/Resources/Dialogues (recursively).
    // Only this subset of the Yarn language is read: `title:` headers, `---` / `===`
    // node bodies, lines (with an optional `Name: ` prefix, markup and trailing `#tags`), `<<set $v to value>>`,
    // `<<declare ...>>` (accepted, no effect) and `//` comments. Other commands are kept and warned about when reached.
    public class YarnProject : ScriptableObject
    {
        public static string ScriptsFolder => Path.Combine(AppContext.BaseDirectory, "Resources", "Dialogues");

        private Dictionary<string, YarnNode> _nodes;

        internal YarnNode FindNode(string name) => name != null && Nodes.TryGetValue(name, out var node) ? node : null;

        /// <summary>
        /// The scripts are read from disk once, on the first lookup, and then cached. Yarn
        /// Spinner's YarnProject instead holds the program compiled from its scripts when the asset
        /// is imported.
        /// </summary>
        private Dictionary<string, YarnNode> Nodes
        {
            get
            {
                if (_nodes != null)
                    return _nodes;
                _nodes = new Dictionary<string, YarnNode>();
                if (Directory.Exists(ScriptsFolder))
                {
                    var files = Directory.GetFiles(ScriptsFolder, "*.yarn", SearchOption.AllDirectories);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (var file in files)
                        YarnScript.Parse(File.ReadAllText(file), file, _nodes);
                }
                return _nodes;
            }
        }
    }

    internal enum YarnStatementKind { Line, Set, Command }

    internal sealed class YarnStatement
    {
        public YarnStatementKind Kind;
        public string Text;        // line text, or the command's text
        public string Variable;    // Set
        public object Value;       // Set: bool, float or string
        public int LineNumber;
    }

    internal sealed class YarnNode
    {
        public string Name;
        public readonly List<YarnStatement> Statements = new List<YarnStatement>();
    }

    internal static class YarnScript
    {
        public static void Parse(string text, string file, Dictionary<string, YarnNode> nodes)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            YarnNode node = null;
            bool inBody = false;
            string title = null;
            for (int n = 0; n < lines.Length; n++)
            {
                string line = StripComment(lines[n]).Trim();
                if (!inBody)
                {
                    if (line == "---")
                    {
                        if (title == null)
                            Debug.LogError($"{file}:{n + 1}: a node without a title");
                        node = new YarnNode { Name = title ?? "" };
                        inBody = true;
                    }
                    else if (line.StartsWith("title:"))
                        title = line.Substring(6).Trim();
                    continue;
                }
                if (line == "===")
                {
                    // A duplicate title is only logged: the first node stays and parsing goes on.
                    // Yarn Spinner's compiler reports duplicate node names as errors that stop the
                    // project from compiling.
                    if (nodes.ContainsKey(node.Name))
                        Debug.LogError($"{file}:{n + 1}: duplicate node '{node.Name}'");
                    else if (node.Name.Length > 0)
                        nodes.Add(node.Name, node);
                    inBody = false;
                    title = null;
                    continue;
                }
                if (line.Length == 0)
                    continue;
                var statement = line.StartsWith("<<") ? ParseCommand(line, file, n + 1) : new YarnStatement { Kind = YarnStatementKind.Line, Text = StripTags(line) };
                if (statement == null)
                    continue;
                statement.LineNumber = n + 1;
                node.Statements.Add(statement);
            }
            if (inBody)
                Debug.LogError($"{file}: node '{node.Name}' has no closing ===");
        }

        private static YarnStatement ParseCommand(string line, string file, int number)
        {
            int end = line.IndexOf(">>", StringComparison.Ordinal);
            string body = (end < 0 ? line.Substring(2) : line.Substring(2, end - 2)).Trim();
            string[] words = body.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            string keyword = words.Length > 0 ? words[0] : "";
            if (keyword == "declare")
                return null;
            if (keyword != "set")
                return new YarnStatement { Kind = YarnStatementKind.Command, Text = body };

            // set $name to value | set $name = value
            string rest = words.Length > 1 ? words[1].Trim() : "";
            int split = rest.IndexOfAny(new[] { ' ', '=' });
            string variable = split < 0 ? rest : rest.Substring(0, split);
            string value = split < 0 ? "" : rest.Substring(split).Trim();
            if (value.StartsWith("to ") || value.StartsWith("to\t"))
                value = value.Substring(3).Trim();
            else if (value.StartsWith("="))
                value = value.Substring(1).Trim();
            // Only a literal value is read here: true or false, a quoted string, or a number. Yarn
            // Spinner accepts any expression after to or =.
            if (!variable.StartsWith("$") || !TryParseValue(value, out var parsed))
            {
                Debug.LogError($"{file}:{number}: cannot read <<{body}>>");
                return null;
            }
            return new YarnStatement { Kind = YarnStatementKind.Set, Variable = variable, Value = parsed, Text = body };
        }

        private static bool TryParseValue(string text, out object value)
        {
            value = null;
            if (text == "true" || text == "false")
                value = text == "true";
            else if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                value = text.Substring(1, text.Length - 2).Replace("\\\"", "\"");
            else if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                value = f;
            return value != null;
        }

        // `//` starts a comment unless escaped or inside quotes.
        private static string StripComment(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length - 1; i++)
            {
                if (line[i] == '\\') { i++; continue; }
                if (line[i] == '"') quoted = !quoted;
                else if (!quoted && line[i] == '/' && line[i + 1] == '/' && (i == 0 || line[i - 1] != ':'))
                    return line.Substring(0, i);
            }
            return line;
        }

        // Trailing `#hashtags` (line ids, metadata) are not part of the text.
        private static string StripTags(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '\\') { i++; continue; }
                if (line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1])))
                    return line.Substring(0, i).TrimEnd();
            }
            return line;
        }
    }
}
