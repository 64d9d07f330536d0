/*
 * Builds a ready-to-run guest from a GuestConfig. It asks CharacterFactory for the character,
 * snaps it onto the NavMesh and fits the NavMeshAgent to the CharacterController. It then rolls
 * the guest's offering, needs, payment and coins, and binds the view and an optional sprite
 * animator to a new GuestState. When ChurchDevelopment.Current is enabled, these values come from
 * its current level; otherwise they come from the config. If any step after the character exists
 * throws, the character's GameObject is destroyed before the exception is rethrown, so callers get
 * either a complete Guest or an exception.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Views;
using _Project.Develop.Runtime.Gameplay.Hero;
using UnityEngine;
using UnityEngine.AI;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Configs.Gameplay.Days;

namespace _Project.Develop.Runtime.Gameplay.Guests.Factories
{
    public class GuestFactory
    {
        private readonly CharacterFactory _characterFactory;
        private readonly MainHeroHolderService _heroHolder;

        /// <summary>
        /// Both dependencies are required, so a null fails at construction rather than on the first
        /// Create.
        /// </summary>
        public GuestFactory(CharacterFactory characterFactory, MainHeroHolderService heroHolder)
        {
            _characterFactory = characterFactory ?? throw new ArgumentNullException(nameof(characterFactory));
            _heroHolder = heroHolder ?? throw new ArgumentNullException(nameof(heroHolder));
        }

        /// <summary>
        /// When activityFree is true, the guest gets no offering, no optional needs and a false
        /// last needs flag, whatever the development state.
        /// </summary>
        public Guest Create(GuestConfig config, Vector3 position, Quaternion rotation, bool activityFree = false)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (config.CharacterConfig == null || config.GravityConfig == null)
                throw new InvalidOperationException("Не настроены CharacterConfig и GravityConfig гостя.");

            Character character = _characterFactory.Create(
                config.CharacterConfig,
                config.GravityConfig,
                position);

            // From here on a live character exists, so every failure must go through the catch
            // below to remove it.
            try
            {
                character.transform.rotation = rotation;

                NavMeshAgent agent = character.GetComponent<NavMeshAgent>();

                if (agent == null)
                    throw new InvalidOperationException("На префабе гостя отсутствует NavMeshAgent.");

                CharacterController controller = character.GetComponent<CharacterController>();
                // The filter uses the agent's own type and area mask, so sampling only accepts
                // points this agent can actually stand on.
                NavMeshQueryFilter filter = new()
                {
                    agentTypeID = agent.agentTypeID,
                    areaMask = agent.areaMask
                };

                // Searches only within 0.5 units of the requested position; a spawn point farther
                // than that from the NavMesh throws instead of moving the guest.
                if (!NavMesh.SamplePosition(position, out NavMeshHit hit, 0.5f, filter))
                    throw new InvalidOperationException("Точка появления гостя находится вне NavMesh.");

                character.transform.position = hit.position;

                // With position, rotation and up-axis updates off, the agent only plans paths and
                // no longer moves the transform itself.
                agent.updatePosition = false;
                agent.updateRotation = false;
                agent.updateUpAxis = false;
                agent.speed = config.CharacterConfig.MoveSpeed;
                agent.radius = controller.radius;
                agent.height = controller.height;
                // Aligns the bottom of the agent with the bottom of the controller: center.y 1 and
                // height 2 give 0, while center.y 0 and height 2 give -1.
                agent.baseOffset = controller.center.y - controller.height * 0.5f;
                agent.autoBraking = true;
                agent.autoRepath = true;
                // Enabled only after placement and sizing; the isOnNavMesh check below confirms
                // the agent actually attached.
                agent.enabled = true;

                if (!agent.isOnNavMesh)
                    throw new InvalidOperationException("Гость не смог подключиться к NavMesh.");

                GuestView view = character.GetComponentInChildren<GuestView>(true);

                if (view == null)
                    throw new InvalidOperationException("На префабе отсутствует GuestView.");

                // level stays null when development is off, and every later read of level sits
                // behind developmentEnabled.
                ChurchDevelopment development = ChurchDevelopment.Current;
                bool developmentEnabled = development != null && development.Enabled;
                ChurchProgressionConfig.PrestigeLevel level = developmentEnabled ? development.Level : null;

                // Example: with development on, the Offering kind present and OfferingChance 0.3,
                // a roll of 0.2 gives an offering and 0.5 does not; with development off, the
                // config's HasOffering decides.
                bool hasOffering = !activityFree && (developmentEnabled
                    ? development.HasKind(ChurchProductKind.Offering) &&
                      UnityEngine.Random.value < level.OfferingChance
                    : config.HasOffering);

                GuestState state = new(hasOffering);
                // Optional needs come from the config only when development is off and the guest
                // is not activity-free. The last argument is true unless the guest is
                // activity-free, or development is on without the Sermon kind.
                GuestVisitNeeds needs = new(
                    hasOffering,
                    activityFree ? null : developmentEnabled ? null : config.OptionalNeeds,
                    !activityFree && (!developmentEnabled || development.HasKind(ChurchProductKind.Sermon)));

                int reserve = developmentEnabled
                    ? development.Config.DonationReserve
                    : 0;
                // The int overload of Random.Range excludes its max, so the +1 makes both ends
                // inclusive: SermonPayment (2, 5) yields 2 to 5.
                int payment = developmentEnabled
                    ? UnityEngine.Random.Range(level.SermonPayment.x, level.SermonPayment.y + 1)
                    : 0;
                // The wallet is raised to cover payment plus reserve: payment 4, reserve 3 and a
                // wallet roll of 5 give 7 coins. Without development every guest starts with 10
                // coins, payment 0 and reserve 0.
                int startingCoins = developmentEnabled
                    ? Mathf.Max(payment + reserve, UnityEngine.Random.Range(level.Wallet.x, level.Wallet.y + 1))
                    : 10;

                Guest guest = new(character, state, needs, startingCoins, payment, reserve, config.SeatedOffset);

                view.Initialize(state, config.DefaultSprites, config.CarryingSprites, config.SeatedSprites, config.VisualScale);

                // The animator is optional; without one, the seated look is simply not configured.
                GuestSpriteAnimator animator = character.GetComponentInChildren<GuestSpriteAnimator>(true);

                if (animator != null)
                {
                    animator.ConfigureSeatedLook(
                        state,
                        _heroHolder,
                        config.SeatedLookAngle,
                        config.SeatedLookSpeed);
                }

                return guest;
            }
            catch
            {
                // Destroys the whole GameObject so no half-configured guest stays in the scene,
                // then rethrows the original exception.
                UnityEngine.Object.Destroy(character.gameObject);
                throw;
            }
        }
    }
}
