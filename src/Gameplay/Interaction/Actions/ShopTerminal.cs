/*
 * Runs an in-world shop terminal and the purchase popup it opens. Awake can build a cube visual
 * sized to the BoxCollider. Initialize stores the services and builds one of two popups: a tabbed,
 * scrollable church shop when the day controller exposes a development object, or else a plain
 * list of serialized products that spawn delivery packages. ExecuteAsync opens the popup, pauses
 * the app and frees the cursor, and Close undoes both through the shared _open flag and the saved
 * cursor fields. Initialize must run before any interaction, because the services and the popup
 * are unset until then.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Delivery;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.Utilities.Input.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Awake places and sizes the generated case from this collider's center and size, so the
    /// collider must exist.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class ShopTerminal : MonoBehaviour, IInteractionAction
    {
        /// <summary>
        /// One entry for the simple shop. Price is the base value, but ShopPrice (run through
        /// ChurchUnlock.DiscountedShopPrice) is both the price shown on the button and the amount
        /// Buy charges.
        /// </summary>
        [Serializable]
        private sealed class Product
        {
            public string Name;
            [Min(1)] public int Price = 5;
            public DeliveryBox PackagePrefab;

            public int ShopPrice => ChurchUnlock.DiscountedShopPrice(Price);
        }

        /// <summary>
        /// The row pitch of the church shop list. Row positions, content height and the
        /// scroll-into-view math in Update all use it, so they stay consistent only while they
        /// share this value.
        /// </summary>
        private const float ProductRowHeight = 90f;

        [SerializeField] private Transform _deliveryPoint;
        /// <summary>
        /// Passed to DeliveryDropPoint.TryGetPosition together with the package collider to find
        /// where the parcel spawns above _deliveryPoint.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _deliveryDropHeight = 2f;
        [SerializeField] private Product[] _products = Array.Empty<Product>();
        /// <summary>
        /// When false, Awake builds no visual and the terminal relies on whatever the scene
        /// provides.
        /// </summary>
        [SerializeField] private bool _generateCase = true;

        private DayCycleController _day;
        private ICommonInput _input;
        private AppStateService _appState;
        private ItemFactory _items;
        private GameObject _popup;
        private GameObject _firstButton;
        /// <summary>
        /// One entry per development product, in sorted display order. It stays empty for the
        /// simple popup, so the row loops in ShowMessage, FilterProducts and Update do nothing
        /// there.
        /// </summary>
        private readonly List<(ChurchUnlock Unlock, Button Button, TextMeshProUGUI Label)> _unlockButtons = new();
        /// <summary>
        /// The second text line of each church shop row, keyed by its unlock. ShowMessage rewrites
        /// it with price, prestige and requirement notes.
        /// </summary>
        private readonly Dictionary<ChurchUnlock, TextMeshProUGUI> _rowDetails = new();
        /// <summary>
        /// Unlocks visible under the current tab, in display order. A product's index here is its
        /// row slot, which Update uses to compute scroll offsets.
        /// </summary>
        private readonly List<ChurchUnlock> _visibleProducts = new();
        private readonly List<Button> _categories = new();
        private TextMeshProUGUI _budget;
        private TextMeshProUGUI _message;
        /// <summary>
        /// Cursor state captured when the popup opens and restored by Close.
        /// </summary>
        private CursorLockMode _previousLock;
        private bool _previousCursorVisible;
        /// <summary>
        /// Guards against opening twice and makes clicks and Close calls arriving while the popup
        /// is shut do nothing.
        /// </summary>
        private bool _open;

        private ChurchDevelopment _development;
        private ScrollRect _productScroll;
        private GameObject _closeButton, _lastSelection;
        private TextMeshProUGUI _detailTitle, _detailDescription, _price;
        private Image _detailIcon;
        private Button _buyButton;
        private ChurchUnlock _selectedProduct;
        /// <summary>
        /// Current tab: 0 shows all, 1 guest activities, 2 decorations, 3 everything else.
        /// </summary>
        private int _category;

        /// <summary>
        /// Builds a visual-only cube child matching the collider. Its own collider is disabled
        /// before Destroy because Destroy only takes effect at frame end. The color is set on both
        /// the URP-style _BaseColor and the built-in _Color property through a property block, so
        /// the tint applies under either shader without creating a material instance.
        /// </summary>
        private void Awake()
        {
            if (!_generateCase) return;
            var collider = GetComponent<BoxCollider>();
            var visual = GameObject.CreatePrimitive(PrimitiveType.Cube);
            visual.name = "Terminal case";
            visual.transform.SetParent(transform, false);
            visual.transform.localPosition = collider.center;
            visual.transform.localScale = collider.size;
            if (visual.TryGetComponent(out Collider physicalCollider))
            {
                physicalCollider.enabled = false;
                Destroy(physicalCollider);
            }

            var block = new MaterialPropertyBlock();
            block.SetColor("_BaseColor", new Color32(34, 72, 68, 255));
            block.SetColor("_Color", new Color32(34, 72, 68, 255));
            visual.GetComponent<Renderer>().SetPropertyBlock(block);
        }

        /// <summary>
        /// Whether the day controller has a Development object decides the popup: with one, the
        /// church shop reads products from it; without one, the serialized _products array is used.
        /// </summary>
        public void Initialize(DayCycleController day, ICommonInput input, AppStateService appState,
            ItemFactory items, Transform popupLayer)
        {
            _day = day; _input = input; _appState = appState; _items = items;
            _development = day.Development;
            if (_development != null) CreateExpansionPopup(popupLayer);
            else CreatePopup(popupLayer);
        }

        /// <summary>
        /// Returns an already completed task. Unavailable covers the wrong interactor, a missing or
        /// already open popup, or a non-gameplay state; Rejected covers shop hours. Cursor state is
        /// saved before being overwritten so Close can restore it, and Close is hooked to
        /// CancelPressed so the cancel input also shuts the popup. ShowMessage with an empty string
        /// refreshes the budget and rows, and a starting selection is set for keyboard or gamepad
        /// navigation.
        /// </summary>
        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (context.Interactor is not Hero.Hero || _popup == null || _open ||
                _appState.Current != AppState.Gameplay || _input.CurrentMode != CommonInputMode.Gameplay)
                return Task.FromResult(InteractionResult.Unavailable("Терминал сейчас недоступен."));
            if (!_day.CanShop)
                return Task.FromResult(InteractionResult.Rejected("Заказы доступны до открытия и после закрытия церкви."));

            _previousLock = Cursor.lockState;
            _previousCursorVisible = Cursor.visible;
            _open = true;
            _appState.SetState(AppState.Paused);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            _input.CancelPressed += Close;
            _popup.SetActive(true);
            ShowMessage(string.Empty);
            EventSystem.current?.SetSelectedGameObject(FirstAvailableButton());
            return Task.FromResult(InteractionResult.Success());
        }

        /// <summary>
        /// Validation runs from cheapest to costliest: configuration, budget, package collider,
        /// free drop space, then spawning. The package is created before money is spent. If
        /// TrySpendShopMoney then fails, the fresh package is destroyed, so a failed charge leaves
        /// no free parcel. A factory exception is logged and nothing is charged.
        /// </summary>
        private void Buy(Product product)
        {
            if (!_open || !_day.CanShop) return;
            if (product.PackagePrefab == null || product.Price <= 0 || _deliveryPoint == null)
            {
                ShowMessage("Товар или место доставки не настроены.");
                return;
            }
            if (_day.ChurchBudget < product.ShopPrice) { ShowMessage("Не хватает денег."); return; }
            var packageCollider = product.PackagePrefab.GetComponent<BoxCollider>();
            if (packageCollider == null) { ShowMessage("У посылки не настроен корпус."); return; }
            if (!DeliveryDropPoint.TryGetPosition(_deliveryPoint, packageCollider, _deliveryDropHeight, out var spawn))
            { ShowMessage("Над местом доставки нет свободного места."); return; }

            GameObject package;
            try { package = _items.Create(product.PackagePrefab.gameObject, spawn, _deliveryPoint.rotation); }
            catch (Exception exception)
            { Debug.LogException(exception, this); ShowMessage("Не удалось доставить заказ."); return; }
            if (!_day.TrySpendShopMoney(product.ShopPrice))
            { Destroy(package); ShowMessage("Покупка недоступна."); return; }
            ShowMessage(product.Name + ": посылка у входа.");
            ChurchAudio.PlayCue(ChurchSound.ShopPurchase);
        }

        /// <summary>
        /// Safe to call repeatedly because of _open. App state and cursor are restored only while
        /// the state is still Paused. If something else has changed the state meanwhile, it is left
        /// as found.
        /// </summary>
        private void Close()
        {
            if (!_open) return;
            _open = false;
            _input.CancelPressed -= Close;
            if (_popup != null) _popup.SetActive(false);
            if (_appState.Current != AppState.Paused) return;
            EventSystem.current?.SetSelectedGameObject(null);
            _appState.SetState(AppState.Gameplay);
            Cursor.lockState = _previousLock;
            Cursor.visible = _previousCursorVisible;
        }

        /// <summary>
        /// Closing on disable keeps a disabled terminal from leaving the game paused with a free
        /// cursor.
        /// </summary>
        private void OnDisable() => Close();

        /// <summary>
        /// The popup is parented to the external popup layer rather than this object, so it has to
        /// be destroyed explicitly.
        /// </summary>
        private void OnDestroy() { if (_popup != null) Destroy(_popup); }

        /// <summary>
        /// Acts as the shared refresh for the open UI: budget (plus prestige in the church shop),
        /// message, every row, and the detail pane. Each row is set interactable; ownership and
        /// missing requirements show only in the row text and the buy button. Example: unowned,
        /// price 20, prestige 3, requirement missing gives the price, "+3" prestige, and the
        /// requirement note, separated by dots.
        /// </summary>
        private void ShowMessage(string message)
        {
            _budget.text = $"${_day.ChurchBudget}" +
                (_development != null ? $"  ·  Престиж {_development.Prestige}" : "");
            _message.text = message;
            foreach (var row in _unlockButtons)
            {
                bool owned = _development.Owns(row.Unlock.Id);
                bool available = string.IsNullOrEmpty(row.Unlock.RequiresId) || _development.Owns(row.Unlock.RequiresId);
                row.Button.interactable = true;
                row.Label.text = row.Unlock.Title;
                _rowDetails[row.Unlock].text = (owned ? "Приобретено" : $"${row.Unlock.ShopPrice}")
                    + (row.Unlock.Prestige>0 ? $"   ·   +{row.Unlock.Prestige} к престижу" : "")
                    + (!available && !owned ? "   ·   нужна кафедра" : "");
                ChurchUITheme.Button(row.Button, row.Unlock == _selectedProduct);
                _rowDetails[row.Unlock].font = ChurchUITheme.Current.BodyTMP;
                _rowDetails[row.Unlock].fontStyle = FontStyles.Normal;
            }
            RefreshDetails();
        }

        /// <summary>
        /// Builds the church shop in coordinates centred on a 1320x820 panel. The order matters:
        /// _budget, _message and the detail widgets must all exist before FilterProducts(0) runs,
        /// since it calls ShowMessage and RefreshDetails.
        /// </summary>
        private void CreateExpansionPopup(Transform parent)
        {
                _popup = new GameObject("Church computer shop", typeof(RectTransform), typeof(Image));
                var root = (RectTransform)_popup.transform; root.SetParent(parent, false);
                root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.offsetMin = root.offsetMax = Vector2.zero;
                _popup.GetComponent<Image>().color = ChurchUITheme.Dim;
                var panel = AddRect(root, "Panel", new Vector2(1320, 820), 0);
                ChurchUITheme.Surface(panel.gameObject.AddComponent<Image>());
                var font = ChurchUITheme.Current.BodyTMP;
                AddLabel(panel, ChurchUITheme.Current.HeadingTMP, "Лавка церкви", 43, 330).rectTransform.anchoredPosition=new Vector2(-205,330);
                AddLabel(panel, font, "Служение, убранство и расширение", 22, 285).rectTransform.anchoredPosition=new Vector2(-205,282);
                ChurchUITheme.Art(panel, "Ждун", 30, new Vector2(105, 105), new Vector2(-475, 306));
                _budget = AddLabel(panel, ChurchUITheme.Current.HeadingTMP,"",28,330);_budget.fontStyle=FontStyles.Bold;_budget.rectTransform.anchoredPosition=new Vector2(410,330);_budget.rectTransform.sizeDelta=new Vector2(390,60);
                var tabs = new[]{"Всё","Служение","Убранство","Мебель"};
                // categoryIndex is copied inside the loop so each tab's listener keeps its own
                // index. The four tabs land at x = -444, -148, 148 and 444.
                for(int i=0;i<tabs.Length;i++){int categoryIndex=i;var tab=ChurchUITheme.Action(panel,tabs[i],new Vector2(278,70),new Vector2(-444+i*296,224),i==0);
                    var tabLabel=tab.GetComponentInChildren<TextMeshProUGUI>();tabLabel.fontSize=25;tabLabel.enableAutoSizing=true;tabLabel.fontSizeMin=20;tabLabel.fontSizeMax=25;
                    tab.onClick.AddListener(()=>FilterProducts(categoryIndex));_categories.Add(tab);}

                var list = ChurchUITheme.Rect(panel, "Products", new Vector2(760, 440), new Vector2(-220, -42));
                list.gameObject.AddComponent<Image>().color = new Color32(68, 39, 61, 255);
                list.gameObject.AddComponent<RectMask2D>();
                var scroll = list.gameObject.AddComponent<ScrollRect>(); _productScroll = scroll;
                scroll.movementType = ScrollRect.MovementType.Clamped;
                scroll.horizontal = false;
                scroll.viewport = list;
                scroll.scrollSensitivity = 30;
                // The initial content height is replaced by FilterProducts, which sizes it to the
                // visible rows.
                var content = AddRect(list,"Content",new Vector2(720,_development.Products.Count*ProductRowHeight),0);content.anchorMin=content.anchorMax=content.pivot=new Vector2(.5f,1);content.anchoredPosition=Vector2.zero;scroll.content=content;
                var bar=AddRect(list,"Scrollbar",new Vector2(14,440),0);bar.pivot=bar.anchorMin=bar.anchorMax=new Vector2(1,.5f);bar.anchoredPosition=new Vector2(-4,0);
                ChurchUITheme.Surface(bar.gameObject.AddComponent<Image>(),25);
                var scrollbar=bar.gameObject.AddComponent<Scrollbar>();scrollbar.direction=Scrollbar.Direction.BottomToTop;
                var handle=AddRect(bar,"Handle",Vector2.zero,0);handle.anchorMin=Vector2.zero;handle.anchorMax=Vector2.one;handle.offsetMin=handle.offsetMax=Vector2.zero;
                var handleImage=handle.gameObject.AddComponent<Image>();ChurchUITheme.Surface(handleImage,24);
                scrollbar.handleRect=handle;scrollbar.targetGraphic=handleImage;scroll.verticalScrollbar=scrollbar;

                // The list is copied before sorting so the development's own Products order is
                // left untouched. It is sorted by ShopOrder group, then by ascending ShopPrice
                // within a group.
                var products = new List<ChurchUnlock>(_development.Products);
                products.Sort((a,b)=>{int order=ShopOrder(a.Kind).CompareTo(ShopOrder(b.Kind));return order==0?a.ShopPrice.CompareTo(b.ShopPrice):order;});
                int row=0;
                foreach(var product in products){
                    // Initial slot: row n is centred at -45 - n*90 from the content's top edge.
                    // FilterProducts repacks the visible rows in the same pattern.
                    var button = AddButton(content, font, product.Title, -45 - row++ * ProductRowHeight);
                    var buttonRect=(RectTransform)button.transform;buttonRect.anchorMax=buttonRect.anchorMin=new Vector2(.5f,1);buttonRect.sizeDelta=new Vector2(744,104);
                    var buttonLabel=button.GetComponentInChildren<TextMeshProUGUI>();buttonLabel.rectTransform.sizeDelta=new Vector2(614,34);buttonLabel.rectTransform.anchoredPosition=new Vector2(39,15);buttonLabel.font=ChurchUITheme.Current.HeadingTMP;buttonLabel.fontSize=23;buttonLabel.alignment=TextAlignmentOptions.Left;buttonLabel.enableAutoSizing=true;buttonLabel.fontSizeMin=18;buttonLabel.fontSizeMax=23;
                    var buttonDetail=ChurchUITheme.Label(buttonRect,"Сведения о товаре","",19,new Vector2(614,28),new Vector2(39,-18),false);buttonDetail.font=font;buttonDetail.alignment=TextAlignmentOptions.Left;_rowDetails.Add(product,buttonDetail);
                    ChurchUITheme.Art(buttonRect,"Товар",ProductIcon(product.Kind),new Vector2(58,58),new Vector2(-300,0));
                    _unlockButtons.Add((product, button, buttonLabel));
                    // Clicking only selects the product and refreshes the UI; buying happens
                    // through the separate buy button.
                    button.onClick.AddListener(() => { if (!_open) return; SelectProduct(product); ShowMessage(string.Empty); });
                    if (_firstButton == null) _firstButton = button.gameObject;
                }

                var details = ChurchUITheme.Rect(panel, "Описание товара", new Vector2(380, 440), new Vector2(414, -42));
                ChurchUITheme.Surface(details.gameObject.AddComponent<Image>(), 40);
                _detailIcon = ChurchUITheme.Art(details,"Иконка",39,new Vector2(100,100),new Vector2(0,140));
                _detailTitle = ChurchUITheme.Label(details,"Название","",26,new Vector2(330,64),new Vector2(0,64),true);
                _detailDescription = ChurchUITheme.Label(details,"Описание","",22,new Vector2(310,100),new Vector2(0,-25),false);
                _price = ChurchUITheme.Label(details,"Стоимость","",27,new Vector2(300,34),new Vector2(0,-94),true);
                _buyButton = ChurchUITheme.Action(details,"Купить",new Vector2(290,64),new Vector2(0,-150),true);
                // TryBuy decides success and supplies the message text; the sound cue follows its
                // result.
                _buyButton.onClick.AddListener(() => {
                    if (!_open || _selectedProduct == null) return;
                    bool bought = _development.TryBuy(_selectedProduct, out string result);
                    ShowMessage(result);
                    ChurchAudio.PlayCue(bought ? ChurchSound.ShopPurchase : ChurchSound.UiUnavailable);
                });
                _message=AddLabel(panel,font,"",20,-278);_message.rectTransform.sizeDelta=new Vector2(1000,26);
                var close = AddButton(panel, font, "Назад", -325);
                close.GetComponent<RectTransform>().sizeDelta = new Vector2(330, 64);
                close.onClick.AddListener(Close);_closeButton=close.gameObject;
                // Applies the "all" tab, selects the first product and fills every text before the
                // popup is hidden.
                FilterProducts(0);
                _popup.SetActive(false);
        }

        /// <summary>
        /// Maps a product kind to the sprite index used by ChurchUITheme.Art and Sprite. Kinds not
        /// listed share the default.
        /// </summary>
        private static int ProductIcon(ChurchProductKind kind) =>
            kind switch { ChurchProductKind.Sermon => 39, ChurchProductKind.Donation => 36, ChurchProductKind.Offering => 35,
                ChurchProductKind.CandleTable => 31, ChurchProductKind.Decoration => 34, _ => 33 };

        /// <summary>
        /// Category 3 takes every product that is neither a guest activity nor a decoration, so
        /// each product shows in at least one of tabs 1–3. Visible rows are repacked without gaps.
        /// The content height never drops below the 440 viewport height; for example, 2 rows give
        /// 180, raised to 440, so short lists do not scroll. Scrolling resets to the top, and the
        /// first visible product is selected, or none if the tab is empty.
        /// </summary>
        private void FilterProducts(int category)
        {
            _category = category;_visibleProducts.Clear();
            foreach(var row in _unlockButtons){
                bool visible=category==0||
                    (category==1&&row.Unlock.IsGuestActivity)||
                    (category==2&&row.Unlock.Kind==ChurchProductKind.Decoration)||
                    (category==3&&!row.Unlock.IsGuestActivity&&row.Unlock.Kind!=ChurchProductKind.Decoration);
                row.Button.gameObject.SetActive(visible);
                if(visible){row.Button.GetComponent<RectTransform>().anchoredPosition=new Vector2(0,-45-_visibleProducts.Count*ProductRowHeight);_visibleProducts.Add(row.Unlock);}
            }
            _productScroll.content.sizeDelta=new Vector2(720,Mathf.Max(440,_visibleProducts.Count*ProductRowHeight));
            _productScroll.verticalNormalizedPosition=1;
            for(int i=0;i<_categories.Count;i++) ChurchUITheme.Button(_categories[i],i==_category);
            SelectProduct(_visibleProducts.Count>0?_visibleProducts[0]:null);ShowMessage(string.Empty);
        }

        private void SelectProduct(ChurchUnlock product) { _selectedProduct = product; RefreshDetails(); }

        /// <summary>
        /// Returns early in the simple popup, where no detail pane exists. The buy button is
        /// enabled only when the product is not owned, its requirement is owned or absent, and the
        /// budget covers ShopPrice. For example, budget 15 against price 20 leaves it disabled.
        /// </summary>
        private void RefreshDetails()
        {
            if (_detailTitle == null) return;
            if (_selectedProduct == null)
            {
                _detailTitle.text = "Пока пусто"; _detailDescription.text = "В этой категории нет товаров."; _price.text = "";
                _buyButton.interactable = false; return;
            }
            var product=_selectedProduct; bool owned=_development.Owns(product.Id);
            bool available=string.IsNullOrEmpty(product.RequiresId)||_development.Owns(product.RequiresId);
            _detailTitle.text=product.Title;_detailIcon.sprite=ChurchUITheme.Sprite(ProductIcon(product.Kind));
            _detailDescription.text=product.Kind switch{ChurchProductKind.Sermon=>"Откройте службу проповеди и принимайте слушателей у кафедры.",ChurchProductKind.Donation=>"Дайте гостям возможность поддержать церковь пожертвованием.",ChurchProductKind.Offering=>"Принимайте подношения прихожан. После смены их можно продать.",ChurchProductKind.CandleTable=>"Больше места для свечей и новых заказов.",ChurchProductKind.Chair=>"Место для отдыха гостей вашей церкви.",ChurchProductKind.Decoration=>"Украсьте церковь и повысьте её престиж.",ChurchProductKind.Door=>"Откройте доступ к дальней комнате. После покупки дверь можно открывать и закрывать вручную.",_=>"Полезное приобретение для церкви."};
            if(!available&&!owned)_detailDescription.text+="\nСначала приобретите кафедру.";
            _price.text=owned?"Приобретено":$"${product.ShopPrice}";_buyButton.interactable=!owned&&available&&!(_day.ChurchBudget<product.ShopPrice);
        }

        /// <summary>
        /// Sort key for the church shop list. Decorations, doors and any other unlisted kinds share
        /// the last group and are then ordered by price.
        /// </summary>
        private static int ShopOrder(ChurchProductKind kind) => kind switch
        {
            ChurchProductKind.Sermon => 0, ChurchProductKind.Donation => 1, ChurchProductKind.Offering => 2,
            ChurchProductKind.CandleTable => 3, ChurchProductKind.Stick => 4,
            ChurchProductKind.Chair => 5, _ => 6
        };

        /// <summary>
        /// In the church shop, returns the first active, interactable row in display order. Because
        /// ShowMessage marks every row interactable, that is the first row under the current tab.
        /// With no visible rows, it falls back to the close button.
        /// </summary>
        private GameObject FirstAvailableButton()
        {
            if (_development == null) return _firstButton;
            foreach (var row in _unlockButtons)
                if (row.Button.gameObject.activeSelf && row.Button.interactable) return row.Button.gameObject;
            return _closeButton;
        }

        /// <summary>
        /// Keeps the keyboard- or gamepad-selected row inside the viewport, acting only when the
        /// selection changes. The content is anchored at the top, so anchoredPosition.y is the
        /// scroll distance. Example: viewport 440, row 5 gives top 450 and bottom 540. With y at 0
        /// the bottom overflows, so y becomes 540 - 440 = 100, then is clamped to [0, content
        /// height - 440]. StopMovement stops leftover inertia from moving the list afterwards.
        /// </summary>
        private void Update()
        {
            if (!_open || _productScroll == null || EventSystem.current == null) return;
            var selected = EventSystem.current.currentSelectedGameObject;
            if (selected == _lastSelection) return; _lastSelection = selected;
            for (int i = 0; i < _unlockButtons.Count; i++)
            {
                if (_unlockButtons[i].Button.gameObject != selected) continue;
                var content = _productScroll.content;
                float y = content.anchoredPosition.y, height = _productScroll.viewport.rect.height;
                int row = _visibleProducts.IndexOf(_unlockButtons[i].Unlock);if(row<0)break;
                float top = row * ProductRowHeight, bottom = top + ProductRowHeight;
                if (top < y) y = top; else if (bottom > y + height) y = bottom - height;
                _productScroll.StopMovement();
                content.anchoredPosition = new Vector2(
                    0, Mathf.Clamp(y, 0, Mathf.Max(0, content.rect.height - height)));
                break;
            }
        }

        /// <summary>
        /// Builds the simple shop. The panel grows 64 units per product: 280 + n*64, so 3 products
        /// give 472. Rows are placed from the top edge downward. A null entry is skipped but still
        /// keeps its 64-unit slot, because positions use i.
        /// </summary>
        private void CreatePopup(Transform parent)
        {
            _popup = new GameObject("ShopPopup", typeof(RectTransform), typeof(Image));
            var root = (RectTransform)_popup.transform;
            root.SetParent(parent, false);
            root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero; root.offsetMax = Vector2.zero;
            _popup.GetComponent<Image>().color = ChurchUITheme.Dim;

            var height = 280 + _products.Length * 64;
            var panelRect = AddRect(root, "Panel", new Vector2(640, height), 0);
            ChurchUITheme.Surface(panelRect.gameObject.AddComponent<Image>());
            var font = ChurchUITheme.Current.BodyTMP;
            AddLabel(panelRect, font, "МАГАЗИН ЦЕРКВИ", 36, height * .5f - 42);
            _budget = AddLabel(panelRect, font, string.Empty, 27, height * .5f - 96);
            for (int i = 0; i < _products.Length; i++)
            {
                var product = _products[i]; if (product == null) continue;
                var button = AddButton(panelRect, font,
                    $"{product.Name}   ·   ${product.ShopPrice}", height * .5f - 158 - i * 64);
                // product is declared inside the loop, so each listener buys its own entry.
                button.onClick.AddListener(() => Buy(product));
                if (_firstButton == null) _firstButton = button.gameObject;
            }
            _message = AddLabel(panelRect, font, string.Empty, 21, -height * .5f + 108);
            var close = AddButton(panelRect, font, "Закрыть", -height * .5f + 48);
            close.onClick.AddListener(Close);
            // With no valid products, the close button becomes the initial selection.
            if (_firstButton == null) _firstButton = close.gameObject;
            _popup.SetActive(false);
        }

        /// <summary>
        /// Every element made here is anchored at its parent's centre, so y is an offset from that
        /// centre.
        /// </summary>
        private static RectTransform AddRect(Transform parent, string name, Vector2 size, float y)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(.5f, .5f);
            rect.sizeDelta = size;
            rect.anchoredPosition = new Vector2(0, y);
            return rect;
        }

        /// <summary>
        /// raycastTarget is off so labels placed on buttons do not intercept their clicks.
        /// </summary>
        private static TextMeshProUGUI AddLabel(Transform parent, TMP_FontAsset font, string caption, int size, float y)
        {
            var text = AddRect(parent, "Label", new Vector2(560, 54), y).gameObject.AddComponent<TextMeshProUGUI>();
            text.font = font; text.fontSize = size; text.alignment = TextAlignmentOptions.Center;
            text.text = caption; text.raycastTarget = false; text.color = ChurchUITheme.Ink;
            return text;
        }

        /// <summary>
        /// The caption doubles as the GameObject name. The theme styling is applied last, after the
        /// base image color and the label.
        /// </summary>
        private static Button AddButton(Transform parent, TMP_FontAsset font, string caption, float y)
        {
            var go = AddRect(parent, caption, new Vector2(550, 54), y).gameObject;
            var image = go.AddComponent<Image>();
            image.color = new Color32(55, 82, 73, 255);
            var button = go.AddComponent<Button>();
            button.targetGraphic = image;
            AddLabel(go.transform, font, caption, 25, 0);
            ChurchUITheme.Button(button);
            return button;
        }
    }
}
