// Stand-in for TextMesh Pro (assets): TMP_Asset and TMP_FontAsset with a character set instead of a glyph atlas.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    public enum AtlasPopulationMode { Static, Dynamic, DynamicOS }

    public abstract class TMP_Asset : ScriptableObject
    {
        [SerializeField] private Material m_Material;
        // A blank placeholder material when the asset names none.
        public Material material { get => m_Material != null ? m_Material : m_Material = new Material { name = name + " Material" }; set => m_Material = value; }
    }

    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] private AtlasPopulationMode m_AtlasPopulationMode = AtlasPopulationMode.Dynamic;
        [SerializeField] private Font m_SourceFontFile;
        [SerializeField] private Texture2D[] m_AtlasTextures;
        [SerializeField] private string m_Characters = "";
        private HashSet<char> _characters;

        public AtlasPopulationMode atlasPopulationMode { get => m_AtlasPopulationMode; set => m_AtlasPopulationMode = value; }
        public Font sourceFontFile { get => m_SourceFontFile; set => m_SourceFontFile = value; }
        // One blank atlas page when the asset names none.
        public Texture2D[] atlasTextures { get => m_AtlasTextures ??= new[] { new Texture2D() }; set => m_AtlasTextures = value; }

        private HashSet<char> Characters => _characters ??= new HashSet<char>(m_Characters ?? "");

        // Dynamic fonts take every character; a static font only reports the ones it lacks.
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures = false)
        {
            var missing = new StringBuilder();
            foreach (char c in characters ?? "")
            {
                if (Characters.Contains(c)) continue;
                if (m_AtlasPopulationMode == AtlasPopulationMode.Static) { if (missing.ToString().IndexOf(c) < 0) missing.Append(c); }
                else { Characters.Add(c); m_Characters += c; }
            }
            missingCharacters = missing.ToString();
            return missingCharacters.Length == 0;
        }
    }
}
