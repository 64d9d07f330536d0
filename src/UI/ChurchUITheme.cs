/*
 * Builds and restyles uGUI and TextMeshPro elements in one visual theme, and creates the settings,
 * confirm and test popup presenters. ChurchUITheme is a ScriptableObject loaded lazily from
 * Resources. Its static helpers share that one cached instance for fonts and a 1-based sprite
 * list. Rect is the base builder that Art, Label and Action call, and Action passes the finished
 * button to Button for styling. StyleText re-themes an existing hierarchy afterwards.
 * ProjectPresentersFactory resolves each presenter's dependencies from the DI container on every
 * call and looks up localized popup text from the "UI" table.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace _Project.Develop.Runtime.UI
{
    public sealed class ChurchUITheme : ScriptableObject
    {
        public Font BodyFont, HeadingFont;
        public TMP_FontAsset BodyTMP, HeadingTMP, ReadableTMP;
        public Sprite[] Sprites;
        static ChurchUITheme _current;
        /// <summary>
        /// Falls back to BodyTMP when no ReadableTMP is assigned, so callers always get some body
        /// face.
        /// </summary>
        public static TMP_FontAsset Readable => Current.ReadableTMP != null ? Current.ReadableTMP : Current.BodyTMP;
        /// <summary>
        /// Caches the asset after the first successful load. If the load returns null, the next
        /// access tries again, and every property that reads Current throws because it dereferences
        /// null.
        /// </summary>
        public static ChurchUITheme Current => _current != null ? _current : (_current = Resources.Load<ChurchUITheme>("UI/ChurchUITheme"));
        public static Font Font => Current.BodyFont;
        public static Color Ink => new Color32(57, 33, 51, 255);
        public static Color Cream => new Color32(255, 229, 190, 255);
        public static Color Plum => new Color32(47, 29, 47, 255);
        public static Color Gold => new Color32(255, 198, 89, 255);
        public static Color Dim => new Color32(25, 13, 28, 210);
        /// <summary>
        /// Sprite numbers are 1-based: Sprite(1) returns Sprites[0]. Zero, negative numbers and
        /// numbers past the array length throw IndexOutOfRangeException.
        /// </summary>
        public static Sprite Sprite(int number) => Current.Sprites[number - 1];

        public static RectTransform Rect(
            Transform parent,
            string name,
            Vector2 size,
            Vector2 position)
        {
            var result = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            // Passing false keeps the new object's local values instead of preserving its world
            // position under the new parent.
            result.SetParent(parent, false);
            result.gameObject.layer = 5;
            // Centre anchors and pivot make position an offset from the parent's centre and size
            // an absolute size in parent units.
            result.anchorMin = result.anchorMax = result.pivot = Vector2.one * 0.5f;
            result.sizeDelta = size;
            result.anchoredPosition = position;
            return result;
        }

        public static void Surface(Image image, int sprite = 40, bool sliced = true)
        {
            image.sprite = Sprite(sprite);
            image.color = Color.white;
            // Sliced suits stretchable panels. Simple with preserveAspect keeps standalone art
            // from being distorted when its rect has a different shape.
            image.type = sliced ? Image.Type.Sliced : Image.Type.Simple;
            image.preserveAspect = !sliced;
        }

        public static Image Art(Transform parent, string name, int sprite, Vector2 size, Vector2 position)
        {
            var image = Rect(parent, name, size, position).gameObject.AddComponent<Image>();
            Surface(image, sprite, false);
            // Decorative art is excluded from raycasts so it does not swallow clicks meant for
            // controls underneath.
            image.raycastTarget = false;
            return image;
        }

        public static void Button(Button button, bool primary = false)
        {
            // Prefers the existing target graphic when it is an Image, otherwise the Image on the
            // same object. A button with neither is left completely untouched.
            var image = button.targetGraphic as Image ?? button.GetComponent<Image>();
            if (image == null) return;
            button.targetGraphic = image;
            image.raycastTarget = true;
            Surface(image, ChurchSprite.ButtonNormal);
            // Clears any override so the themed sprite set by Surface is what actually renders.
            image.overrideSprite = null;
            button.transition = Selectable.Transition.ColorTint;
            var colors = ColorBlock.defaultColorBlock;
            colors.normalColor = Color.white;
            // The highlight tint uses components above 1, so hovering brightens the sprite instead
            // of only darkening it.
            colors.highlightedColor = new Color(1.12f, 1.08f, 1.00f);
            colors.selectedColor = Color.white;
            colors.pressedColor = new Color(0.76f, 0.66f, 0.73f);
            colors.disabledColor = new Color(0.65f, 0.56f, 0.64f, 0.65f);
            colors.fadeDuration = 0.12f;
            button.colors = colors;
            // Passing true includes inactive children, so captions that are hidden now are themed
            // for when they appear.
            foreach (var text in button.GetComponentsInChildren<Text>(true))
            {
                text.font = Current.HeadingFont;
                text.fontStyle = primary ? FontStyle.Bold : FontStyle.Normal;
                text.color = Ink;
            }
            foreach (var text in button.GetComponentsInChildren<TMP_Text>(true))
            {
                text.font = Current.HeadingTMP;
                text.fontStyle = primary ? FontStyles.Bold : FontStyles.Normal;
                text.color = Ink;
            }
            var feedback = button.GetComponent<ButtonHoverFeedback>();
            // Reuses an existing feedback component, so styling the same button twice (Action,
            // then StyleText) does not stack components.
            if (feedback == null)
                feedback = button.gameObject.AddComponent<ButtonHoverFeedback>();
            feedback.Configure();
        }

        public static TextMeshProUGUI Label(
            Transform parent,
            string name,
            string caption,
            int size,
            Vector2 dimensions,
            Vector2 position,
            bool heading = false,
            bool anchorTopLeft = false)
        {
            var text = Rect(parent, name, dimensions, position)
                .gameObject.AddComponent<TextMeshProUGUI>();
            // Anchors and pivot move after Rect set anchoredPosition, so the same position value
            // is now measured from the parent's top-left corner.
            if (anchorTopLeft)
                text.rectTransform.anchorMin = text.rectTransform.anchorMax = text.rectTransform.pivot = new Vector2(0f, 1f);
            text.font = heading ? Current.HeadingTMP : Current.BodyTMP;
            text.fontSize = size;
            text.color = Ink;
            text.text = caption;
            text.alignment = TextAlignmentOptions.Center;
            text.raycastTarget = false;
            text.richText = true;
            return text;
        }

        public static Button Action(
            Transform parent,
            string caption,
            Vector2 size,
            Vector2 position,
            bool primary = false)
        {
            var rect = Rect(parent, caption, size, position);
            var image = rect.gameObject.AddComponent<Image>();
            var button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            // The caption is inset from the button, e.g. a 300×80 button gets a 260×74 caption
            // box. It is added before Button runs so that styling picks it up.
            Label(rect, "Caption", caption, 27, size - new Vector2(40f, 6f), Vector2.zero, true);
            Button(button, primary);
            return button;
        }

        /// <summary>
        /// Wraps an existing text in a new panel that takes over the text's parent, size, position,
        /// anchors, pivot and sibling index, so layout and draw order stay as they were. The text
        /// then stretches inside the panel.
        /// </summary>
        public static GameObject Paper(TMP_Text text, string title, int sprite = 40)
        {
            var existing = text.rectTransform;
            var panel = Rect(
                existing.parent,
                title,
                existing.sizeDelta,
                existing.anchoredPosition);
            panel.anchorMin = existing.anchorMin;
            panel.anchorMax = existing.anchorMax;
            panel.pivot = existing.pivot;
            // Taking the text's sibling index puts the panel exactly where the text was drawn,
            // before the text is moved inside it.
            panel.SetSiblingIndex(existing.GetSiblingIndex());
            var image = panel.gameObject.AddComponent<Image>();
            Surface(image, sprite);
            image.raycastTarget = false;
            existing.SetParent(panel, false);
            existing.anchorMin = Vector2.zero;
            existing.anchorMax = Vector2.one;
            // Short panels get a thin vertical inset: a panel 80 high keeps 5 units top and
            // bottom, one 200 high keeps 32. Horizontal padding is always 32.
            float inset = panel.sizeDelta.y < 100f ? 5 : 32;
            existing.offsetMin = new Vector2(32, inset);
            existing.offsetMax = new Vector2(-32, -inset);
            text.color = Ink;
            text.font = Current.BodyTMP;
            // The drop shadow is switched off because the text now sits on the panel surface.
            if (text.TryGetComponent<Shadow>(out var shadow)) shadow.enabled = false;
            return panel.gameObject;
        }

        /// <summary>
        /// Buttons are styled first, so their TMP captions already carry HeadingTMP when the text
        /// loop reaches them and are left alone.
        /// </summary>
        public static void StyleText(Transform root)
        {
            foreach (var button in root.GetComponentsInChildren<Button>(true)) Button(button);
            foreach (var text in root.GetComponentsInChildren<TMP_Text>(true))
            {
                // Text anywhere under a QuotaBoard keeps its own fonts.
                if (text.GetComponentInParent<Gameplay.QuotaBoard>() != null) continue;
                bool heading = text.name.Contains("Title")
                    || text.GetComponentInParent<Button>() != null;
                // Only text using a non-theme font is replaced, so Readable, heading and body
                // choices made elsewhere survive. A replaced font also has its style reset to
                // Normal.
                if (text.font != Current.HeadingTMP && text.font != Current.BodyTMP
                    && text.font != Readable)
                {
                    text.font = heading ? Current.HeadingTMP : Current.BodyTMP;
                    text.fontStyle = FontStyles.Normal;
                }
            }
            foreach (var text in root.GetComponentsInChildren<Text>(true))
                if (text.font != Current.HeadingFont && text.font != Font) text.font = Font;
        }
    }
    public class ProjectPresentersFactory
    {
        private readonly Infrastructure.DI.DIContainer _container;

        public ProjectPresentersFactory(Infrastructure.DI.DIContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Each create method resolves fresh dependencies from the container and builds a new
        /// presenter around the given view.
        /// </summary>
        public Core.Popup.TestPopup.TestPopupPresenter CreateTestPopupPresenter(Core.Popup.TestPopup.TestPopupView view)
        {
            return new Core.Popup.TestPopup.TestPopupPresenter(view, _container.Resolve<Utilities.CoroutinesManagement.ICoroutinesPerformer>());
        }

        public Confirm.ConfirmPopupPresenter CreateConfirmPopupPresenter(Confirm.ConfirmPopupView view, string titleKey, string messageKey, System.Action confirmed)
        {
            // Uses the shared "Common.Confirm" and "Common.Cancel" keys for the button captions.
            return CreateConfirmPopupPresenter(view, titleKey, messageKey, "Common.Confirm", "Common.Cancel", confirmed);
        }

        public Confirm.ConfirmPopupPresenter CreateConfirmPopupPresenter(Confirm.ConfirmPopupView view, string titleKey, string messageKey, string confirmKey, string cancelKey, System.Action confirmed)
        {
            // All four strings are resolved once, when the presenter is created, and passed to
            // Configure as plain text.
            string title = GetUIText(titleKey);
            string message = GetUIText(messageKey);
            string confirm = GetUIText(confirmKey);
            string cancel = GetUIText(cancelKey);
            var presenter = new Confirm.ConfirmPopupPresenter(
                _container.Resolve<Utilities.CoroutinesManagement.ICoroutinesPerformer>(),
                view,
                _container.Resolve<Utilities.Input.Common.ICommonInput>());
            presenter.Configure(title, message, confirm, cancel, confirmed);
            return presenter;
        }

        public Settings.SettingsPopupPresenter CreateSettingsPopupPresenter(Settings.SettingsPopupView view)
        {
            return new Settings.SettingsPopupPresenter(
                _container.Resolve<Utilities.CoroutinesManagement.ICoroutinesPerformer>(),
                view,
                _container.Resolve<Utilities.Settings.SettingsService>(),
                _container.Resolve<Utilities.DataManagement.DataProviders.SettingsDataProvider>(),
                _container.Resolve<Utilities.Input.Common.ICommonInput>());
        }

        private static string GetUIText(string key)
        {
            // Synchronous lookup in the "UI" string table of the localization package's current
            // locale.
            return UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("UI", key);
        }
    }
}
