/*
 * Keeps the church's purchase state for one run and sells church products through the day cycle.
 * It also saves that state as JSON in PlayerPrefs and shows a one-line tutorial task built from
 * recorded facts. Initialize must run first: it sets the static Current, toggles the legacy and
 * expansion scene objects, loads and validates the save, and applies each product's owned state to
 * the scene. Bind then supplies the day cycle, and until it does TryBuy, CreditSermon and
 * Checkpoint all return early or false. ChurchTutorials reads the same save, appends recorded
 * facts to its TutorialFacts list, and completes an objective once its fact is known.
 */
using System; using System.Collections.Generic; using System.Text; using TMPro; using UnityEngine; using UnityEngine.UI; using _Project.Develop.Runtime.Configs.Gameplay.Days; using _Project.Develop.Runtime.Gameplay.Days; using _Project.Develop.Runtime.Gameplay.Guests.Activities; using _Project.Develop.Runtime.UI; using _Project.Features.Objectives.Runtime.Core;
namespace _Project.Develop.Runtime.Gameplay.Development {
/// <summary>Expansion buttons. Legacy mode leaves this system idle.</summary>
[DisallowMultipleComponent]
public sealed class ChurchDevelopment : MonoBehaviour {
    /// <summary>
    /// Initialize reads and Checkpoint writes the whole ChurchRunSave as JSON under this one
    /// PlayerPrefs key.
    /// </summary>
    public const string SaveKey = "GarroLix.ChurchExpansion.v1";
    [SerializeField] bool _useLegacyMode;
    [SerializeField] ChurchProgressionConfig _config;
    /// <summary>
    /// The order of this array sets the order of PendingTutorials and of the per-product tutorial
    /// tasks, and Initialize requires every entry to be non-null with a unique, non-blank Id.
    /// </summary>
    [SerializeField] ChurchUnlock[] _products = Array.Empty<ChurchUnlock>();
    [SerializeField] GameObject[] _legacyOnly = Array.Empty<GameObject>();
    [SerializeField] GameObject[] _expansionOnly = Array.Empty<GameObject>();
    DayCycleController _day;
    public static ChurchDevelopment Current { get; private set; }
    public bool Enabled => !_useLegacyMode;
    public ChurchProgressionConfig Config => _config;
    public ChurchRunSave Save { get; private set; } = new ChurchRunSave();
    public IReadOnlyList<ChurchUnlock> Products => _products;
    public event Action Changed;
    /// <summary>
    /// Recomputed on every read by summing Prestige over owned products and skipping null entries;
    /// for example, owned products worth 10 and 25 give 35.
    /// </summary>
    public int Prestige { get { int value = 0; foreach (var product in _products) if (product != null && Owns(product.Id)) value += product.Prestige; return value; } }
    public ChurchProgressionConfig.PrestigeLevel Level => _config.GetLevel(Prestige);
    /// <summary>Visitors exist only when a guest activity has been purchased.</summary>
    public bool HasGuestActivity => HasKind(ChurchProductKind.Sermon) || HasKind(ChurchProductKind.Donation) || HasKind(ChurchProductKind.Offering);
    /// <summary>
    /// Guests are admitted only once at least one guest activity is owned and the
    /// ExpansionExplained flag in the save is set.
    /// </summary>
    public bool CanAdmitGuests => HasGuestActivity && Save.ExpansionExplained;
    public void Initialize() {
        // Current is set before the legacy check, so the static reference exists in legacy mode
        // too.
        Current = this;
        // Both object lists are toggled before the early return, so legacy mode still hides the
        // expansion-only objects.
        foreach (var item in _legacyOnly) if (item != null) item.SetActive(!Enabled);
        foreach (var item in _expansionOnly) if (item != null) item.SetActive(Enabled);
        if (!Enabled) return;
        if (_config == null) throw new InvalidOperationException("Assign Church Progression Config.");
        // With no saved key, the default ChurchRunSave stays (Day 1, Budget 0, empty lists); a
        // parse exception only logs a warning and keeps the current Save, and a null result is
        // replaced by a fresh save.
        if (PlayerPrefs.HasKey(SaveKey)) {
            try { Save = JsonUtility.FromJson<ChurchRunSave>(PlayerPrefs.GetString(SaveKey)) ?? new ChurchRunSave(); }
            catch (Exception exception) { Debug.LogWarning("Church save could not be read: " + exception.Message); }
        }
        // Runs on loaded and default data alike, so lists missing from the JSON and negative
        // counters are repaired before any Owns call.
        Save.Validate();
        var ids = new HashSet<string>();
        foreach (var product in _products) {
            // HashSet.Add returns false on a repeated Id, so duplicates throw here; the scene
            // toggles above have already been applied by then.
            if (product == null || string.IsNullOrWhiteSpace(product.Id) || !ids.Add(product.Id)) throw new InvalidOperationException("Church products require unique IDs and valid scene references.");
            // Restores each product's scene state from the save at startup without replaying the
            // purchase.
            product.Apply(Owns(product.Id));
        }
    }
    public void Bind(DayCycleController day) { _day = day; }
    /// <summary>
    /// Sermon income counts only when the day cycle currently allows demanding a donation and
    /// accepts the credit; without Bind it is always false.
    /// </summary>
    public bool CreditSermon(int amount) { return _day != null && _day.CanDemandDonation && _day.TryCreditDispatchedOrder(amount); }
    public bool Owns(string id) { return Save.Purchased.Contains(id); }
    public bool HasKind(ChurchProductKind kind) { foreach (var product in _products) if (product != null && product.Kind == kind && Owns(product.Id)) return true; return false; }
    /// <summary>
    /// The Rest activity is gated by owning a Sermon product; activity types not listed here stay
    /// locked.
    /// </summary>
    public bool IsActivityUnlocked(GuestActivityType type) { switch (type) { case GuestActivityType.Rest: return HasKind(ChurchProductKind.Sermon); case GuestActivityType.Donation: return HasKind(ChurchProductKind.Donation); case GuestActivityType.Offering: return HasKind(ChurchProductKind.Offering); default: return false; } }
    public bool TryBuy(ChurchUnlock product, out string message) {
        message = "Покупка сейчас недоступна.";
        // The product must be this exact instance from _products (a reference search), and
        // shopping must be open in the day cycle.
        if (!Enabled || _day == null || !_day.CanShop || product == null || Array.IndexOf(_products, product) < 0) return false;
        if (Owns(product.Id)) { message = "Уже куплено."; return false; }
        // The prerequisite is checked only when RequiresId is non-empty.
        if (!string.IsNullOrEmpty(product.RequiresId) && !Owns(product.RequiresId)) { message = "Сначала купите основную активность."; return false; }
        // Money is spent before the id is recorded, so a failed payment leaves the save untouched.
        if (!_day.TrySpendShopMoney(product.ShopPrice)) { message = "Не хватает денег."; return false; }
        Save.Purchased.Add(product.Id);
        product.Apply(true);
        // Record does nothing when no tutorial instance exists or the fact is already known.
        if (product.IsGuestActivity) ChurchTutorials.Record("purchase_activity");
        message = string.Concat(product.Title, ": установлено!");
        if (product.IsGuestActivity) message += " Утром ответьте на звонок.";
        // Listeners hear Changed before Checkpoint, and Checkpoint may skip writing if the day is
        // not in the Preparation phase.
        Changed?.Invoke();
        Checkpoint();
        return true;
    }
    /// <summary>
    /// Lists owned guest activities whose Id is not yet in Explained, in _products order;
    /// ChurchTutorials treats a non-empty result as an unanswered call.
    /// </summary>
    public List<ChurchUnlock> PendingTutorials() {
        var result = new List<ChurchUnlock>();
        foreach (var product in _products)
            if (product != null && product.IsGuestActivity && Owns(product.Id) && !Save.Explained.Contains(product.Id))
                result.Add(product);
        return result;
    }
    public void Checkpoint() {
        // Writes only in the Preparation phase and outside a transition, so a half-finished day is never
        // saved.
        if (!Enabled || _day == null || _day.Phase != DayPhase.Preparation || _day.IsTransitioning) return;
        // Day, budget and failed quotas are copied from the day cycle at save time, while the
        // lists and flags keep whatever was changed in memory.
        Save.Day = _day.DayNumber; Save.Budget = _day.ChurchBudget; Save.FailedQuotas = _day.FailedQuotas;
        PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(Save));
        // PlayerPrefs.Save writes the preferences to disk now instead of waiting for the
        // application to quit.
        PlayerPrefs.Save();
    }
    /// <summary>
    /// The static reference is cleared only when it still points at this instance, so a newer
    /// instance stays registered.
    /// </summary>
    void OnDestroy() { if (Current == this) Current = null; }
}
/// <summary>
/// Serialized by JsonUtility, so only these public fields are stored; Purchased and Explained hold
/// product Ids, and TutorialFacts holds fact strings.
/// </summary>
[Serializable] public sealed class ChurchRunSave {
    public int Version = 1;
    public int Day = 1;
    public int Budget;
    public int FailedQuotas;
    public bool IntroExplained;
    public List<string> Purchased = new List<string>();
    public List<string> Explained = new List<string>();
    public List<string> TutorialFacts = new List<string>();
    public bool MetKorneev;
    public bool ExpansionExplained;
    public bool QuotaWarningPending;
    public int LastMissedQuotaDay;
    /// <summary>
    /// Clamps out-of-range values, for example Day 0 becomes 1 and Budget -5 becomes 0, and
    /// replaces null lists with empty ones.
    /// </summary>
    public void Validate() { Day = Mathf.Clamp(Day, 1, int.MaxValue - 1); Budget = Mathf.Max(0, Budget); FailedQuotas = Mathf.Max(0, FailedQuotas); if (Purchased == null) Purchased = new List<string>(); if (Explained == null) Explained = new List<string>(); if (TutorialFacts == null) TutorialFacts = new List<string>(); }
}
/// <summary>Small checklist that shows the first unfinished task.</summary>
public sealed class ChurchTutorials : MonoBehaviour {
    /// <summary>
    /// Each active FactCondition subscribes here and re-checks whenever Record adds a new fact.
    /// </summary>
    event Action FactsChanged;
    ChurchDevelopment _development;
    TextMeshProUGUI _label;
    GameObject _paper;
    readonly List<Objective> _objectives = new List<Objective>();
    /// <summary>
    /// An in-memory copy of Save.TutorialFacts: filled in Initialize, then extended by Record.
    /// </summary>
    readonly HashSet<string> _facts = new HashSet<string>();
    /// <summary>
    /// Lets the static Record reach the live instance; it is cleared in OnDestroy.
    /// </summary>
    static ChurchTutorials _current;
    /// <summary>
    /// The next unscaled time at which Update may redraw, which throttles redraws to once per
    /// second.
    /// </summary>
    float _nextRefresh;
    /// <summary>
    /// The save day the objective list was built for; when it differs, the list is rebuilt.
    /// </summary>
    int _shownDay;

    /// <summary>
    /// Builds a dark panel anchored top-right with the label nested inside it, 20 by 18 units in
    /// from the edges, then builds the objective list.
    /// </summary>
    public void Initialize(ChurchDevelopment development, Transform layer) {
        _development = development;
        _current = this;
        foreach (var fact in development.Save.TutorialFacts) _facts.Add(fact);
        var holder = new GameObject("Church tutorial tasks", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Shadow));
        holder.transform.SetParent(layer, false);
        var rect = (RectTransform)holder.transform;
        rect.anchorMin = rect.anchorMax = new Vector2(1, 1); rect.pivot = new Vector2(1, 1);
        rect.anchoredPosition = new Vector2(-24, -24); rect.sizeDelta = new Vector2(430, 390);
        _label = holder.GetComponent<TextMeshProUGUI>(); _label.font = ChurchUITheme.Current.HeadingTMP;
        _label.fontSize = 22; _label.alignment = TextAlignmentOptions.TopLeft;
        _label.color = new Color32(245, 229, 184, 255); _label.raycastTarget = false;
        holder.GetComponent<Shadow>().effectDistance = new Vector2(1.5f, -1.5f);
        _paper = new GameObject("Task background", typeof(RectTransform), typeof(Image));
        var paperRect = (RectTransform)_paper.transform;
        paperRect.SetParent(layer, false);
        paperRect.anchorMin = paperRect.anchorMax = new Vector2(1, 1); paperRect.pivot = new Vector2(1, 1);
        paperRect.anchoredPosition = new Vector2(-24, -24); paperRect.sizeDelta = new Vector2(430, 180);
        _paper.GetComponent<Image>().color = new Color(0, 0, 0, 0.55f); _paper.GetComponent<Image>().raycastTarget = false;
        // The panel takes the label's sibling index so it sits beneath the label, and the label
        // then becomes the panel's child.
        paperRect.SetSiblingIndex(holder.transform.GetSiblingIndex());
        rect.SetParent(paperRect, false); rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
        rect.offsetMin = new Vector2(20, 18); rect.offsetMax = new Vector2(-20, -18);
        RefreshLessons();
    }
    /// <summary>
    /// Duplicate facts are ignored through HashSet.Add; a new fact goes into the save list (written
    /// on the next Checkpoint), re-checks every objective and redraws the text.
    /// </summary>
    public static void Record(string fact) { if (_current == null || !_current._facts.Add(fact)) return; _current._development.Save.TutorialFacts.Add(fact); _current.FactsChanged?.Invoke(); _current.RefreshText(); }
    /// <summary>
    /// Deactivates and drops the old objectives, then rebuilds them from save flags: the base tasks
    /// after the intro, the door task after the expansion, and per-product tasks for each explained
    /// product.
    /// </summary>
    public void RefreshLessons() {
        _shownDay = _development.Save.Day;
        foreach (var objective in _objectives) objective.Deactivate();
        _objectives.Clear();
        if (_development.Save.IntroExplained) {
            Add("start", "Начать службу", "shift"); Add("power", "Запустить пневмопочту", "power"); Add("mail", "Поставить свечу", "dispatch");
            // From day 8 onward the quota task is left out.
            if (_development.Save.Day <= 7) Add("quota", "Оплатить \"Добровольное\" пожертвование", "quota");
            Add("expand", "Приобрести вктивность для гостей", "purchase_activity");
        }
        if (_development.Save.ExpansionExplained) Add("open", "Открыть двери церкви", "doors");
        foreach (var product in _development.Products)
            if (product != null && _development.Save.Explained.Contains(product.Id))
                switch (product.Kind) {
                    case ChurchProductKind.Sermon: Add("sermon", "Дождаться слушателя и прочитать проповедь", "sermon"); break;
                    case ChurchProductKind.Offering: Add("offering_take", "Забрать подношение со стола", "offering_taken"); Add("offering_open", "Распоковать подношение", "offering_opened"); Add("offering_sell", "Отдать подношению трубе", "offering_sold"); break;
                    case ChurchProductKind.Donation: Add("donation", "Ждем", "donation"); break;
                }
        // Records the purchase fact for any guest activity already owned, for example one loaded
        // from a save without the fact; a repeat is ignored.
        if (_development.HasGuestActivity) Record("purchase_activity");
        RefreshText();
    }
    /// <summary>
    /// Uses unscaled time, so the once-per-second refresh keeps running when timeScale is 0.
    /// </summary>
    void Update() { if (_development == null || Time.unscaledTime < _nextRefresh) return; _nextRefresh = Time.unscaledTime + 1; if (_shownDay != _development.Save.Day) RefreshLessons(); else RefreshText(); }
    /// <summary>
    /// Each objective gets a single FactCondition; Activate checks it at once, so a fact that is
    /// already known completes the objective immediately.
    /// </summary>
    void Add(string id, string description, string fact) { var objective = new Objective(id, description, new[] { new FactCondition(this, description, fact) }); _objectives.Add(objective); objective.Activate(); }
    void RefreshText() {
        if (_label == null) return;
        var text = new StringBuilder("Текущая задача: \n\n");
        var shown = 0;
        // A pending quota warning, an unexplained intro or any pending product tutorial shows the
        // call task in place of every objective.
        if (_development.Save.QuotaWarningPending || !_development.Save.IntroExplained || _development.PendingTutorials().Count > 0) { text.Append("Ответить на звонок"); shown++; }
        // Only the first incomplete objective is shown, and nothing from the list is shown after
        // the call task.
        foreach (var objective in _objectives) { if (shown > 0) break; if (!objective.IsCompleted) { text.Append(objective.Description); shown++; } }
        _label.text = shown == 0 ? string.Empty : text.ToString();
        // The panel height is the label's preferred height plus 38, clamped to 140..300; for
        // example, 60 gives 140 and 200 gives 238.
        if (_paper != null) ((RectTransform)_paper.transform).sizeDelta = new Vector2(430, Mathf.Clamp(_label.preferredHeight + 38, 140, 300));
        if (_paper != null) _paper.SetActive(shown > 0);
    }
    /// <summary>
    /// Completes when its fact string is in the owner's fact set; Activate subscribes to
    /// FactsChanged and Deactivate unsubscribes.
    /// </summary>
    sealed class FactCondition : ObjectiveCondition {
        readonly ChurchTutorials _owner;
        readonly string _fact;
        public FactCondition(ChurchTutorials owner, string description, string fact) : base(description) { _owner = owner; _fact = fact; }
        public override void Activate() { _owner.FactsChanged += Check; Check(); }
        public override void Deactivate() { _owner.FactsChanged -= Check; }
        void Check() { if (_owner._facts.Contains(_fact)) Complete(); }
    }
    /// <summary>
    /// Deactivating unsubscribes the conditions from FactsChanged, and destroying the panel also
    /// removes the label nested in it.
    /// </summary>
    void OnDestroy() { foreach (var objective in _objectives) objective.Deactivate(); if (_paper != null) Destroy(_paper); if (_current == this) _current = null; }
}
}
