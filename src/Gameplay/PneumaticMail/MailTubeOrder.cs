using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// An ejected tube holding one issued order. The keeper carries it to the mail desk, whose
    /// intake turns it into an order form and takes the tube away.
    /// </summary>
    public sealed class MailTubeOrder : PneumaticInteractable
    {
        /// <summary>
        /// A tube this far below its outlet has fallen out of the church; its order is withdrawn.
        /// </summary>
        private const float LostDrop = 25f;

        private Carryable _carryable;
        private float _lostHeight;
        private bool _finished;

        public PneumaticMailController Machine { get; private set; }
        public CandleOrderTypeConfig Type { get; private set; }
        public int OrderId { get; private set; }
        public override InteractionInputType InputType => InteractionInputType.PickUp;
        public override string InteractionText => "Взять тубу с заказом";

        public void Initialize(PneumaticMailController machine, CandleOrderTypeConfig type, int orderId)
        {
            Machine = machine;
            Type = type;
            OrderId = orderId;
            _carryable = PneumaticObjects.PrepareCarryable(gameObject);
            _lostHeight = transform.position.y - LostDrop;
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            if (_finished)
                return InteractionResult.Unavailable("Туба уже принята.");
            if (hero.CarriedItem != null)
                return InteractionResult.Rejected("Сначала освободите руки.");
            return hero.TryPickUp(_carryable) ? InteractionResult.Success() : InteractionResult.Rejected("Не удалось поднять тубу.");
        }

        /// <summary>
        /// The desk opens the form only while the order is still issued and a place is free; the
        /// accepted tube leaves the hands and the world at once.
        /// </summary>
        public bool TryDeposit(MailDesk desk)
        {
            if (_finished || desk == null || !desk.TryReceive(this))
                return false;
            ChurchAudio.PlayCueAt(ChurchSound.PaperHandling, transform.position);
            Remove();
            return true;
        }

        private void Update()
        {
            if (_finished || Machine == null || transform.position.y > _lostHeight)
                return;
            // The lost order was never opened, so it is cancelled rather than left to count.
            Machine.CancelIssuedOrder(OrderId);
            Remove();
        }

        private void Remove()
        {
            _finished = true;
            Machine.ReleaseHeldTube(_carryable.Body);
            Machine.ForgetTube(this);
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (Machine != null)
                Machine.ForgetTube(this);
        }
    }
}
