/*
 * Runs a world station that, after the day closes, either sells a held offering for a fixed price
 * or pays the day's quota, depending on its type. Awake sets up the world-space sign for sale
 * stations only. ExecuteAsync sends a hero's interaction to DayCycleController.TryPayQuota or to
 * TrySellItem, then passes the result message to SetMessage. TrySellItem is public, so other code
 * can sell a given rigidbody through the same checks.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.UI;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    [RequireComponent(typeof(BoxCollider))]
    public sealed class AfterHoursStation : MonoBehaviour, IInteractionAction, IServiceRequestSource
    {
        private enum StationType { OfferingSale, QuotaPayment }

        [SerializeField] private DayCycleController _day;
        [SerializeField] private StationType _type;
        [SerializeField, Min(1)] private int _salePrice = 3;
        [SerializeField] private bool _showSign = true;
        [SerializeField] private MeshRenderer _caseRenderer;
        private TextMeshProUGUI _display;

        /// <summary>
        /// True only for a quota station whose day controller is set and initialized, is in the
        /// Closed phase and still has the quota unpaid; a sale station never asks for service.
        /// </summary>
        public bool NeedsService => _type == StationType.QuotaPayment && _day != null && _day.IsInitialized &&
                                    _day.Phase == DayPhase.Closed && !_day.QuotaPaid;

        private void Awake()
        {
            // Quota stations and stations with the sign turned off show no text, so any child
            // label named Sign is hidden, inactive ones included, and no sign is built.
            if (_type == StationType.QuotaPayment || !_showSign)
            {
                foreach (TextMeshProUGUI label in GetComponentsInChildren<TextMeshProUGUI>(true))
                {
                    if (label.name == "Sign") label.gameObject.SetActive(false);
                }
                return;
            }

            var collider = GetComponent<BoxCollider>();
            if (_caseRenderer != null && _type == StationType.OfferingSale)
            {
                // The tint goes through a MaterialPropertyBlock, so the shared material is left as
                // it is; both _BaseColor and _Color are set so the tint applies under either
                // shader property name.
                var block = new MaterialPropertyBlock();
                Color color = _type == StationType.OfferingSale
                    ? new Color32(55, 77, 66, 255)
                    : new Color32(82, 63, 39, 255);
                block.SetColor("_BaseColor", color);
                block.SetColor("_Color", color);
                _caseRenderer.SetPropertyBlock(block);
            }
            foreach (TextMeshProUGUI label in GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                if (label.name != "Sign") continue;
                _display = label;
                break;
            }
            if (_display != null)
            {
                SetMessage(string.Empty);
                return;
            }

            // The sign is built only when no authored Sign label exists. It sits 0.23 above the
            // collider centre and just in front of its local -Z face: for a collider 0.6 deep, the
            // z offset is -0.31. A 440 by 220 rect at scale 0.0016 comes out at about 0.70 by 0.35
            // units, before the parent's own scale.
            var pivot = new GameObject("Sign", typeof(RectTransform), typeof(Canvas), typeof(TextMeshProUGUI));
            var rect = (RectTransform)pivot.transform;
            rect.SetParent(transform, false);
            rect.localPosition = collider.center + new Vector3(0f, 0.23f, -collider.size.z * 0.5f - 0.01f);
            rect.localScale = Vector3.one * 0.0016f;
            rect.sizeDelta = new Vector2(440f, 220f);
            pivot.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            _display = pivot.GetComponent<TextMeshProUGUI>();
            _display.font = ChurchUITheme.Current.BodyTMP;
            _display.fontSize = 30f;
            _display.alignment = TextAlignmentOptions.Center;
            _display.color = new Color32(255, 220, 150, 255);
            _display.raycastTarget = false;
            SetMessage(string.Empty);
        }

        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Anything other than a Hero, or a missing day controller, gets Unavailable rather
            // than Rejected.
            if (context.Interactor is not Hero.Hero hero || _day == null)
                return Task.FromResult(InteractionResult.Unavailable("Точка недоступна."));
            string paymentMessage;
            bool ok = _type == StationType.QuotaPayment
                ? _day.TryPayQuota(out paymentMessage)
                : TrySell(hero, out paymentMessage);
            // The message is shown whether the attempt succeeded or not; for quota stations
            // SetMessage does nothing.
            SetMessage(paymentMessage);
            return Task.FromResult(ok ? InteractionResult.Success() : InteractionResult.Rejected(paymentMessage));
        }

        private bool TrySell(Hero.Hero hero, out string message)
        {
            return TrySellItem(hero.CarriedItem?.Body, hero, out message);
        }

        public bool TrySellItem(Rigidbody item, Hero.Hero hero, out string message)
        {
            // Sales are allowed only on a sale station after the day has closed; every failure
            // path leaves the item and the hero's hands unchanged.
            if (_type != StationType.OfferingSale || _day == null || !_day.IsInitialized ||
                _day.Phase != DayPhase.Closed)
            {
                message = "Продажа после закрытия.";
                return false;
            }
            if (item == null || !item.gameObject.activeInHierarchy)
            {
                message = "Возьми подношение в руки.";
                return false;
            }
            var box = item.GetComponentInParent<_Project.Develop.Runtime.Gameplay.Offerings.OfferingBox>();
            // The item counts as an offering if it belongs to a box that is still unopened, or if
            // it has an OpenedOffering among its parents.
            if ((box == null || box.IsOpened) && item.GetComponentInParent<_Project.Develop.Runtime.Gameplay.Offerings.OpenedOffering>() == null)
            {
                message = "Возьми подношение в руки.";
                return false;
            }
            // The credit is taken first, so the item is removed only if the day controller
            // accepted the sale.
            if (!_day.TryCreditOfferingSale(_salePrice)) { message = "Продажа недоступна."; return false; }
            // The hero drops the item before it is destroyed. Deactivating it first hides it at
            // once and makes a repeat call in the same frame fail the active check, because
            // Destroy only takes effect at the end of the frame.
            if (hero != null && hero.CarriedItem?.Body == item) hero.Drop();
            item.gameObject.SetActive(false);
            Destroy(item.gameObject);
            message = $"Продано за ${_salePrice}.";
            ChurchAudio.PlayCueAt(ChurchSound.OfferingSubmit, transform.position);
            _Project.Develop.Runtime.Gameplay.Development.ChurchTutorials.Record("offering_sold");
            return true;
        }

        private void SetMessage(string message)
        {
            if (_type == StationType.QuotaPayment || !_showSign || _display == null) return;
            string title = _type == StationType.OfferingSale ? "ПРИЁМ ПОДНОШЕНИЙ" : "СДАЧА КВОТЫ";
            _display.text = string.IsNullOrEmpty(message) ? title : title + "\n" + message;
        }
    }
}
