/*
 * Spawns a character prefab at a position and wires its movement objects from a character config
 * and a gravity config. Create checks its arguments, instantiates the prefab with identity
 * rotation, then runs Initialize. If Initialize throws, the new object is destroyed and the
 * exception rethrown. Initialize can also set up a Character that already exists. It requires a
 * CharacterController and builds one motor, mover, ground checker and gravity around that
 * controller. It adds an optional jumper and a rotator chosen by rotation type, then hands them
 * all to Character.Initialize.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Movements;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Factories
{
    public class CharacterFactory
    {
        public Character Create(CharacterConfig config, GravityConfig gravityConfig, Vector3 position)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (gravityConfig == null)
                throw new ArgumentNullException(nameof(gravityConfig));

            // Checked before instantiation so a bad config fails without creating any scene
            // object.
            if (config.Prefab == null)
                throw new InvalidOperationException("Character config requires a prefab.");

            var character = UnityEngine.Object.Instantiate(
                config.Prefab,
                position,
                Quaternion.identity);

            try
            {
                Initialize(character, config, gravityConfig);
                return character;
            }
            catch
            {
                // Unity defers Destroy until the end of the frame, so the object briefly stays in
                // the scene; the original exception is still rethrown to the caller.
                UnityEngine.Object.Destroy(character.gameObject);
                throw;
            }
        }

        public void Initialize(
            Character character,
            CharacterConfig config,
            GravityConfig gravityConfig)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));

            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (gravityConfig == null)
                throw new ArgumentNullException(nameof(gravityConfig));

            var controller = character.GetComponent<CharacterController>();

            if (controller == null)
                throw new InvalidOperationException("Character requires CharacterController.");

            var motor = new CharacterMotor(controller);
            var mover = new DirectionalMover(motor, config.MoveSpeed);
            // One ground checker is shared by gravity and the jumper, so both read the same
            // grounded state from the same controller.
            var groundChecker = new CharacterControllerGroundChecker(controller);

            var gravity = new CharacterGravity(
                gravityConfig.Gravity,
                gravityConfig.FallGravityMultiplier,
                gravityConfig.GroundedStickForce,
                groundChecker);

            // Stays null when jumping is disabled, and Character.Initialize then receives no
            // jumper.
            CharacterJumper jumper = null;

            if (config.EnableJump)
            {
                // Uses the same gravity value as CharacterGravity, so the launch speed it computes
                // reaches JumpHeight under that gravity. The jumper throws on a non-positive
                // height or a non-negative gravity; when Create is the caller, that throw destroys
                // the new object.
                jumper = new CharacterJumper(
                    groundChecker,
                    gravity,
                    config.JumpHeight,
                    gravityConfig.Gravity);
            }

            // An undefined RotationType value throws, which also aborts Create.
            IRotator rotator = config.RotationType switch
            {
                CharacterRotationType.Instant =>
                    new InstantRotator(character.transform),

                CharacterRotationType.Smooth =>
                    new SmoothRotator(character.transform, config.RotationSpeed),

                _ =>
                    throw new ArgumentOutOfRangeException(nameof(config.RotationType))
            };

            character.Initialize(
                motor,
                mover,
                gravity,
                rotator,
                jumper);
        }
    }
}
