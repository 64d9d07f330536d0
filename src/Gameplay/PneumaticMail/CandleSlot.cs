/*
 * A spot where a candle is set down. While empty, it can show a green preview marker and accepts
 * an OrderCandle carried by the hero, calling the candle's TryPlace. Once Occupant is set, the
 * slot forwards its prompt text, input type and Perform to that candle. Occupant changes only
 * through SetOccupant, and Initialize must run before ShowPreview, which uses the marker.
 */
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class CandleSlot : PneumaticInteractable
    {
        [SerializeField] GameObject _marker;
        Material _material;

        public OrderCandle Occupant { get; private set; }
        public Vector3 PlacementPosition => _marker ? _marker.transform.position : transform.position;
        public override Transform InteractionPoint => _marker ? _marker.transform : transform;
        public override InteractionInputType InputType => Occupant ? Occupant.InputType : InteractionInputType.Interact;
        public override string InteractionText => Occupant ? Occupant.InteractionText : "Поставить свечу";

        public void Initialize()
        {
            gameObject.layer = 6;
            BoxCollider collider = gameObject.GetComponent<BoxCollider>();
            if (collider == null)
                collider = gameObject.AddComponent<BoxCollider>();
            // A thin pad 0.22 by 0.22 wide and 0.015 high; its center is reset at the end of
            // Initialize.
            collider.size = new Vector3(0.22f, 0.015f, 0.22f);
            collider.center = new Vector3(0f, -0.015f, 0f);
            if (_marker == null)
            {
                _marker = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                _marker.name = "Free candle place";
                _marker.transform.SetParent(transform, false);
                _marker.transform.localScale = new Vector3(0.22f, 0.001f, 0.22f);
                // Destroy takes effect only later, at the end of the frame, so the collider is
                // disabled first to keep it out of physics right away.
                Collider markerCollider = _marker.GetComponent<Collider>();
                markerCollider.enabled = false;
                Object.Destroy(markerCollider);
                // Uses the URP unlit shader when found, and otherwise the built-in Unlit/Color.
                _material = new Material(Shader.Find("Universal Render Pipeline/Unlit")
                                         ?? Shader.Find("Unlit/Color"));
                _material.color = new Color(0.15f, 1f, 0.25f);
                _marker.GetComponent<Renderer>().sharedMaterial = _material;
            }
            _marker.SetActive(false);
            // Puts the collider just beneath the placement point, converted into the slot's local
            // space; this works whether the marker was assigned or created above.
            collider.center = transform.InverseTransformPoint(PlacementPosition) + Vector3.down * 0.015f;
        }

        public void SetOccupant(OrderCandle candle)
        {
            Occupant = candle;
        }

        public void ShowPreview(bool placing)
        {
            // The preview appears only while placing and only on an empty slot.
            _marker.SetActive(placing && Occupant == null);
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            // An occupied slot acts as the candle itself, so interacting with it reaches the
            // placed candle.
            if (Occupant != null)
                return Occupant.Perform(hero);
            
            Rigidbody carriedBody = hero.CarriedItem?.Body;
            // The carried item needs a Rigidbody with an OrderCandle component; anything else is
            // rejected with a hint to take a candle from the box.
            if (carriedBody == null || !carriedBody.TryGetComponent(out OrderCandle candle))
                return InteractionResult.Rejected("Возьмите свечу из коробки.");

            if (!candle.TryPlace(this, hero))
                return InteractionResult.Rejected("Это место занято или свеча уже использована.");
            
            return InteractionResult.Success();
        }

        void OnDestroy()
        {
            // Only the material created in Initialize is destroyed; an assigned marker keeps its
            // own materials.
            if (_material != null)
                Object.Destroy(_material);
        }
    }
}
