/*
 * Steers a Character toward a Transform, using a NavMeshAgent only to plan the path. Each tick the
 * agent is synced to the character's position, and its desired velocity becomes the character's
 * move and rotate input. OnEnable snaps the target onto the NavMesh and requests a path.
 * UpdateLogic then checks reachability, stuck time and arrival. It disables itself before raising
 * Arrived or MovementFailed.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;
using UnityEngine.AI;

namespace _Project.Develop.Runtime.Gameplay.Guests.Controllers
{
    public class NavMeshMoveToPointController : Controller
    {
        private readonly Character _character;
        private readonly Transform _target;
        private readonly NavMeshAgent _agent;
        private readonly float _arrivalDistance;
        private readonly float _stuckTimeout;

        private Vector3 _destination;
        private Vector3 _progressPosition;
        private float _timeWithoutMovement;

        public event Action Arrived;
        public event Action MovementFailed;

        public NavMeshMoveToPointController(Character character, Transform target,
            float arrivalDistance = 0.15f, float stuckTimeout = 3f)
        {
            if (character == null) throw new ArgumentNullException(nameof(character));
            _character = character;
            if (target == null) throw new ArgumentNullException(nameof(target));
            _target = target;
            _agent = character.GetComponent<NavMeshAgent>();
            if (_agent == null)
                throw new InvalidOperationException("У гостя отсутствует NavMeshAgent.");
            // Clamped so that zero or negative settings still give a usable arrival radius of 0.01
            // and a stuck timeout of 0.1s.
            _arrivalDistance = Mathf.Max(0.01f, arrivalDistance);
            _stuckTimeout = Mathf.Max(0.1f, stuckTimeout);
        }

        protected override void OnEnable()
        {
            _timeWithoutMovement = 0f;
            _progressPosition = _character.Position;

            if (!CanMove())
            {
                Fail("Гость или NavMeshAgent недоступен.");
                return;
            }

            var filter = new NavMeshQueryFilter
            {
                agentTypeID = _agent.agentTypeID,
                areaMask = _agent.areaMask
            };

            // The target must lie within 0.25 units of the NavMesh, for this agent's type and area
            // mask.
            if (!NavMesh.SamplePosition(_target.position, out var hit, 0.25f, filter))
            {
                Fail("Точка " + _target.name + " находится вне NavMesh.");
                return;
            }

            _destination = hit.position;
            // The character moves itself, so the agent's simulated position is overwritten with
            // the character's position instead of driving the transform.
            _agent.nextPosition = _character.Position;
            // Half the arrival distance, so the agent keeps steering until the arrival check
            // passes. For example, 0.15 gives 0.075.
            _agent.stoppingDistance = _arrivalDistance * 0.5f;
            _agent.isStopped = false;

            if (!_agent.SetDestination(_destination))
                Fail("Не удалось задать путь к " + _target.name + ".");
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (!CanMove())
            {
                Fail("Гость потерял доступ к NavMesh.");
                return;
            }

            _agent.nextPosition = _character.Position;

            // Only horizontal progress counts. A move of at least 0.02 units (0.0004 squared)
            // since the last mark resets the stuck timer.
            Vector3 moved = _character.Position - _progressPosition;
            moved.y = 0f;
            if (moved.sqrMagnitude >= 0.0004f)
            {
                _progressPosition = _character.Position;
                _timeWithoutMovement = 0f;
            }
            else
            {
                _timeWithoutMovement += deltaTime;
            }

            if (_timeWithoutMovement >= _stuckTimeout)
            {
                Fail("Нет продвижения к " + _target.name + "; путь: " + _agent.pathStatus + ".");
                return;
            }

            // While the path is pending the character stands still, but the stuck timer keeps
            // running.
            if (_agent.pathPending)
            {
                StopCharacter();
                return;
            }

            // Both the straight-line distance and the agent's remaining path distance must be
            // within the arrival distance.
            if (Vector3.Distance(_character.Position, _destination) <= _arrivalDistance &&
                _agent.remainingDistance <= _arrivalDistance)
            {
                Disable();
                Arrived?.Invoke();
                return;
            }

            // A partial or invalid path stops the character, and the stuck timeout eventually
            // turns it into a failure.
            if (!_agent.hasPath || _agent.pathStatus != NavMeshPathStatus.PathComplete)
            {
                StopCharacter();
                return;
            }

            Vector3 desiredVelocity = _agent.desiredVelocity;
            desiredVelocity.y = 0f;
            // Scales desired velocity by agent speed into a 0 to 1 input. For example, a speed of
            // 3.5 with a desired velocity of 1.75 gives 0.5.
            _character.SetMoveDirection(Vector3.ClampMagnitude(desiredVelocity / Mathf.Max(0.01f, _agent.speed), 1f));
            _character.SetRotateDirection(desiredVelocity.sqrMagnitude > 0.0001f ? desiredVelocity.normalized : Vector3.zero);
        }

        /// <summary>
        /// Stops character input, then clears the agent's path if the agent is still on the
        /// NavMesh.
        /// </summary>
        protected override void OnDisable()
        {
            StopCharacter();

            if (_agent != null && _agent.isActiveAndEnabled && _agent.isOnNavMesh)
            {
                _agent.isStopped = true;
                _agent.ResetPath();
            }
        }

        private bool CanMove()
        {
            return _character != null && _character.isActiveAndEnabled && _target != null &&
                   _target.gameObject.activeInHierarchy && _agent.isActiveAndEnabled && _agent.isOnNavMesh;
        }

        private void StopCharacter()
        {
            if (_character == null)
                return;

            _character.SetMoveDirection(Vector3.zero);
            _character.SetRotateDirection(Vector3.zero);
        }

        private void Fail(string reason)
        {
            Debug.LogWarning("[GuestNavigation] " + reason, _character);
            Disable();
            MovementFailed?.Invoke();
        }
    }
}
