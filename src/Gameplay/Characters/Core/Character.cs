/*
 * Character component that runs its movement parts each frame. Initialize receives the motor,
 * mover, gravity, rotator and optional jumper, then initializes every child IInitializable. Update
 * does nothing until then. The movement, rotation and jump interfaces are served by passing calls
 * on to these parts. Teleport moves the body while clearing any leftover motion.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.FoundationUnity.Lifecycle;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Core
{
    public class Character : MonoDestroyable, IDirectionalMover, IRotatable, ICharacterJumper
    {
        [SerializeField] private Transform _eyesPoint;

        private CharacterMotor _motor;
        private IMover _mover;
        private IRotator _bodyRotator;
        private CharacterGravity _characterGravity;
        private bool _isInitialized;

        private CharacterJumper _characterJumper;

        public Transform EyesPoint => _eyesPoint;
        public Transform BodyTransform => transform;
        public Vector3 Position => transform.position;
        public Vector3 CurrentVelocity => _motor.CurrentVelocity;
        public Quaternion CurrentRotation => transform.rotation;
        /// <summary>
        /// Returns null when no jumper was given, so callers can tell whether the character can
        /// jump.
        /// </summary>
        public ICharacterJumper JumpAbility => _characterJumper == null ? null : this;

        public virtual void Initialize(CharacterMotor motor, IMover mover, CharacterGravity characterGravity,
            IRotator bodyRotator, CharacterJumper characterJumper)
        {
            _motor = motor;
            _mover = mover;
            _characterGravity = characterGravity;
            _bodyRotator = bodyRotator;
            _characterJumper = characterJumper;
            // The flag is set before the children initialize, so Update runs from the next frame
            // on.
            _isInitialized = true;

            // Without includeInactive, inactive children are not initialized; the search also
            // covers this object itself.
            IInitializable[] initializables = GetComponentsInChildren<IInitializable>();
            for (int i = 0; i < initializables.Length; i++)
                initializables[i].Initialize();
        }

        public void SetMoveDirection(Vector3 direction) => _mover.Move(direction);
        public void SetRotateDirection(Vector3 direction) => _bodyRotator.SetRotateDirection(direction);
        public void Jump() => _characterJumper?.Jump();

        public void Teleport(Vector3 position, Quaternion rotation)
        {
            CharacterController controller = GetComponent<CharacterController>();
            // The CharacterController is switched off while the transform is set, because an
            // enabled controller can override a position set directly.
            bool controllerWasEnabled = controller != null && controller.enabled;
            if (controllerWasEnabled) controller.enabled = false;

            // Clears move, turn and vertical speed so no motion carries over to the new spot.
            _mover.Move(Vector3.zero);
            _bodyRotator.SetRotateDirection(Vector3.zero);
            _characterGravity.SetVerticalVelocity(0f);
            _motor.SetVerticalVelocity(0f);
            BodyTransform.SetPositionAndRotation(position, rotation);

            if (controllerWasEnabled) controller.enabled = true;
            // Pushes the new transform to the physics scene at once rather than at the next
            // simulation step.
            Physics.SyncTransforms();
        }

        protected virtual void Update()
        {
            if (!_isInitialized) return;

            float deltaTime = Time.deltaTime;
            // Order: hook, gravity step, then the motor moves with gravity's vertical speed, then
            // the ceiling check, then rotation.
            UpdateBeforeMovement(deltaTime);
            _characterGravity.Update(deltaTime);
            _motor.SetVerticalVelocity(_characterGravity.VerticalVelocity);
            CollisionFlags collisionFlags = _motor.Update(deltaTime);
            // Hitting a ceiling while moving up zeroes the upward speed, so the character does not
            // stay pressed against the ceiling until gravity cancels it.
            if ((collisionFlags & CollisionFlags.Above) != 0 && _characterGravity.VerticalVelocity > 0f)
                _characterGravity.SetVerticalVelocity(0f);
            _bodyRotator.Update(deltaTime);
        }

        /// <summary>
        /// The default hook runs the jumper. An override that skips base stops jump updates.
        /// </summary>
        protected virtual void UpdateBeforeMovement(float deltaTime)
        {
            _characterJumper?.Update(deltaTime);
        }
    }
}
