/*
 * Integration tests that drive the hero of a running game scene with simulated keyboard and mouse
 * input. They check aiming, outlines and hints, hold-to-open boxes, carrying and throwing,
 * placement previews, guest-activity registration, raycast shooting, death and interaction
 * requirements. Each test calls TestGame.Play (directly or through PlayLookingDown) before
 * resolving services. Services are read from the scene bootstrap's private container, and private
 * state such as hold progress, outline floats and the shooter is read by field name through Field.
 * Props are cloned from the Tests/Props resource. Positions and angles are chosen so that view
 * geometry gives exact expected numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Combat.Controllers;
using _Project.Develop.Runtime.Gameplay.Combat.Shooting;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Guests.Spawning;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Interaction.Requirements;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Gameplay.Placement;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    /// <summary>
    /// The hero of a started run (built by the scene through HeroFactory), test props from
    /// tests/Game.Tests/Resources/Tests placed in front of it, and the keyboard and mouse.
    /// </summary>
    public class InteractionTests
    {
        /// <summary>
        /// Read again on every access, so it always names the hero of the run that is currently
        /// playing.
        /// </summary>
        private static Hero Hero => Resolve<MainHeroHolderService>().Hero;

        private static float Health() => Hero.CurrentValue.Value;

        private static T Resolve<T>()
        {
            // Single throws unless exactly one bootstrap is loaded, so every test depends on Play
            // having built exactly one gameplay scene.
            var bootstrap = Object.FindObjectsByType<GameplaySceneBootstrap>(FindObjectsSortMode.None).Single();
            // Services come from the bootstrap's own _container field, so a test gets the same
            // instances the scene uses, not new ones.
            return ((DIContainer)Field(bootstrap, "_container")).Resolve<T>();
        }

        /// <summary>
        /// Each test prop is a named child of the Props resource; Place clones that child rather
        /// than the whole Props object.
        /// </summary>
        private static GameObject Prop(string name) => Resources.Load<GameObject>("Tests/Props").transform.Find(name).gameObject;

        private static GameObject Place(string name, Vector3 position)
            => Object.Instantiate(Prop(name), position, Quaternion.identity);

        /// <summary>
        /// Starts a run and looks 45° down, so the view centre meets the floor 1.6 m ahead.
        /// </summary>
        private static void PlayLookingDown()
        {
            TestGame.Play();
            Look(0f, -450f);
        }

        /// <summary>
        /// A new empty block is filled from the renderer. A renderer whose block never set
        /// _OutlineWidth reads as 0, which the tests take to mean "not targeted".
        /// </summary>
        private static float OutlineWidth(GameObject target)
        {
            var block = new MaterialPropertyBlock();
            target.GetComponent<Renderer>().GetPropertyBlock(block);
            return ((Dictionary<string, float>)Field(block, "_floats")).TryGetValue("_OutlineWidth", out float width) ? width : 0f;
        }

        /// <summary>
        /// The lectern at x 0.5 is within the view cone and is targeted first. The matches, placed
        /// exactly at the aim point 1.6 m ahead, then take over the outline.
        /// </summary>
        [Fact]
        public void AimedInteractableShowsItsHintAndOutlineAndRunsItsActionsOnItsKey()
        {
            PlayLookingDown();
            GameObject lectern = Place("Lectern", new Vector3(0.5f, 0.5f, 1.6f));
            // A short wait lets the scanner update its target before the hint and outline are
            // read.
            Host.Program.Wait(0.1f);

            Assert.Contains("Зажечь свечу", Host.Program.Screen());
            Assert.Equal(2f, OutlineWidth(lectern));

            TestGame.Press("e");
            // Without carried matches the requirement fails, so only the rejection message is
            // logged and the success action does not run.
            Assert.Contains("Log: Нужны спички", TestGame.Log);
            Assert.DoesNotContain("Log: Свеча зажжена", TestGame.Log);

            GameObject matches = Place("Matches", new Vector3(0f, 0.15f, 1.6f));
            Host.Program.Wait(0.1f);
            Assert.Contains("Взять спички", Host.Program.Screen());
            // Once the matches sit at the view centre they become the target, so the lectern's
            // outline is cleared back to 0.
            Assert.Equal(0f, OutlineWidth(lectern));
            Assert.Equal(2f, OutlineWidth(matches));

            TestGame.Press("leftButton");
            Assert.Same(matches.GetComponent<Rigidbody>(), Hero.CarriedItem?.Body);

            // The same key on the lectern now succeeds, because the hero is carrying the matches
            // the requirement needs.
            TestGame.Press("e");
            Assert.Contains("Log: Свеча зажжена", TestGame.Log);
        }

        /// <summary>
        /// Progress of the hold ring as a fraction: 0 is empty and 1 is full.
        /// </summary>
        private static float Ring() => (float)Field(Resolve<GameplayUIRoot>().HoldProgress, "_progress");

        [Fact]
        public void HoldingTheKeyOnADeliveryBoxFillsTheRingAndOpensIt()
        {
            PlayLookingDown();
            // Built through the ItemFactory rather than cloned with Place, so it gets the setup
            // the factory applies.
            GameObject box = Resolve<ItemFactory>().Create(Prop("Box"), new Vector3(0f, 0f, 1.6f), Quaternion.identity);
            Host.Program.Wait(0.2f);
            Assert.Contains("(зажать) — распаковать", Host.Program.Screen());

            // InputDriver keeps the key down until Release, unlike TestGame.Press, which is a
            // single tap.
            InputDriver.Press("e");
            Host.Program.Wait(1f);
            // About 0.5 after 1 s means the ring fills in roughly 2 s.
            Assert.InRange(Ring(), 0.45f, 0.55f);
            Assert.True(box != null);

            // After 2.1 s in total the hold has completed, and releasing the key afterwards does
            // not undo the opening.
            Host.Program.Wait(1.1f);
            InputDriver.Release("e");
            Host.Program.Wait(0.1f);
            Assert.True(box == null);
            Assert.Equal(0f, Ring());
            // Opening the box destroys it and leaves exactly one Matches object in the scene.
            Assert.Single(Object.FindObjectsByType<Matches>(FindObjectsSortMode.None));
        }

        [Fact]
        public void CarriedItemFollowsTheHoldPointAndIsThrownTowardTheAimPointOrDropped()
        {
            PlayLookingDown();
            Rigidbody matches = Place("Matches", new Vector3(0f, 0.15f, 1.6f)).GetComponent<Rigidbody>();
            // A default BoxCollider is 1 m wide, so the wall's near face is at z 2.0. That caps
            // how far the thrown item can travel past the aim point at z 1.6.
            new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0.5f, 2.5f);
            Transform hold = Eyes.Find("CarryHoldPoint");

            TestGame.Press("leftButton");
            Host.Program.Wait(1f);
            Assert.Same(matches, Hero.CarriedItem.Body);
            // After 1 s of carrying, the item has settled within 0.1 m of the hold point under the
            // eyes.
            Assert.True(Vector3.Distance(matches.position, hold.position) < 0.1f);

            // The aim point is the floor at the view centre; the wall behind it stops the item.
            Vector3 toAim = new Vector3(0f, 0f, 1.6f) - matches.position;
            TestGame.Press("rightButton");
            Assert.Null(Hero.CarriedItem);
            // Damping is set to 0 for the throw, so the flight is not slowed.
            Assert.Equal(0f, matches.linearDamping);
            // The check is horizontal only: gravity bends the path down, but the heading must be
            // within 2° of the aim point.
            Assert.True(Vector3.Angle(Flat(matches.linearVelocity), Flat(toAim)) < 2f);
            Host.Program.Wait(1.5f);
            // The item lands between the aim point (z 1.6) and the wall face (z 2.0).
            Assert.InRange(matches.position.z, 1.6f, 2f);

            // Picked up again, it has its own damping back.
            TestGame.Press("leftButton");
            // Picking the item up again restores its own damping of 0.5 straight away, before any
            // frame has passed.
            Assert.Equal(0.5f, matches.linearDamping);
            Host.Program.Wait(1f);
            // Q drops the item rather than throwing it, so it falls straight down from the hold
            // point.
            TestGame.Press("q");
            Host.Program.Wait(1f);
            Assert.Null(Hero.CarriedItem);
            // The matches rest at 0.15 m, which is their own resting height; the check is to 2
            // decimals.
            Assert.Equal(0.15f, matches.position.y, 2);
            Assert.True(Vector3.Distance(Flat(hold.position), Flat(matches.position)) < 0.1f);
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>
        /// Returns null when no preview exists, and throws if there is more than one.
        /// </summary>
        private static GameObject Preview() => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .SingleOrDefault(t => t.name == "PlacementPreview")?.gameObject;

        private static Color PreviewColor() => Preview().GetComponent<Renderer>().sharedMaterial.color;

        [Fact]
        public void PlacementPreviewFollowsTheAimTurnsAndConfirmsOrCancels()
        {
            PlayLookingDown();
            GameObject chair = Resolve<ItemFactory>().Create(Prop("Chair"), new Vector3(0f, 0f, 1.6f), Quaternion.identity);
            var placement = Resources.Load<PlacementConfig>("Configs/Gameplay/Placement/PlacementConfig");
            TestGame.Press("leftButton");
            Host.Program.Wait(0.5f);
            Assert.Same(chair.GetComponent<Rigidbody>(), Hero.CarriedItem.Body);

            // R enters placement mode. The preview takes the valid colour and the carried chair's
            // own renderer is hidden.
            TestGame.Press("r");
            Assert.Equal(placement.ValidColor, PreviewColor());
            Assert.False(chair.GetComponent<Renderer>().enabled);
            Vector3 first = Preview().transform.position;
            // Look(100, 0) turns about 10° right, at the same 10 units per degree that makes -450
            // a 45° tilt, so the preview moves more than 0.2 m along x.
            Look(100f, 0f);
            Assert.True(Preview().transform.position.x > first.x + 0.2f);
            TestGame.Press("e");
            // One E press turns the preview by exactly one RotationStep.
            Assert.Equal(placement.RotationStep, Preview().transform.eulerAngles.y, 2);

            Vector3 spot = Preview().transform.position;
            TestGame.Press("leftButton");
            Assert.Null(Hero.CarriedItem);
            Assert.Null(Preview());
            Assert.True(chair.GetComponent<Renderer>().enabled);
            Assert.True(chair.GetComponent<Placeable>().IsPlaced);
            // The chair is put exactly where the preview stood, with the preview's rotation.
            Assert.Equal(spot, chair.transform.position);
            Assert.Equal(placement.RotationStep, chair.transform.eulerAngles.y, 2);
            var obstacle = chair.GetComponent<UnityEngine.AI.NavMeshObstacle>();
            // A placed chair carves the navigation mesh through an enabled NavMeshObstacle.
            Assert.True(obstacle.enabled && obstacle.carving);

            // Carried again and placement left with its key: still in hand, nothing placed.
            TestGame.Press("leftButton");
            // Picking the chair up unplaces it and switches its obstacle off again.
            Assert.False(chair.GetComponent<Placeable>().IsPlaced);
            Assert.False(obstacle.enabled);
            TestGame.Press("r");
            Assert.NotNull(Preview());
            // A second R leaves placement: the preview is removed, the chair is shown again and
            // stays in hand.
            TestGame.Press("r");
            Assert.Null(Preview());
            Assert.True(chair.GetComponent<Renderer>().enabled);
            Assert.NotNull(Hero.CarriedItem);
        }

        [Fact]
        public void ItemsFromTheItemFactoryRegisterTheirGuestActivitiesOnceInPlace()
        {
            TestGame.Play();
            var registry = Resolve<GuestActivityRegistry>();
            // The one the guest spawner chooses from.
            Assert.Same(registry, Field(Resolve<GuestSpawner>(), "_activities"));
            // Only this chair comes from the ItemFactory; the copy is a plain clone of the same
            // prop.
            GameObject chair = Resolve<ItemFactory>().Create(Prop("Chair"), new Vector3(1f, 0f, 2f), Quaternion.identity);
            GameObject copy = Place("Chair", new Vector3(-1f, 0f, 2f));
            // Nothing is registered before placement, even for the factory-made chair.
            Assert.Empty(registry.GetActivities(GuestActivityType.Rest));

            chair.GetComponent<Placeable>().TryPlace(new Vector3(1f, 0f, 2f), Quaternion.identity);
            copy.GetComponent<Placeable>().TryPlace(new Vector3(-1f, 0f, 2f), Quaternion.identity);
            // Single proves that only the factory-made chair registered its Rest activity after
            // placement; the cloned copy did not.
            Assert.Same(chair.GetComponent<GuestActivity>(), registry.GetAvailable(GuestActivityType.Rest).Single());

            chair.GetComponent<Carryable>().TryBeginCarry();
            // Starting to carry the chair removes its activity from the registry.
            Assert.Empty(registry.GetActivities(GuestActivityType.Rest));
        }

        /// <summary>
        /// What the hero's shooter strikes: its Hit events, recorded by collider name.
        /// </summary>
        private static List<string> Hits()
        {
            // Reaches through the created hero's controller list to its single shooting
            // controller, then to that controller's RaycastShooter.
            var created = (HeroCreationResult)Field(Object.FindObjectsByType<GameplaySceneBootstrap>(FindObjectsSortMode.None).Single(), "_createdHero");
            var shooting = ((Controller[])Field(created.Controller, "_controllers")).OfType<HeroShootingController>().Single();
            var hits = new List<string>();
            ((RaycastShooter)Field(shooting, "_shooter")).Hit.Subscribe(hit => hits.Add(hit.collider.name + " " + hit.distance.ToString("0.0")));
            // The list keeps filling as later shots hit, because the subscription stays live.
            return hits;
        }

        private static GameObject Block(string name, Vector3 position, float size = 1f)
        {
            var block = new GameObject(name).AddComponent<BoxCollider>();
            block.transform.position = position;
            // Each block is 1 m tall; size sets only its width and depth.
            block.size = new Vector3(size, 1f, size);
            return block.gameObject;
        }

        [Fact]
        public void FireShootsARayFromTheViewThatReportsTheFirstThingItStrikes()
        {
            TestGame.Play();
            var hits = Hits();
            // The eyes are at y 1.6 and z 0, so the Near block's front face is 4.5 m away along a
            // level shot.
            Block("Near", new Vector3(0f, 1.6f, 5f));
            Block("Far", new Vector3(0f, 1.6f, 8f));

            TestGame.Press("f");
            // 10° down the shot passes under both and meets the floor.
            Look(0f, -100f);
            TestGame.Press("f");

            // Each shot reports only its first hit: Far is never reported behind Near.
            Assert.Equal(new[] { "Near 4.5", "Floor 9.2" }, hits);
        }

        [Fact]
        public void DamageLowersHealthAndAtZeroTheHeroDiesDropsItsItemAndLosesControl()
        {
            PlayLookingDown();
            Place("Matches", new Vector3(0f, 0.15f, 1.6f));
            TestGame.Press("leftButton");

            // From 100 health, 30 damage leaves 70.
            Hero.TakeDamage(30f);
            Assert.Equal(70f, Health());
            Assert.False(Hero.LifeCycle.IsDead.Value);

            Hero.TakeDamage(80f);
            // The 80 damage would go below zero, but health is clamped at 0 and the hero dies.
            Assert.Equal(0f, Health());
            Assert.True(Hero.LifeCycle.IsDead.Value);
            Assert.Null(Hero.CarriedItem);
            Assert.False(Resolve<GameplayUIRoot>().Crosshair.gameObject.activeSelf);
            Vector3 eyes = Eyes.position;
            InputDriver.Press("w");
            Host.Program.Wait(0.5f);
            InputDriver.Release("w");
            Look(300f, 0f);
            // After death neither movement nor look input moves the eyes, and the view keeps
            // pointing straight ahead.
            Assert.Equal(eyes, Eyes.position);
            Assert.Equal(0f, Eyes.forward.x, 3);
        }

        /// <summary>
        /// A point 1.5 m from the eyes, the given angle right of the view centre.
        /// </summary>
        private static Vector3 At(float degrees, float distance = 1.5f)
            => Eyes.position + Quaternion.Euler(0f, degrees, 0f) * Vector3.forward * distance;

        private static bool Targeted(GameObject prop)
        {
            // Waits for a scanner update, then counts any outline width above 0 as targeted.
            Host.Program.Wait(0.1f);
            return OutlineWidth(prop) > 0f;
        }

        [Fact]
        public void ScannerTakesTargetsInItsViewAngleAndInSightAndKeepsTheCurrentOneWithinTheMargin()
        {
            TestGame.Play();
            // Targeted at 24° but not at 26°, so the scanner's view angle ends between the two.
            GameObject first = Place("Lectern", At(24f));
            Assert.True(Targeted(first));
            first.transform.position = At(26f);
            Assert.False(Targeted(first));

            first.transform.position = At(0f);
            // A wall at 0.7 m stands between the eyes and the lectern at 1.5 m and breaks line of
            // sight; destroying it restores the target.
            GameObject wall = Block("Wall", At(0f, 0.7f));
            Assert.False(Targeted(first));
            Object.Destroy(wall);
            Assert.True(Targeted(first));

            // A rival 1.5° nearer the centre does not take over; 2.5° nearer (over the 2° margin) does.
            first.transform.position = At(10f, 2f);
            Assert.True(Targeted(first));
            // The rival at -8.5° is 1.5° nearer the centre than the first lectern at 10°, which is
            // within the margin, so the current target is kept.
            GameObject rival = Place("Lectern", At(-8.5f, 2f));
            Assert.True(Targeted(first));
            Assert.False(Targeted(rival));
            // At -7.5° the rival is 2.5° nearer, which is over the margin, so it takes the target.
            rival.transform.position = At(-7.5f, 2f);
            Assert.True(Targeted(rival));
            Assert.False(Targeted(first));
        }

        [Fact]
        public void RequirementsRejectWithTheirReasonAndRunTheRejectedActionsUntilMet()
        {
            TestGame.Play();
            GameObject door = Place("Door", At(0f));
            var interactable = door.GetComponent<InteractableObject>();

            // The Key child is inactive, so the requirement rejects with its message and runs the
            // rejected actions, which log the knock.
            InteractionResult result = TestGame.Await(interactable.InteractAsync(Hero, default));
            Assert.Equal(InteractionStatus.Rejected, result.Status);
            Assert.Equal("Дверь заперта", result.Message);
            Assert.Contains("Log: Стук в дверь", TestGame.Log);
            Assert.False(interactable.CanInteract(Hero));

            // Activating the Key child meets the ObjectActiveRequirement, so the same call now
            // succeeds.
            door.transform.Find("Key").gameObject.SetActive(true);
            Assert.True(interactable.CanInteract(Hero));
            Assert.True(TestGame.Await(interactable.InteractAsync(Hero, default)).IsSuccess);
            Assert.Contains("Log: Дверь открыта", TestGame.Log);

            // A switched-off requirement leaves the door unavailable, without the rejected actions.
            door.GetComponentInChildren<ObjectActiveRequirement>(false).enabled = false;
            TestGame.Log.Clear();
            Assert.Equal(InteractionStatus.Unavailable, TestGame.Await(interactable.InteractAsync(Hero, default)).Status);
            Assert.DoesNotContain("Log: Стук в дверь", TestGame.Log);
        }

        [Fact]
        public void HoldStopsWhenTheKeyIsReleasedOrTheAimLeavesTheBox()
        {
            PlayLookingDown();
            GameObject box = Resolve<ItemFactory>().Create(Prop("Box"), new Vector3(0f, 0f, 1.6f), Quaternion.identity);

            InputDriver.Press("e");
            Host.Program.Wait(1.5f);
            InputDriver.Release("e");
            Host.Program.Wait(0.1f);
            // Releasing after 1.5 s, before the roughly 2 s fill, resets the ring to 0 and leaves
            // the box unopened.
            Assert.Equal(0f, Ring());

            InputDriver.Press("e");
            Host.Program.Wait(1.5f);
            Assert.InRange(Ring(), 0.7f, 0.8f);
            // Turning the aim away from the box during a hold also resets the ring to 0.
            Look(500f, 0f);
            Assert.Equal(0f, Ring());
            Look(-500f, 0f);
            // Looking back at the box and holding 1 s more does not open it, because the progress
            // started over rather than resuming from 0.75.
            Host.Program.Wait(1f);
            InputDriver.Release("e");
            Host.Program.Wait(0.1f);
            Assert.Equal(0f, Ring());
            Assert.True(box != null);
        }

        [Fact]
        public void AChairWhoseSeatIsTakenRefusesToBeCarried()
        {
            PlayLookingDown();
            GameObject chair = Resolve<ItemFactory>().Create(Prop("Chair"), new Vector3(0f, 0f, 1.6f), Quaternion.identity);
            chair.GetComponent<Placeable>().TryPlace(new Vector3(0f, 0f, 1.6f), Quaternion.identity);
            var seat = chair.GetComponentInChildren<GuestPoint>(false);
            var config = Resources.Load<GuestConfig>("Configs/Gameplay/Guests/GuestConfig");
            var guest = new Guest(Resolve<CharacterFactory>().Create(config.CharacterConfig, config.GravityConfig, new Vector3(3f, 0f, 3f)), new GuestState(false));
            // A guest reserves the chair's seat, and a reserved seat stops the placed chair from
            // being picked up.
            Assert.True(seat.TryReserve(guest));

            TestGame.Press("leftButton");
            Assert.Null(Hero.CarriedItem);
            Assert.True(chair.GetComponent<Placeable>().IsPlaced);

            // Once the guest releases the seat, the same click carries the chair.
            seat.Release(guest);
            TestGame.Press("leftButton");
            Assert.Same(chair.GetComponent<Rigidbody>(), Hero.CarriedItem.Body);
        }

        [Fact]
        public void PlacementOnABlockedSpotIsShownInvalidAndRefused()
        {
            PlayLookingDown();
            GameObject chair = Resolve<ItemFactory>().Create(Prop("Chair"), new Vector3(0f, 0f, 1.6f), Quaternion.identity);
            TestGame.Press("leftButton");
            Host.Program.Wait(0.5f);
            // The 0.2 m post at x 0.35 overlaps the chair's footprint, so the preview shows the
            // invalid colour.
            GameObject post = Block("Post", new Vector3(0.35f, 0.5f, 1.6f), 0.2f);
            TestGame.Press("r");
            Assert.Equal(Resources.Load<PlacementConfig>("Configs/Gameplay/Placement/PlacementConfig").InvalidColor, PreviewColor());

            // Confirming on an invalid spot is refused: the preview stays up and the chair stays
            // in hand, unplaced.
            TestGame.Press("leftButton");
            Assert.NotNull(Preview());
            Assert.NotNull(Hero.CarriedItem);
            Assert.False(chair.GetComponent<Placeable>().IsPlaced);

            Object.Destroy(post);
            // After the post is destroyed, a short wait lets the preview update before confirming,
            // and the placement then succeeds.
            Host.Program.Wait(0.1f);
            TestGame.Press("leftButton");
            Assert.True(chair.GetComponent<Placeable>().IsPlaced);
        }

        [Fact]
        public void ShotsBeyondTheRangeOrAtMaskedLayersOrTriggersMiss()
        {
            TestGame.Play();
            var hits = Hits();
            // Layer 2 is Unity's built-in Ignore Raycast layer, so the shot passes through this
            // block.
            Block("Masked", new Vector3(0f, 1.6f, 3f)).layer = 2;
            Block("Trigger", new Vector3(0f, 1.6f, 4f)).GetComponent<BoxCollider>().isTrigger = true;
            // The Beyond block's face is at 100.5 m, out of range, so the first shot reports
            // nothing.
            Block("Beyond", new Vector3(0f, 1.6f, 101f));

            TestGame.Press("f");
            Assert.Empty(hits);

            Block("Within", new Vector3(0f, 1.6f, 100f));
            TestGame.Press("f");
            // The Within block's face at 99.5 m is inside the range, and it is the only hit
            // reported.
            Assert.Equal(new[] { "Within 99.5" }, hits);
        }
    }
}
