/*
 * Builds a hidden full-screen overlay with art and a day caption once in Initialize. Show raises
 * the overlay to the front, sets the caption and loads the "DayTransition" scene additively if the
 * build contains it. It then waits two real-time seconds and unloads that scene again. The overlay
 * stays visible after Show returns, until Hide is called.
 */
using System.Threading; using System.Threading.Tasks; using TMPro; using UnityEngine; using UnityEngine.SceneManagement; using UnityEngine.UI; using _Project.Develop.Runtime.UI;
namespace _Project.Develop.Runtime.Gameplay.Development {
/// <summary>Full-screen overlay announcing the new day.</summary>
public sealed class DayTransitionView : MonoBehaviour {
    GameObject _overlay;
    TextMeshProUGUI _label;

    public void Initialize(Transform layer) {
        _overlay = new GameObject("Day transition overlay", typeof(RectTransform), typeof(Image));
        _overlay.transform.SetParent(layer, false);
        var rect = (RectTransform)_overlay.transform; rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
        _overlay.GetComponent<Image>().color = ChurchUITheme.Plum;
        ChurchUITheme.Art(rect, "Знак Ждуна", 30, new Vector2(320, 320), new Vector2(0, 180));
        ChurchUITheme.Art(rect, "Золотой разделитель", 45, new Vector2(520, 60), new Vector2(0, -190));
        var text = new GameObject("Day number", typeof(RectTransform), typeof(TextMeshProUGUI));
        text.transform.SetParent(rect, false);
        var textRect = (RectTransform)text.transform; textRect.anchorMin = Vector2.zero; textRect.anchorMax = Vector2.one; textRect.offsetMin = textRect.offsetMax = Vector2.zero;
        _label = text.GetComponent<TextMeshProUGUI>();
        _label.font = ChurchUITheme.Current.BodyTMP;
        _label.fontSize = 64;
        _label.alignment = TextAlignmentOptions.Center;
        _label.font = ChurchUITheme.Current.HeadingTMP;
        // Re-anchors the label to the centre at a fixed 1000 by 190 size, replacing the
        // full-stretch anchors set a few lines above.
        textRect.anchorMin = textRect.anchorMax = new Vector2(.5f, .5f); textRect.sizeDelta = new Vector2(1000, 190);
        textRect.anchoredPosition = new Vector2(0, -90); _label.color = new Color32(245, 229, 184, 255);
        _overlay.SetActive(false);
    }
    public async Task Show(int day, CancellationToken token) {
        // Moving the overlay to the last sibling draws it above any UI added to the layer after
        // Initialize.
        _overlay.transform.SetAsLastSibling();
        _label.text = "День " + day + "\n<size=24>Ждун дождался нового утра</size>";
        _overlay.SetActive(true);
        var loaded = false;
        // When the scene is not in the build, loading is skipped, and the loaded flag then
        // prevents unloading.
        if (Application.CanStreamedLevelBeLoaded("DayTransition")) {
            var operation = SceneManager.LoadSceneAsync("DayTransition", LoadSceneMode.Additive);
            while (!operation.isDone) await Task.Yield();
            loaded = true;
        }
        // realtimeSinceStartup ignores timeScale, so the two seconds pass even while paused;
        // cancellation throws, yet finally still unloads the scene.
        try { var until = Time.realtimeSinceStartup + 2; while (Time.realtimeSinceStartup < until) { token.ThrowIfCancellationRequested(); await Task.Yield(); } }
        finally { if (loaded && SceneManager.GetSceneByName("DayTransition").isLoaded) { var unload = SceneManager.UnloadSceneAsync("DayTransition"); if (unload != null) while (!unload.isDone) await Task.Yield(); } }
    }
    /// <summary>
    /// Hides the overlay; Show leaves it visible, so the caller calls this once the transition is
    /// over.
    /// </summary>
    public void Hide() { if (_overlay != null) _overlay.SetActive(false); }
    void OnDestroy() { if (_overlay != null) Destroy(_overlay); }
}
}
