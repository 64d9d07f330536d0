// Stand-in for Yarn Spinner (Yarn.Markup): a line's text with its markup removed and the attributes it carried.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Yarn.Markup
{
    public enum MarkupValueType { Integer, Float, String, Bool }

    /// <summary>
    /// Only the raw text is kept, in StringValue for every type. Yarn Spinner's MarkupValue also
    /// offers typed IntegerValue, FloatValue and BoolValue, which this stub does not have.
    /// </summary>
    public struct MarkupValue
    {
        public string StringValue { get; internal set; }
        public MarkupValueType Type { get; internal set; }

        internal static MarkupValue Parse(string text, bool quoted)
        {
            if (!quoted)
            {
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                    return new MarkupValue { Type = MarkupValueType.Integer, StringValue = text };
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                    return new MarkupValue { Type = MarkupValueType.Float, StringValue = text };
                if (text == "true" || text == "false")
                    return new MarkupValue { Type = MarkupValueType.Bool, StringValue = text };
            }
            return new MarkupValue { Type = MarkupValueType.String, StringValue = text };
        }

        public override string ToString() => StringValue;
    }

    public struct MarkupAttribute
    {
        public string Name { get; internal set; }
        public int Position { get; internal set; }   // index in the text with markup removed
        public int Length { get; internal set; }
        public IReadOnlyDictionary<string, MarkupValue> Properties { get; internal set; }

        public override string ToString() => $"[{Name}] {Position}+{Length}";
    }

    public struct MarkupParseResult
    {
        public string Text { get; internal set; }
        public List<MarkupAttribute> Attributes { get; internal set; }

        public override string ToString() => Text;

        // Parses `[name]..[/name]`, `[name=value key=value]`, self-closing `[name/]`, `[/]` (closes all) and `\` escapes.
        internal static MarkupParseResult Parse(string source)
        {
            // No character attribute is created for a leading "Name: " prefix here, although Yarn
            // Spinner's markup parser adds one with the speaker's name as its property.
            var text = new StringBuilder();
            var attributes = new List<MarkupAttribute>();
            var open = new List<int>();   // indices into attributes of unclosed tags
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '\\' && i + 1 < source.Length)
                {
                    text.Append(source[i + 1]);
                    i += 2;
                    continue;
                }
                int close = c == '[' ? source.IndexOf(']', i + 1) : -1;
                if (close < 0)
                {
                    text.Append(c);
                    i++;
                    continue;
                }
                string tag = source.Substring(i + 1, close - i - 1).Trim();
                i = close + 1;
                if (tag.StartsWith("/"))
                {
                    string name = tag.Substring(1).Trim();
                    for (int k = open.Count - 1; k >= 0; k--)
                    {
                        if (name.Length > 0 && attributes[open[k]].Name != name)
                            continue;
                        var a = attributes[open[k]];
                        a.Length = text.Length - a.Position;
                        attributes[open[k]] = a;
                        open.RemoveAt(k);
                        if (name.Length > 0)
                            break;
                    }
                    continue;
                }
                bool selfClosing = tag.EndsWith("/");
                if (selfClosing)
                    tag = tag.Substring(0, tag.Length - 1).Trim();
                var attribute = ParseTag(tag, text.Length);
                attributes.Add(attribute);
                if (!selfClosing)
                    open.Add(attributes.Count - 1);
                else if ((text.Length == 0 || char.IsWhiteSpace(text[text.Length - 1])) && i < source.Length && char.IsWhiteSpace(source[i]))
                    i++;   // a self-closing tag between spaces takes one of them with it
            }
            foreach (int k in open)
            {
                var a = attributes[k];
                a.Length = text.Length - a.Position;
                attributes[k] = a;
            }
            return new MarkupParseResult { Text = text.ToString(), Attributes = attributes };
        }

        private static MarkupAttribute ParseTag(string tag, int position)
        {
            var properties = new Dictionary<string, MarkupValue>();
            string name = null;
            int i = 0;
            while (i < tag.Length)
            {
                while (i < tag.Length && char.IsWhiteSpace(tag[i]))
                    i++;
                int start = i;
                while (i < tag.Length && !char.IsWhiteSpace(tag[i]) && tag[i] != '=')
                    i++;
                string key = tag.Substring(start, i - start);
                if (key.Length == 0 && i >= tag.Length)
                    break;
                MarkupValue? value = null;
                if (i < tag.Length && tag[i] == '=')
                {
                    i++;
                    if (i < tag.Length && tag[i] == '"')
                    {
                        int end = tag.IndexOf('"', i + 1);
                        if (end < 0)
                            end = tag.Length;
                        value = MarkupValue.Parse(tag.Substring(i + 1, end - i - 1), true);
                        i = end + 1;
                    }
                    else
                    {
                        int vs = i;
                        while (i < tag.Length && !char.IsWhiteSpace(tag[i]))
                            i++;
                        value = MarkupValue.Parse(tag.Substring(vs, i - vs), false);
                    }
                }
                if (name == null)
                {
                    name = key;
                    if (value.HasValue)
                        properties[key] = value.Value;   // [name=value] is a property of the same name
                }
                else if (key.Length > 0)
                    properties[key] = value ?? MarkupValue.Parse("true", false);
            }
            return new MarkupAttribute { Name = name ?? "", Position = position, Length = 0, Properties = properties };
        }
    }
}
