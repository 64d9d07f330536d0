using System.Collections.Generic;
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Configs.Gameplay.PneumaticMail;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// The paper form of one opened order on the mail desk. It is dragged with the mouse, read up
    /// close, and shows the green completion seal once its candle burns and the red certification
    /// seal once stamped. Looked at from the room, it takes the keeper to the desk to read it.
    /// </summary>
    public sealed class OrderDocument : PneumaticInteractable
    {
        private const float Thickness = 0.002f;
        private static readonly Color InkColor = new Color(0.22f, 0.13f, 0.08f);

        private readonly List<Renderer> _labels = new List<Renderer>();
        private MailDesk _desk;
        private GameObject _completionSeal, _certificationSeal;
        private Vector3 _target;
        private bool _dragging, _settling;

        public int OrderId { get; private set; }
        public Transform Body => transform;
        public Vector2 PaperSize { get; private set; }
        /// <summary>Normalized 0–1 area of the paper that holds the request text.</summary>
        public Rect TextArea { get; private set; } = new Rect(0.16f, 0.34f, 0.68f, 0.48f);
        public Sprite PaperSprite { get; private set; }
        public string RequestText { get; private set; }
        public string PriceText { get; private set; }
        public Sprite CompletionStampSprite => _desk != null ? _desk.Config.CompletionStamp : null;
        public Sprite CertificationStampSprite => _desk != null ? _desk.Config.CertificationStamp : null;
        public bool HasCompletionStamp { get; private set; }
        public bool HasCertificationStamp { get; private set; }
        public override string InteractionText => "Читать бланк";

        public override InteractionResult Perform(Hero.Hero hero)
        {
            return _desk != null && _desk.TryInspect(hero, this) ? InteractionResult.Success() : InteractionResult.Rejected("Стол сейчас недоступен.");
        }

        public void Initialize(MailDesk desk, int orderId, CandleOrderTypeConfig type)
        {
            _desk = desk;
            OrderId = orderId;
            // The style follows the order id, so a form keeps its look for its whole life.
            MailDeskConfig.PaperStyle style = desk.Config.PickPaperStyle(orderId);
            Vector2 size = style != null ? style.Size : desk.Config.PaperSize;
            PaperSize = new Vector2(Mathf.Max(0.05f, size.x), Mathf.Max(0.05f, size.y));
            if (style != null)
                TextArea = style.TextArea;
            PaperSprite = style?.Sprite;
            // The note is picked once, so rereading the form shows the same request.
            RequestText = $"Заказ №{orderId}\n\n{type.PickNote()}";
            PriceText = $"Оплата: ${type.Reward}";

            // The interaction layer: the hero's scanner finds the form, and the desk raycasts include it.
            gameObject.layer = 6;
            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            collider.size = new Vector3(PaperSize.x, Thickness * 2f, PaperSize.y);
            if (PaperSprite != null)
                desk.CreateSprite(transform, "Paper", PaperSprite, Vector3.zero, PaperSize, 0);
            else
                desk.CreateVisual(transform, "Paper", PrimitiveType.Cube, Vector3.zero, new Vector3(PaperSize.x, Thickness, PaperSize.y), desk.PaperMaterial);
            Vector2 textOffset = TextArea.center - Vector2.one * 0.5f;
            Label("Order number", new Vector3(0f, Thickness, PaperSize.y * 0.4f), $"№{orderId}", 0.012f);
            Label("Order candle", new Vector3(PaperSize.x * textOffset.x, Thickness, PaperSize.y * textOffset.y), type.DisplayName, 0.016f);
            Label("Order price", new Vector3(0f, Thickness, -PaperSize.y * 0.42f), PriceText, 0.011f);
            _completionSeal = Seal("Completion seal", CompletionStampSprite, -0.2f, new Color(0.12f, 0.38f, 0.18f));
            _certificationSeal = Seal("Certification seal", CertificationStampSprite, 0.2f, new Color(0.58f, 0.08f, 0.07f));
        }

        /// <summary>Shows the seals that match the order's current status.</summary>
        public void Refresh()
        {
            CandleOrderStatus status = CandleOrderStatus.Issued;
            bool known = _desk != null && _desk.Machine != null && _desk.Machine.TryGetOrderStatus(OrderId, out status);
            HasCompletionStamp = known && status >= CandleOrderStatus.Fulfilled;
            HasCertificationStamp = known && status >= CandleOrderStatus.Stamped;
            _completionSeal.SetActive(HasCompletionStamp);
            _certificationSeal.SetActive(HasCertificationStamp);
        }

        /// <summary>The written labels show only while the desk is viewed up close; seals always show.</summary>
        public void SetReading(bool reading)
        {
            foreach (Renderer label in _labels)
                if (label != null)
                    label.enabled = reading;
        }

        public bool Contains(Vector3 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            return Mathf.Abs(local.x) <= PaperSize.x * 0.5f && Mathf.Abs(local.z) <= PaperSize.y * 0.5f;
        }

        public void BeginDrag()
        {
            _dragging = true;
            _settling = false;
            _target = transform.position;
            ChurchAudio.PlayCueAt(ChurchSound.PaperHandling, transform.position);
        }

        public void DragTo(Vector3 world)
        {
            _target = world;
        }

        /// <summary>A released form still glides to the last pointer position, then rests.</summary>
        public void EndDrag()
        {
            if (!_dragging)
                return;
            _dragging = false;
            _settling = true;
        }

        /// <summary>
        /// The form eases toward the pointer at DragResponse, never faster than MaxDragSpeed; the
        /// desk keeps it on the surface and off the other forms.
        /// </summary>
        private void Update()
        {
            if ((!_dragging && !_settling) || _desk == null || Time.deltaTime <= 0f)
                return;
            Vector3 from = transform.position;
            Vector3 eased = Vector3.Lerp(from, _target, 1f - Mathf.Exp(-_desk.Config.DragResponse * Time.deltaTime));
            Vector3 step = Vector3.ClampMagnitude(eased - from, _desk.Config.MaxDragSpeed * Time.deltaTime);
            Vector3 to = _desk.ResolveDocumentMove(this, from, from + step);
            transform.position = to;
            // Settling ends once the form has arrived or is blocked by a neighbour or the edge.
            if (_settling && ((to - from).sqrMagnitude < 1e-8f || Vector3.ProjectOnPlane(_target - to, _desk.Surface.up).sqrMagnitude < 1e-6f))
                _settling = false;
        }

        private void Label(string name, Vector3 position, string text, float size)
        {
            _labels.Add(_desk.CreateTableText(transform, name, position, text, size, TextAnchor.MiddleCenter, InkColor).GetComponent<Renderer>());
        }

        /// <summary>
        /// The seal sprite, or without one a round ink mark, tinted in the seal's colour.
        /// </summary>
        private GameObject Seal(string name, Sprite sprite, float x, Color color)
        {
            Vector3 position = new Vector3(PaperSize.x * x, Thickness, -PaperSize.y * 0.27f);
            float diameter = PaperSize.x * 0.3f;
            Renderer seal = sprite != null
                ? _desk.CreateSprite(transform, name, sprite, position, Vector2.one * diameter, 2)
                : _desk.CreateVisual(transform, name, PrimitiveType.Cylinder, position, new Vector3(diameter, Thickness * 0.25f, diameter), _desk.InkMaterial).GetComponent<Renderer>();
            var properties = new MaterialPropertyBlock();
            properties.SetColor("_BaseColor", color);
            properties.SetColor("_Color", color);
            seal.SetPropertyBlock(properties);
            seal.gameObject.SetActive(false);
            return seal.gameObject;
        }
    }
}
