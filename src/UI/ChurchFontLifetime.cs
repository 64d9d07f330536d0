/*
 * Creates one persistent object before the first scene loads. It flags the theme, its fonts and
 * the TMP font assets with their materials and atlas textures so that unused-asset unloading skips
 * them, and it fills dynamic atlases with a fixed glyph set. Scene loads, scene unloads and
 * texture rebuilds of the theme fonts all call Schedule, which restarts a single coroutine, so a
 * burst of events leads to one refresh. That refresh waits two frames, prepares every scene text's
 * font, restores missing shared materials and forces rebuilds. A separate static class restyles
 * each newly loaded scene and points every TextMesh at the theme font.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace _Project.Develop.Runtime.UI
{
    // Keeps the dynamic TMP atlas and its generated material independent from
    // scene transitions.
    public sealed class ChurchFontLifetime : MonoBehaviour
    {
        [SerializeField] private ChurchUITheme _theme;
        private Coroutine _refresh;
        /// <summary>
        /// Latin and Cyrillic letters, digits, space and punctuation added to dynamic atlases up
        /// front, so common text does not trigger atlas growth while it is shown.
        /// </summary>
        private const string Glyphs = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя $№+/—–-.,:;!?()«»•%";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Create()
        {
            var owner = new GameObject("Shared church font resources");
            DontDestroyOnLoad(owner);
            owner.AddComponent<ChurchFontLifetime>();
        }

        private void Awake()
        {
            // The theme must exist here; every later step dereferences it.
            _theme = ChurchUITheme.Current;
            Keep(_theme);
            Keep(_theme.BodyFont);
            Keep(_theme.HeadingFont);
            Prepare(_theme.BodyTMP);
            Prepare(_theme.HeadingTMP);
            SceneManager.sceneLoaded += OnLoaded;
            SceneManager.sceneUnloaded += OnUnloaded;
            Font.textureRebuilt += OnTextureRebuilt;
            Schedule();
        }

        private static void Keep(Object asset)
        {
            // The flag is OR-ed in so existing hide flags stay, and null assets are ignored.
            if (asset != null) asset.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }

        private static void Prepare(TMP_FontAsset font)
        {
            if (font == null) return;
            Keep(font);
            Keep(font.sourceFontFile);
            Keep(font.material);
            // Static atlases cannot take new characters, so only non-static ones are filled.
            if (font.atlasPopulationMode != AtlasPopulationMode.Static)
                font.TryAddCharacters(Glyphs, out _);
            // Atlas textures are kept after filling, so textures created while adding characters
            // are covered too.
            foreach (Texture2D atlas in font.atlasTextures) Keep(atlas);
        }

        private void OnLoaded(Scene scene, LoadSceneMode mode) => Schedule();
        private void OnUnloaded(Scene scene) => Schedule();

        private void OnTextureRebuilt(Font font)
        {
            if (font == _theme.BodyFont || font == _theme.HeadingFont) Schedule();
        }

        private void Schedule()
        {
            // Stopping the pending run means only the latest request survives a burst of events.
            if (_refresh != null) StopCoroutine(_refresh);
            _refresh = StartCoroutine(RefreshNextFrame());
        }

        private IEnumerator RefreshNextFrame()
        {
            // Two empty yields put the refresh two frames after the last scheduling event.
            yield return null;
            yield return null;

            Prepare(_theme.BodyTMP);
            Prepare(_theme.HeadingTMP);

            // This search also returns assets and prefab contents; the scene validity check skips
            // them and keeps only objects in loaded scenes.
            TMP_Text[] texts = Resources.FindObjectsOfTypeAll<TMP_Text>();
            foreach (TMP_Text text in texts)
            {
                if (text.gameObject.scene.IsValid() == false || text.font == null) continue;
                // Restore only missing runtime materials, never valid UI shading.
                Prepare(text.font);
                if (text.fontSharedMaterial == null || text.fontSharedMaterial.mainTexture == null)
                    text.fontSharedMaterial = text.font.material;
                // Marks the text dirty and rebuilds its mesh now, so it picks up the current atlas
                // and material this frame.
                text.havePropertiesChanged = true;
                text.SetAllDirty();
                text.ForceMeshUpdate(true);
            }

            foreach (TextMesh mesh in Resources.FindObjectsOfTypeAll<TextMesh>())
            {
                if (mesh.gameObject.scene.IsValid() && mesh.font != null &&
                    mesh.TryGetComponent(out Renderer renderer))
                {
                    // Unlike TMP texts, every TextMesh renderer gets its font's material, whatever
                    // it had.
                    renderer.sharedMaterial = mesh.font.material;
                }
            }

            Canvas.ForceUpdateCanvases();
            // Clearing the handle keeps Schedule from stopping a finished coroutine.
            _refresh = null;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnLoaded;
            SceneManager.sceneUnloaded -= OnUnloaded;
            Font.textureRebuilt -= OnTextureRebuilt;
        }
    }

    internal static class ChurchUISceneFonts
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // Removing before adding leaves a single subscription even if Initialize runs more
            // than once.
            SceneManager.sceneLoaded -= OnLoaded;
            SceneManager.sceneLoaded += OnLoaded;
        }

        private static void OnLoaded(Scene scene, LoadSceneMode mode)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                ChurchUITheme.StyleText(root.transform);
                // The true argument includes inactive objects, so hidden TextMeshes are switched
                // to the theme font as well.
                foreach (TextMesh mesh in root.GetComponentsInChildren<TextMesh>(true))
                {
                    mesh.font = ChurchUITheme.Font;
                    if (mesh.TryGetComponent(out MeshRenderer renderer))
                        renderer.sharedMaterial = mesh.font.material;
                }
            }
        }
    }
}
