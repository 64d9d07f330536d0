// Stand-in for TextMesh Pro (text): TMP_Text with text parsing, line and page estimates, and the text enums.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, TopJustified, Left, Center, Right, Justified, BottomLeft, Bottom, BottomRight, BottomJustified, Midline, Baseline }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;        // position in the raw text (tags included)
        public int lineNumber;
        public int pageNumber;
    }

    public struct TMP_PageInfo
    {
        public int lastCharacterIndex;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int pageCount = 1;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_PageInfo[] pageInfo = { new TMP_PageInfo { lastCharacterIndex = -1 } };
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { }
    }

    // Nothing is drawn; the text is parsed into textInfo (on ForceMeshUpdate, when textInfo is read after a change, and
    // in the end-of-frame canvas rebuild). Parsing: with richText on, tags "<...>" are removed; characterInfo holds every
    // remaining character (spaces and line breaks too) with its index in the raw text. Lines: an estimate with each glyph
    // CharWidth em wide, wrapped at the rect width (no word wrapping), "\n" breaks. Pages (overflowMode Page): as many lines
    // as fit the rect height at LineHeight em per line; when the rect has no size, fixed pages of CharactersPerPage characters.
    public abstract class TMP_Text : MaskableGraphic
    {
        public const float CharWidth = 0.5f, LineHeight = 1.2f;
        public const int CharactersPerPage = 300;

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_fontSizeMin = 18f;
        [SerializeField] private float m_fontSizeMax = 72f;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] private int m_pageToDisplay = 1;
        [SerializeField] private int m_maxVisibleCharacters = 99999;
        [SerializeField] private bool m_isRichText = true;

        private TMP_TextInfo m_textInfo;
        private bool m_parsed;

        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; Changed(); } }
        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; Changed(); } }
        public virtual Material fontSharedMaterial
        {
            get => m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset != null ? m_fontAsset.material : null;
            set { m_sharedMaterial = value; SetMaterialDirty(); }
        }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; Changed(); } }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        /// <summary>
        /// Auto-sizing is only stored: fontSize never moves between fontSizeMin and fontSizeMax
        /// here, unlike TMP, which picks the size that makes the text fit its rect.
        /// </summary>
        public bool enableAutoSizing { get => m_enableAutoSizing; set { m_enableAutoSizing = value; Changed(); } }
        public FontStyles fontStyle { get => m_fontStyle; set { m_fontStyle = value; Changed(); } }
        public TextAlignmentOptions alignment { get => m_textAlignment; set { m_textAlignment = value; Changed(); } }
        public TextOverflowModes overflowMode { get => m_overflowMode; set { m_overflowMode = value; Changed(); } }
        public int pageToDisplay { get => m_pageToDisplay; set { m_pageToDisplay = value; SetVerticesDirty(); } }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set { m_maxVisibleCharacters = value; SetVerticesDirty(); } }
        public bool richText { get => m_isRichText; set { m_isRichText = value; Changed(); } }
        public bool havePropertiesChanged { get; set; }

        public TMP_TextInfo textInfo { get { if (!m_parsed) Parse(); return m_textInfo; } }

        public float preferredWidth
        {
            get
            {
                int longest = 0, current = 0;
                foreach (var c in Visible()) { if (c.character == '\n') current = 0; else longest = Math.Max(longest, ++current); }
                return longest * m_fontSize * CharWidth;
            }
        }

        public float preferredHeight
        {
            get
            {
                var chars = Visible();
                return chars.Count == 0 ? 0f : LayOut(chars, rectTransform.rect.width) * m_fontSize * LineHeight;
            }
        }

        /// <summary>
        /// Both flags are ignored and the text is always parsed again, even on an inactive object,
        /// whereas TMP skips inactive objects unless ignoreActiveState is true.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => Parse();

        private void Changed()
        {
            havePropertiesChanged = true;
            m_parsed = false;
            SetVerticesDirty();
        }

        internal override void Rebuild() { if (!m_parsed || havePropertiesChanged) Parse(); }

        // Characters left after removing rich-text tags, with their raw indices.
        private List<TMP_CharacterInfo> Visible()
        {
            var raw = m_text ?? "";
            var result = new List<TMP_CharacterInfo>(raw.Length);
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (m_isRichText && c == '<')
                {
                    int close = raw.IndexOf('>', i + 1);
                    int reopen = raw.IndexOf('<', i + 1);
                    // Any "<...>" with no whitespace right after the "<" is removed as a tag, even
                    // a name TMP does not know; TMP shows an unrecognised tag as plain text.
                    // Example: "a<foo>b" leaves only "a" and "b" here.
                    if (close > i + 1 && (reopen < 0 || reopen > close) && !char.IsWhiteSpace(raw[i + 1])) { i = close; continue; }
                }
                result.Add(new TMP_CharacterInfo { character = c, index = i });
            }
            return result;
        }

        // Sets lineNumber on each character; returns the line count.
        private int LayOut(List<TMP_CharacterInfo> chars, float width)
        {
            float glyph = Math.Max(0.001f, m_fontSize * CharWidth);
            int perLine = width > 0f ? Math.Max(1, (int)Math.Floor(width / glyph)) : int.MaxValue;
            int line = 0, column = 0;
            for (int i = 0; i < chars.Count; i++)
            {
                var c = chars[i];
                if (c.character != '\n' && column >= perLine) { line++; column = 0; }
                c.lineNumber = line;
                chars[i] = c;
                if (c.character == '\n') { line++; column = 0; } else column++;
            }
            return chars.Count == 0 ? 0 : chars[chars.Count - 1].character == '\n' ? line : line + 1;
        }

        private void Parse()
        {
            m_parsed = true;
            havePropertiesChanged = false;
            var info = m_textInfo ??= new TMP_TextInfo(this);
            var chars = Visible();
            var r = rectTransform.rect;

            bool byLines = r.width > 0f && r.height > 0f;
            int linesPerPage = byLines ? Math.Max(1, (int)Math.Floor(r.height / Math.Max(0.001f, m_fontSize * LineHeight))) : 0;
            var pages = new List<TMP_PageInfo>();
            for (int i = 0; i < chars.Count; i++)
            {
                var c = chars[i];
                c.pageNumber = m_overflowMode != TextOverflowModes.Page ? 0 : byLines ? c.lineNumber / linesPerPage : i / CharactersPerPage;
                chars[i] = c;
                while (pages.Count <= c.pageNumber) pages.Add(new TMP_PageInfo { lastCharacterIndex = i });
                var page = pages[c.pageNumber];
                page.lastCharacterIndex = i;
                pages[c.pageNumber] = page;
            }
            if (pages.Count == 0) pages.Add(new TMP_PageInfo { lastCharacterIndex = -1 });

            info.characterCount = chars.Count;
            info.characterInfo = chars.ToArray();
            info.pageCount = pages.Count;
            info.pageInfo = pages.ToArray();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
