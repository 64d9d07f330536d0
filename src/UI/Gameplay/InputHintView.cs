/*
 * Builds and refreshes a bottom-centered row of control hints, each a key icon followed by an
 * action label. Create makes the row object with a horizontal layout that sizes itself to its
 * content, Show rebuilds the children only when the hint list changes, and Icon cuts key sprites
 * out of one texture sheet and caches them across all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public sealed class InputHintView : MonoBehaviour
  {
    /// <summary>
    /// Shared by every instance; holds only sprites that were cut successfully, so unknown keys
    /// load the sheet again on each request.
    /// </summary>
    private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();
    /// <summary>
    /// Keys and texts of the last shown hints, used to skip identical calls.
    /// </summary>
    private string _signature;

    public static InputHintView Create(Transform parent, float bottom = 28f)
    {
      var root = new GameObject("Context controls", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter));
      var rect = (RectTransform)root.transform;
      rect.SetParent(parent, false);
      // Pivot and both anchors sit at bottom center, so bottom is the gap from the parent's lower
      // edge.
      rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
      rect.anchoredPosition = new Vector2(0f, bottom);
      var layout = root.GetComponent<HorizontalLayoutGroup>();
      layout.spacing = 12f;
      layout.childAlignment = TextAnchor.MiddleCenter;
      layout.childControlWidth = layout.childControlHeight = true;
      layout.childForceExpandWidth = layout.childForceExpandHeight = false;
      var fit = root.GetComponent<ContentSizeFitter>();
      // Preferred-size fitting makes the row exactly as wide as its icons and labels plus spacing.
      fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
      return root.AddComponent<InputHintView>();
    }

    public void Show(params (string Key, string Text)[] hints)
    {
      // Show is called every frame by its owner, so comparing this joined string avoids destroying
      // and recreating objects each time.
      var signature = string.Join("|", System.Array.ConvertAll(hints, h => h.Key + h.Text));
      if (_signature == signature) return;
      _signature = signature;
      // Destroy only takes effect later in the frame, so children are deactivated first to keep
      // the layout group from still counting them.
      foreach (Transform child in transform) { child.gameObject.SetActive(false); Object.Destroy(child.gameObject); }
      foreach (var hint in hints)
      {
        var icon = new GameObject(hint.Key, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        icon.transform.SetParent(transform, false);
        var image = icon.GetComponent<Image>();
        image.sprite = Icon(hint.Key);
        image.preserveAspect = true;
        image.raycastTarget = false;
        var layout = icon.GetComponent<LayoutElement>();
        // ESC gets the widest slot and mouse buttons the narrowest; all other keys use 78.
        var width = hint.Key == "ESC" ? 122 : hint.Key == "LMB" || hint.Key == "RMB" ? 62 : 78;
        layout.minWidth = layout.preferredWidth = width;
        layout.minHeight = layout.preferredHeight = 78f;
        // With no sprite for the key, the image is hidden and the key name is shown as a text
        // label instead.
        if (image.sprite == null)
        {
          image.enabled = false;
          var key = ChurchUITheme.Label(icon.transform, "Key", hint.Key, 23, new Vector2(54f, 54f), Vector2.zero, false);
          key.font = ChurchUITheme.Current.HeadingTMP;
          key.color = Color.white;
        }
        var value = new GameObject("Action", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(LayoutElement), typeof(Shadow));
        value.transform.SetParent(transform, false);
        var text = value.GetComponent<TMPro.TextMeshProUGUI>();
        text.font = ChurchUITheme.Current.HeadingTMP;
        text.text = hint.Text;
        text.fontSize = 23f;
        text.color = Color.white;
        text.alignment = TMPro.TextAlignmentOptions.Left;
        text.raycastTarget = false;
        // Width follows the measured text plus a small margin so the layout fits the label.
        value.GetComponent<LayoutElement>().preferredWidth = text.preferredWidth + 10f;
        value.GetComponent<LayoutElement>().preferredHeight = 78f;
      }
    }

    private static Sprite Icon(string key)
    {
      // The sprite != null check also rejects cached sprites that Unity has since destroyed.
      if (Icons.TryGetValue(key, out var sprite) && sprite != null) return sprite;
      var sheet = Resources.Load<Texture2D>("UI/InputKeys2");
      if (sheet == null) return null;
      var letters = new[] { "Q", "W", "E", "A", "S", "D" };
      var index = System.Array.IndexOf(letters, key);
      Rect source;
      // Letter keys use a three-column grid: index % 3 picks the column, and the first three
      // letters use a different row than the last three.
      if (index >= 0) source = new Rect(50 + index % 3 * 332, index < 3 ? 562 : 250, 330, 310);
      else if (key == "LMB" || key == "RMB") source = new Rect(key == "LMB" ? 1040 : 1390, 325, 360, 495);
      else if (key == "ESC") source = new Rect(1205, 8, 505, 275);
      else return null;
      // Source rects are written for a 1764×887 sheet and scaled to the loaded texture; on a sheet
      // half that size, x 50 becomes 25.
      source = new Rect(source.x / 1764f * sheet.width, source.y / 887f * sheet.height,
        source.width / 1764f * sheet.width, source.height / 887f * sheet.height);
      sprite = Sprite.Create(sheet, source, Vector2.one * 0.5f, 100f, 0, SpriteMeshType.FullRect);
      Icons[key] = sprite;
      return sprite;
    }
  }
}
