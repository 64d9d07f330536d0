/*
 * Tests guest behaviour by building the gameplay scene afresh for each run. Build registers a
 * scene factory that instantiates the host's scene prefab into _root and then runs the test's own
 * setup. Play or PlayExpansion then starts the run through the menu, and OpenDoors starts the
 * shift and opens the entrance so guests begin to be admitted. Tests advance simulated time with
 * Host.Program.Wait or WaitUntil, drive input, and read or set private state through Field and
 * SetField. Config assets loaded from Resources are edited in place, and several tests start two
 * runs one after the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Candles;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Confession;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Controllers;
using _Project.Develop.Runtime.Gameplay.Guests.Factories;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Offerings;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    /// <summary>
    /// Guests in the host's gameplay scene. Each test adds the church objects its job needs, as a
    /// scene would hold them (prefabs under Church/), opens the doors through the day cycle and
    /// plays on with frames and input.
    /// </summary>
    public class GuestTests
    {
        /// <summary>
        /// Set only inside the scene factory. Child, Add and Product parent their objects under it,
        /// so they are meant to be called from a build callback.
        /// </summary>
        private static GameObject _root;

        /// <summary>The guests on their visit, as the spawner keeps them.</summary>
        private static List<Guest> Guests =>
            ((Dictionary<AIGuestController, Guest>)Field(Field(Day, "_spawner"), "_controllers")).Values.ToList();

        /// <summary>Runs frames up to the next admission and returns the new guest before its first decision.</summary>
        private static Guest NextGuest()
        {
            // Takes a snapshot before waiting and finds the newcomer by set difference. Single
            // fails if two guests arrive within the same wait.
            List<Guest> known = Guests;
            TestGame.WaitUntil(() => Guests.Except(known).Any());
            return Guests.Except(known).Single();
        }

        /// <summary>The gameplay scene is the host's, with what <paramref name="build"/> adds.</summary>
        private static void Build(Action build)
        {
            // Registered under the name the game loads, so starting a run builds the scene through
            // this factory.
            SceneManager.RegisterScene("GameplayScene", () =>
            {
                _root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/GameplayScene"));
                // Dropping the "(Clone)" suffix lets tests find the bootstrap under the name
                // "GameplayScene".
                _root.name = "GameplayScene";
                build();
            });
        }

        private static void Start(string button)
        {
            TestGame.Click(button);
            // Tests continue only after the scene's start line is logged.
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
        }

        /// <summary>A new run without church development (the legacy rules).</summary>
        private static void Play(Action build)
        {
            TestGame.Boot();
            Build(build);
            Start("Играть");
        }

        /// <summary>
        /// A continued run with church development: the component on the bootstrap object, one product
        /// per kind given, bought and explained in the save.
        /// </summary>
        private static void PlayExpansion(Action<ChurchProgressionConfig> build, params ChurchProductKind[] owned)
        {
            TestGame.Reset();
            var save = new ChurchRunSave { IntroExplained = true, ExpansionExplained = true };
            // Purchased holds kind names as strings. Product uses the same string as its Id, so
            // each owned kind matches one unlock object.
            save.Purchased.AddRange(owned.Select(kind => kind.ToString()));
            PlayerPrefs.SetString(ChurchDevelopment.SaveKey, JsonUtility.ToJson(save));
            PlayerPrefs.Save();
            // The save is written before the restart, so the menu sees it and Continue enters this
            // run.
            TestGame.Restart();
            Build(() =>
            {
                var config = ScriptableObject.CreateInstance<ChurchProgressionConfig>();
                foreach (ChurchProductKind kind in owned)
                    Product(kind.ToString(), kind);
                build(config);
                // Added after the test's setup has run, so any products that setup created are
                // among the unlocks gathered, inactive ones included.
                var development = _root.AddComponent<ChurchDevelopment>();
                SetField(development, "_config", config);
                SetField(development, "_products", _root.GetComponentsInChildren<ChurchUnlock>(true));
            });
            Start("Продолжить");
        }

        private static void Product(string id, ChurchProductKind kind, params GameObject[] targets)
        {
            // Each product sits on an empty child named after its id. Targets are the objects it
            // governs, and none by default.
            var product = Child(id).gameObject.AddComponent<ChurchUnlock>();
            product.Id = id;
            product.Kind = kind;
            product.Targets = targets;
        }

        /// <summary>
        /// The arguments come in x, z, y order, since most objects sit on the floor.
        /// </summary>
        private static Transform Child(string name, float x = 0f, float z = 0f, float y = 0f)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(_root.transform);
            child.position = new Vector3(x, y, z);
            return child;
        }

        /// <summary>
        /// Loads a prefab from Church/, turns it by yaw about the up axis and parents it to the
        /// scene root.
        /// </summary>
        private static GameObject Add(string prefab, float x, float z, float yaw = 0f, float y = 0f) =>
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Church/" + prefab), new Vector3(x, y, z),
                Quaternion.Euler(0f, yaw, 0f), _root.transform);

        private static GameDayConfig Day1 => Resources.Load<GameDayConfig>("Configs/Gameplay/Days/Day1");
        /// <summary>
        /// Changes the private duration on the shared Day1 asset.
        /// </summary>
        private static void Shift(float seconds) => SetField(Day1, "_duration", seconds);

        private static void OpenDoors()
        {
            // On failure, the day's reason is shown as the assertion message.
            Assert.True(Day.TryStartShift(out string reason), reason);
            Assert.True(Day.TryUseEntrance(out reason), reason);
        }

        /// <summary>Turns the view onto a point with the mouse (a tenth of a degree per unit).</summary>
        private static void LookAt(Vector3 point)
        {
            Vector3 from = Eyes.forward, to = (point - Eyes.position).normalized;
            // Yaw is the signed difference between the current and the target heading. For
            // example, a target 45° to the right gives 45, sent as 450 mouse units.
            float yaw = Mathf.DeltaAngle(MathF.Atan2(from.x, from.z) * Mathf.Rad2Deg, MathF.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            // Pitch is the difference of the two elevation angles taken from the y components,
            // scaled the same way.
            InputDriver.MoveMouse(new Vector2(yaw, (MathF.Asin(to.y) - MathF.Asin(from.y)) * Mathf.Rad2Deg) * 10f);
            // A short wait lets the look take effect before the next input.
            Host.Program.Wait(0.1f);
        }

        [Fact]
        public void OpenDoorsAdmitGuestsFromTheSpawnConfigAtTheDayIntervalUpToTheSeats()
        {
            Play(() => { Add("Counter", 0f, 6f); Add("Chair", -3f, 9f); Add("Chair", 3f, 9f); });
            OpenDoors();

            // At 7.9 s nobody has come in and at 8.2 s one guest has, so the first admission falls
            // between the two.
            Host.Program.Wait(7.9f);
            Assert.Empty(Guests);
            Host.Program.Wait(0.3f);
            Guest first = Assert.Single(Guests);
            // The spawn config's guest: an offering to leave and the sermon to hear.
            Assert.True(first.HasOffering);
            Assert.Contains(first.Needs.Preferences, need => need.Type == GuestActivityType.Rest);
            // Still one guest at 17.8 s and two at 18.2 s, so the second comes about ten seconds
            // after the first.
            Host.Program.Wait(9.6f);
            Assert.Single(Guests);
            Host.Program.Wait(0.4f);
            Assert.Equal(2, Guests.Count);
            Host.Program.Wait(15f);
            // With two chairs, no third guest arrives even after 15 s more, and the day reports a
            // limit of 2.
            Assert.Equal(2, Guests.Count);
            Assert.Equal(2, Day.GuestLimit);
        }

        [Fact]
        public void PrestigeLevelCapsAdmissionsAndTheDayLimitHolds()
        {
            PlayExpansion(config =>
            {
                // Guests arrive every second with at most two at a time, so even with three chairs
                // only two are inside after 20 s.
                config.Levels = new[] { new ChurchProgressionConfig.PrestigeLevel { GuestInterval = 1f, ConcurrentGuests = 2 } };
                Add("Chair", -3f, 9f); Add("Chair", 0f, 9f); Add("Chair", 3f, 9f);
            }, ChurchProductKind.Sermon);
            OpenDoors();
            Host.Program.Wait(20f);
            Assert.Equal(2, Guests.Count);

            Play(() =>
            {
                // The second run allows one guest a day. After that guest leaves, 5 s more bring
                // nobody, while the limit still reads 2 for the two chairs.
                SetField(Day1, "_maxGuestsPerDay", 1);
                SetField(Day1, "_guestInterval", 1f);
                Add("Chair", -3f, 9f); Add("Chair", 3f, 9f);
            });
            OpenDoors();
            Guest only = NextGuest();
            TestGame.WaitUntil(() => only.IsDestroyed);
            Host.Program.Wait(5f);
            Assert.Empty(Guests);
            Assert.Equal(2, Day.GuestLimit);
        }

        [Fact]
        public void AGuestReservesAFreeActivityAndWalksThereOnTheNavMesh()
        {
            PlayExpansion(_ => Add("Chair", 3f, 8f), ChurchProductKind.Sermon);
            var chair = TestGame.Find<SitOnChairAction>("Chair(Clone)");
            GuestPoint point = chair.GetComponent<GuestActivity>().Point;
            OpenDoors();

            Guest guest = NextGuest();
            Host.Program.Wait(0.2f);
            // The chair's point is reserved for the guest within 0.2 s of its admission.
            Assert.True(point.IsReservedBy(guest));
            Vector3 start = guest.Position;
            Host.Program.Wait(1f);
            // Towards the chair's point at the body config's 2 m/s.
            Assert.Equal(2f, Vector3.Distance(start, guest.Position), 1);
            // After one second the guest is at least 1.9 m closer to the point, so it is heading
            // straight for it.
            Assert.True(Vector3.Distance(guest.Position, point.Position) < Vector3.Distance(start, point.Position) - 1.9f);
            TestGame.WaitUntil(() => guest.IsSeated);
            Assert.True(chair.IsWaitingForSermon);
            // A seated guest is placed 0.5 m above the chair's origin.
            Assert.Equal(chair.transform.position + Vector3.up * 0.5f, guest.Position);
            // Seated, the guest's view turns toward the hero.
            Host.Program.Wait(1f);
            Transform view = guest.Character.transform.Find("View");
            Vector3 toHero = Vector3.ProjectOnPlane(Eyes.position - view.position, Vector3.up);
            // The view must be at least 10° nearer to the hero than its parent's forward is, so
            // the view turns, not the whole body.
            Assert.True(Vector3.Angle(view.forward, toHero) < Vector3.Angle(view.parent.forward, toHero) - 10f);
        }

        [Fact]
        public void AStuckGuestGivesUpAfterItsTimeoutAndWithNothingFreeWandersInExpansion()
        {
            GuestPoint point = null;
            PlayExpansion(_ =>
            {
                point = Add("Chair", 5f, 15f).GetComponent<GuestActivity>().Point;
                // The wall's faces are at x 3.3 and 3.7, between the entrance and the chair at x
                // 5, so the guest cannot reach the chair.
                Child("Wall", 3.5f, 15f, 1f).gameObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 2f, 6f);
            }, ChurchProductKind.Sermon);
            OpenDoors();
            Guest guest = NextGuest();
            TestGame.WaitUntil(() => TestGame.Log.Contains("Warning: [GuestNavigation] Нет продвижения к Point; путь: PathComplete."));
            // The guest stops just short of the wall, and its point has been released.
            Assert.InRange(guest.Position.x, 2.8f, 3.1f);
            Assert.True(point.IsFree);
            // Three walks that fail end the visit.
            TestGame.WaitUntil(() => guest.IsDestroyed);
            Assert.Equal(3, TestGame.Log.Count(line => line.StartsWith("Warning: [GuestNavigation] Нет продвижения")));
            Assert.Contains("Warning: [Guest] Уходит недовольным: Не удалось дойти до выбранной точки.", TestGame.Log);

            Transform wander = null;
            PlayExpansion(_ =>
            {
                wander = Child("Wander", -4f, 11f);
                // The second run has no activities, and the route's wander points are replaced
                // with a single child.
                SetField(_root.GetComponentInChildren<GuestRoute>(false), "_wanderPoints", new[] { wander });
            }, ChurchProductKind.Sermon);
            OpenDoors();
            guest = NextGuest();
            TestGame.WaitUntil(() => Vector3.Distance(guest.Position, wander.position) < 0.2f);
            // Wandering when nothing is free does not make the guest dissatisfied.
            Assert.False(guest.Needs.IsDissatisfied);
        }

        [Fact]
        public void TheSermonReadAtThePulpitPaysTheSeatedListenerAndRecordsTheTutorialFact()
        {
            SitOnChairAction chair = null;
            PlayExpansion(_ =>
            {
                // The chair is turned to face back toward the pulpit, which stands between it and
                // the hero.
                chair = Add("Chair", -1f, 4f, 180f).GetComponent<SitOnChairAction>();
                Add("Pulpit", 0f, 1.5f, 180f);
            }, ChurchProductKind.Sermon);
            // The pulpit's Book child is the target the test aims at when restarting the sermon.
            Transform book = TestGame.Find<ReadSermonAction>("Pulpit(Clone)").transform.Find("Book");
            OpenDoors();
            Guest guest = NextGuest();
            TestGame.WaitUntil(() => guest.IsSeated);
            // The wallet is read once the guest is seated, so the sermon's payment can be checked
            // against it.
            int wallet = guest.Money;

            // Pressing e begins the sermon, so the chair stops waiting for one.
            TestGame.Press("e");
            Assert.False(chair.IsWaitingForSermon);
            // Walking away from the pulpit breaks the sermon off.
            Hold("s", 0.4f);
            Assert.True(chair.IsWaitingForSermon);
            // Returns to the pulpit, aims at the book and starts again. The 10.3 s wait lets the
            // sermon run to its end.
            Hold("w", 0.4f);
            LookAt(book.position);
            TestGame.Press("e");
            Host.Program.Wait(10.3f);

            Assert.InRange(Day.ChurchBudget, 9, 12);
            // The amount paid moves from the guest's wallet to the church budget and is shown in
            // the floating reward text.
            Assert.Equal(wallet - Day.ChurchBudget, guest.Money);
            var reward = TestGame.Find<FloatingOrderReward>("Sermon reward");
            Assert.Equal($"+${Day.ChurchBudget}", reward.GetComponent<TMPro.TMP_Text>().text);
            Assert.Contains("sermon", ChurchDevelopment.Current.Save.TutorialFacts);
            TestGame.WaitUntil(() => !guest.IsSeated);
            // Afterwards the guest stands up and counts Rest as completed.
            Assert.Contains(GuestActivityType.Rest, guest.Needs.Completed);
        }

        [Fact]
        public void TheOfferingLeftOnTheCounterIsPickedUpOpenedByHoldingAndSoldAfterClosing()
        {
            OfferingReception counter = null;
            Play(() =>
            {
                Shift(30f);
                counter = Add("Counter", 0f, 2f).GetComponent<OfferingReception>();
                Add("Chair", 3f, 8f);
                // The station is given the day, so it can check whether the church has closed.
                SetField(Add("Station", 1.7f, -0.35f).GetComponent<AfterHoursStation>(), "_day", Day);
            });
            OpenDoors();
            Guest guest = NextGuest();
            // The guest leaves its offering on the counter, which holds it and becomes occupied.
            TestGame.WaitUntil(() => counter.IsOccupied);
            Assert.False(guest.HasOffering);
            OfferingBox box = UnityEngine.Object.FindObjectsByType<OfferingBox>(FindObjectsSortMode.None).Single();
            Host.Program.Wait(0.5f);

            // A left click takes the box off the counter. Looking 45° down and pressing q puts it
            // on the floor.
            TestGame.Press("leftButton");
            Assert.False(counter.IsOccupied);
            InputDriver.MoveMouse(new Vector2(0f, -450f));
            TestGame.Press("q");
            Host.Program.Wait(1f);
            LookAt(box.transform.position);
            // 1.5 s of holding is not enough. After 3.7 s in all the box is opened and destroyed,
            // which Unity's == null reports.
            Hold("e", 1.5f);
            Assert.False(box.IsOpened);
            Hold("e", 2.2f);
            Assert.True(box == null);
            OpenedOffering offering = UnityEngine.Object.FindObjectsByType<OpenedOffering>(FindObjectsSortMode.None).Single();

            LookAt(offering.transform.position);
            TestGame.Press("leftButton");
            Assert.True(offering.GetComponent<Carryable>().IsCarried);
            // Into the station's tube: it takes offerings only once the church is closed.
            LookAt(new Vector3(5f, 1.6f, -0.35f));
            Host.Program.Wait(1f);
            TestGame.Press("q");
            Host.Program.Wait(1f);
            // While the shift is on, the station leaves the offering alone and the budget stays at
            // 0.
            Assert.True(offering != null);
            Assert.Equal(0, Day.ChurchBudget);
            TestGame.WaitUntil(() => Day.Phase == DayPhase.Closed);
            Host.Program.Wait(0.1f);
            // Once the church closes, the offering is consumed and adds 3 to the budget.
            Assert.True(offering == null);
            Assert.Equal(3, Day.ChurchBudget);
        }

        [Fact]
        public void AGuestWaitingAtTheBoothConfessesThroughItsYarnNode()
        {
            GameObject chair = null;
            ConfessionBooth booth = null;
            Play(() =>
            {
                Add("Counter", 3f, 8f);
                chair = Add("Chair", -3f, 9f);
                booth = Add("Booth", 0f, 2f).GetComponent<ConfessionBooth>();
                // The booth is given the scene's dialogue service.
                SetField(booth, "_dialogues", TestGame.Find<YarnDialogueService>("Dialogue"));
                // This guest comes to confess.
                SetField(Resources.Load<GuestConfig>("Configs/Gameplay/Guests/GuestConfig").OptionalNeeds[0], "_probability", 1f);
            });
            OpenDoors();
            Guest guest = NextGuest();
            // The seat is carried off: after its offering the guest can only confess.
            chair.SetActive(false);
            TestGame.WaitUntil(() => booth.IsWaitingForPlayer);

            // Aiming at the window and pressing e opens the dialogue. The second press moves it on
            // until the confession need is met.
            LookAt(booth.transform.Find("Window").position);
            TestGame.Press("e");
            Host.Program.Wait(1f);
            Assert.Contains("Прихожанин: Простите меня, я опоздал на службу.", Host.Program.Screen());
            TestGame.Press("e");
            TestGame.WaitUntil(() => guest.Needs.Completed.Contains(GuestActivityType.Confession));
            Assert.Contains("Log: [Confession] Потребность в исповеди выполнена.", TestGame.Log);
            // After the confession the booth is free again.
            Assert.False(booth.IsOccupied);
        }

        [Fact]
        public void SatisfiedGuestsQueueAtTheDonationSpotAndPayByTheirPatience()
        {
            GuestActivity spot = null;
            PlayExpansion(config =>
            {
                config.Levels = new[] { new ChurchProgressionConfig.PrestigeLevel { GuestInterval = 2f, ConcurrentGuests = 2 } };
                spot = Add("DonationSpot", -1f, 9f).GetComponent<GuestActivity>();
            }, ChurchProductKind.Donation);
            // The Wait child is the queue point used while another guest holds the spot.
            GuestPoint waiting = spot.transform.Find("Wait").GetComponent<GuestPoint>();
            OpenDoors();
            Guest first = NextGuest();
            Guest second = NextGuest();
            // While the first guest holds the spot, the second waits at the queue point.
            TestGame.WaitUntil(() => waiting.IsReservedBy(second) && Vector3.Distance(second.Position, waiting.Position) < 0.2f);
            Assert.True(spot.Point.IsReservedBy(first));

            TestGame.WaitUntil(() => first.IsDestroyed);
            // The first guest pays 4, and the log reports the shift's running total.
            Assert.Contains("Log: [Day] Пожертвование +$4. За смену: $4.", TestGame.Log);
            TestGame.WaitUntil(() => spot.Point.IsReservedBy(second) && Vector3.Distance(second.Position, spot.Point.Position) < 0.2f);
            float patience = second.Needs.Patience;
            // The payment depends on patience: 80 or more pays 4, 50 to 79 pays 2 and anything
            // lower pays 1. For example, a patience of 65 pays 2.
            int expected = patience >= 80f ? 4 : patience >= 50f ? 2 : 1;
            TestGame.WaitUntil(() => second.IsDestroyed);
            Assert.Equal(4 + expected, Day.DailyDonations);

            // The lower brackets: 45 patience less the walk gives 1, and 19 joins no queue.
            Guest third = NextGuest();
            third.Needs.SpendPatience(55f);
            Guest fourth = NextGuest();
            fourth.Needs.SpendPatience(81f);
            // Expected wallets: the third guest loses exactly 1 and the fourth pays nothing.
            var money = (third.Money - 1, fourth.Money);
            TestGame.WaitUntil(() => third.IsDestroyed && fourth.IsDestroyed);
            Assert.Equal(money, (third.Money, fourth.Money));

            // Out of patience on its way to the spot, a guest gives the spot up as it leaves.
            Guest fifth = NextGuest();
            TestGame.WaitUntil(() => spot.Point.IsReservedBy(fifth));
            fifth.Needs.SpendPatience(100f);
            TestGame.WaitUntil(() => fifth.Needs.IsDissatisfied);
            // The guest is dissatisfied but not yet gone, and the spot is already free.
            Assert.False(fifth.IsDestroyed);
            Assert.True(spot.Point.IsFree);
        }

        [Fact]
        public void TheDonationStickTakesACoinAtTheEighthPokeAndTheFinalSumAtTheLast()
        {
            PlayExpansion(_ =>
            {
                // A 60 s stay keeps the guest at the spot through every poke.
                SetField(Add("DonationSpot", 0f, 1.8f).GetComponent<GuestActivity>(), "_stayDuration", 60f);
                SetField(Add("Item", 0.4f, 0.8f, y: 0.1f).AddComponent<DonationStick>(), "_day", Day);
            }, ChurchProductKind.Donation);
            LookAt(TestGame.Find<DonationStick>("Item(Clone)").transform.position);
            // Picks up the stick before the doors open.
            TestGame.Press("leftButton");
            OpenDoors();
            Guest guest = NextGuest();
            TestGame.WaitUntil(() => Vector3.Distance(guest.Position, new Vector3(0f, 0f, 1.8f)) < 0.2f);
            // Aims at head height on the guest at the spot.
            LookAt(guest.Position + Vector3.up * 1.6f);
            float patience = guest.Needs.Patience;

            // Each poke is one tap followed by a 0.2 s wait.
            void Poke(int times)
            {
                for (int i = 0; i < times; i++)
                {
                    InputDriver.Tap("leftButton");
                    Host.Program.Wait(0.2f);
                }
            }

            Poke(7);
            Assert.Equal(0, Day.DailyForcedDonations);
            // Seven pokes take 7 patience and no coin. The eighth takes 1.
            Assert.Equal(patience - 7f, guest.Needs.Patience, 3);
            Poke(1);
            Assert.Equal(1, Day.DailyForcedDonations);
            // Pokes 9 to 57 take nothing more. The 58th brings forced donations to 5, and each
            // poke costs 1 patience.
            Poke(49);
            Assert.Equal(1, Day.DailyForcedDonations);
            Poke(1);
            Assert.Equal(5, Day.DailyForcedDonations);
            Assert.Equal(patience - 58f, guest.Needs.Patience, 3);
            Host.Program.Wait(0.5f);
            Assert.Equal("Гость обиделся и уходит после тычков.", guest.Needs.DissatisfactionReason);
            TestGame.WaitUntil(() => guest.IsDestroyed);
            // Forced money is kept apart from daily donations, which stay at 0, while the budget
            // receives the 5.
            Assert.Equal(0, Day.DailyDonations);
            Assert.Equal(5, Day.ChurchBudget);
        }

        [Fact]
        public void MatchesInHandLightCandlesAndTheStatueRitualCompletesWithItsChoir()
        {
            Candle left = null, right = null;
            StatueCandleRitual ritual = null;
            Play(() =>
            {
                // Both candles stand at a height of 1 m, and the statue's ritual is given the
                // pair.
                left = Add("Candle", -0.3f, 1.2f, y: 1f).GetComponent<Candle>();
                right = Add("Candle", 0.3f, 1.2f, y: 1f).GetComponent<Candle>();
                ritual = Child("Statue").gameObject.AddComponent<StatueCandleRitual>();
                SetField(ritual, "_candles", new[] { left, right });
                Add("Item", 0f, 0.6f, y: 0.1f).AddComponent<Matches>();
            });

            LookAt(left.transform.position);
            TestGame.Press("e");
            // Without matches, e does not light a candle.
            Assert.False(left.IsLit);
            LookAt(TestGame.Find<Matches>("Item(Clone)").transform.position);
            TestGame.Press("leftButton");
            LookAt(left.transform.position);
            TestGame.Press("e");
            Assert.True(left.IsLit);
            Assert.False(ritual.Completed);
            LookAt(right.transform.position);
            TestGame.Press("e");
            Assert.True(right.IsLit);
            // The ritual completes only once both candles are lit. Some audio source must then
            // hold the choir's first clip.
            Assert.True(ritual.Completed);
            AudioClip choir = Resources.Load<ChurchSoundBank>("Audio/ChurchSoundBank").Find(ChurchSound.Choir).Clips[0];
            Assert.Contains(UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), source => source.clip == choir);
        }

        [Fact]
        public void LitCandlesSlowPatienceLossAndAGuestOutOfPatienceLeaves()
        {
            Play(() => Add("Chair", 3f, 9f));
            OpenDoors();
            // Its offering has no counter to go to: the guest waits where it came in, losing 3 patience a second.
            Guest guest = NextGuest();
            Host.Program.Wait(1f);
            // The guest holds the spawn point while it waits there.
            Assert.True(TestGame.Find<GuestRoute>("Route").SpawnPoint.IsReservedBy(guest));
            float patience = guest.Needs.Patience;
            Host.Program.Wait(5f);
            // The loss is checked to zero decimals.
            Assert.Equal(15f, patience - guest.Needs.Patience, 0);

            // Each lit candle takes 2 % off: 25 halve the loss.
            Candle[] candles = Enumerable.Range(0, 25).Select(i => Add("Candle", i * 0.2f, -3f, y: 1f).GetComponent<Candle>()).ToArray();
            foreach (Candle candle in candles)
                candle.TryIgnite();
            patience = guest.Needs.Patience;
            Host.Program.Wait(5f);
            // Halved, the loss over 5 s is 7.5.
            Assert.Equal(7.5f, patience - guest.Needs.Patience, 0);
            // Putting the candles out restores the full loss, so patience runs out sooner.
            foreach (Candle candle in candles)
                candle.Extinguish();

            TestGame.WaitUntil(() => guest.Needs.IsDissatisfied);
            Assert.Equal("У гостя закончилось терпение.", guest.Needs.DissatisfactionReason);
            // A dissatisfied guest still counts as active until it has left.
            Assert.Equal(1, Day.ActiveGuests);
            TestGame.WaitUntil(() => Day.ActiveGuests == 0);
            Assert.Contains("Log: [Guest] Посещение завершено. Доволен: False. Причина: У гостя закончилось терпение.", TestGame.Log);
        }

        /// <summary>
        /// Sets a 30 s shift and forces a dancer to arrive exactly 10 s into it. The configure hook
        /// then edits the shared config, the child named "point" is placed at (-3, 0, 6), and the
        /// director is added to the scene root.
        /// </summary>
        private static SpecialGuestDirector PlaySpecialGuests(Action<SpecialGuestConfig> configure)
        {
            Play(() =>
            {
                Shift(30f);
                var config = Resources.Load<SpecialGuestConfig>("Configs/Gameplay/Guests/SpecialVisitors");
                config.DancerChance = 1f;
                config.DancerArrivalDelay = new Vector2(10f, 10f);
                configure(config);
                Child("point", -3f, 6f);
                _root.AddComponent<SpecialGuestDirector>();
            });
            return _root.GetComponent<SpecialGuestDirector>();
        }

        [Fact]
        public void TheObserverWatchesTheHeroTheDancerDancesForMoneyAndBothLeaveAfterTheShift()
        {
            SpecialGuestDirector director = PlaySpecialGuests(_ => { });
            OpenDoors();
            Host.Program.Wait(7.9f);
            // No special guests at 7.9 s, and both are inside by 13.9 s.
            Assert.Equal(0, director.ActiveCount);
            Host.Program.Wait(6f);
            Assert.Equal(2, director.ActiveCount);
            var observer = (Guest)Field(Field(director, "_observer"), "Guest");
            // The observer stands at the "point" child and faces the world origin, where the hero
            // still stands, within 5°.
            Assert.True(Vector3.Distance(observer.Position, new Vector3(-3f, 0f, 6f)) < 0.2f);
            Assert.True(Vector3.Angle(observer.Character.transform.forward, -observer.Position.normalized) < 5f);

            TestGame.WaitUntil(() => UnityEngine.Object.FindObjectsByType<FloatingOrderReward>(FindObjectsSortMode.None)
                .Any(reward => reward.name == "Dance reward"));
            TestGame.WaitUntil(() => !Day.IsShiftRunning);
            // A dollar every 2 s of dancing from its arrival at 10 s to the end of the shift at 30 s.
            Assert.Equal(10, Day.ChurchBudget);
            // The shift has ended, but the day waits for the special guests to leave before
            // closing.
            Assert.Equal(DayPhase.WaitingForGuestsToLeave, Day.Phase);
            TestGame.WaitUntil(() => Day.Phase == DayPhase.Closed);
            Assert.Equal(0, director.ActiveCount);
            // After closing, no pokeable guest targets are left.
            Assert.Empty(UnityEngine.Object.FindObjectsByType<GuestPokeTarget>(FindObjectsSortMode.None));
        }

        [Fact]
        public void TheDancerStillComesWhenNoObserverCan()
        {
            SpecialGuestDirector director = PlaySpecialGuests(config => config.Observer = null);
            OpenDoors();
            Host.Program.Wait(10.5f);
            Assert.Equal(1, director.ActiveCount);
            // With no observer config, only the dancer comes and the observer field stays null.
            Assert.Null(Field(director, "_observer"));
        }

        [Fact]
        public void AGuestWhoseNeedsAreMetWalksOutAndClosingWaitsForIt()
        {
            PlayExpansion(config =>
            {
                // A 12 s shift ends while the guest is still inside. The doors stay open and the
                // day counts one active guest.
                config.ShiftDurations = new[] { 12f };
                Add("DonationSpot", -1f, 9f);
            }, ChurchProductKind.Donation);
            OpenDoors();
            Guest guest = NextGuest();
            Host.Program.Wait(4.3f);
            Assert.Equal(DayPhase.WaitingForGuestsToLeave, Day.Phase);
            Assert.True(Day.AreDoorsOpen);
            Assert.Equal(1, Day.ActiveGuests);

            TestGame.WaitUntil(() => Day.Phase == DayPhase.Closed);
            Assert.True(guest.IsDestroyed);
            // A satisfied exit is logged with an empty reason, and closing follows it.
            Assert.Contains("Log: [Guest] Посещение завершено. Доволен: True. Причина: ", TestGame.Log);
            Assert.False(Day.AreDoorsOpen);
            Assert.Equal(0, Day.ActiveGuests);
        }

        [Fact]
        public void AGuestOutOfPatienceOnItsWayToDonateFreesTheSpotForTheNext()
        {
            GuestPoint spot = null;
            // The spot is close to the entrance, so the guest reserves it almost at once.
            PlayExpansion(_ => spot = Add("DonationSpot", -1f, 3f).GetComponent<GuestActivity>().Point, ChurchProductKind.Donation);
            OpenDoors();
            Guest guest = NextGuest();
            Host.Program.Wait(0.2f);
            Assert.True(spot.IsReservedBy(guest));
            guest.Needs.SpendPatience(99f);
            TestGame.WaitUntil(() => guest.Needs.IsDissatisfied);
            Host.Program.Wait(0.1f);
            Assert.Equal("Не дождался пожертвования.", guest.Needs.DissatisfactionReason);
            Assert.False(guest.IsDestroyed);
            // The reason names the missed donation, and the spot is freed before the guest has
            // gone.
            Assert.True(spot.IsFree);
        }

        [Fact]
        public void ChoicesWeighNearerPointsMoreSkipLockedTakenAndRejectedOnesAndReservationsHold()
        {
            GuestActivity near = null, far = null;
            PlayExpansion(_ =>
            {
                // Near is about 1.2 m and far about 7 m from where both guests are created.
                near = Add("Chair", 1f, 9.4f).GetComponent<GuestActivity>();
                far = Add("Chair", 7f, 9.4f).GetComponent<GuestActivity>();
                // A nearer chair of a product not bought stays out of the church.
                Product("chair", ChurchProductKind.Chair, Add("Chair", -0.5f, 9.4f));
            }, ChurchProductKind.Sermon);
            // The container is read from the scene bootstrap's private field, so guests can be
            // made directly instead of by the spawner.
            var container = (DIContainer)Field(TestGame.Find<GameplaySceneBootstrap>("GameplayScene"), "_container");
            var registry = container.Resolve<GuestActivityRegistry>();
            GuestConfig config = container.Resolve<ConfigsProviderService>().GetConfig<GuestSpawnConfig>().GuestConfigs[0];
            Guest first = container.Resolve<GuestFactory>().Create(config, new Vector3(0f, 0f, 10f), Quaternion.identity);
            Guest second = container.Resolve<GuestFactory>().Create(config, new Vector3(0f, 0f, 10f), Quaternion.identity);
            var rest = new[] { new GuestActivityPreference(GuestActivityType.Rest, 1f) };
            var none = new HashSet<GuestActivityType>();
            // The 3.1 s wait below outlasts the 3 passed here.
            var selector = new GuestActivitySelector(registry, first, 3f);

            // Weight 1 / (1 + distance): 1/2 against 1/8, so the near chair four times in five.
            int nearPicks = 0;
            for (int i = 0; i < 1000; i++)
            {
                Assert.True(selector.TrySelectAndReserve(rest, none, out GuestActivity chosen));
                Assert.True(chosen == near || chosen == far);
                nearPicks += chosen == near ? 1 : 0;
                // Each pick is released, so both chairs are free again for the next draw.
                chosen.Point.Release(first);
            }
            // The expected count is 800 of 1000, with a margin on each side.
            Assert.InRange(nearPicks, 740, 860);
            // A zero-weight preference or an excluded type yields no choice.
            Assert.False(selector.TrySelectAndReserve(new[] { new GuestActivityPreference(GuestActivityType.Rest, 0f) }, none, out _));
            Assert.False(selector.TrySelectAndReserve(rest, new HashSet<GuestActivityType> { GuestActivityType.Rest }, out _));

            // A point one guest holds is not offered to another, nor taken or freed by it.
            Assert.True(near.Point.TryReserve(first));
            var other = new GuestActivitySelector(registry, second, 3f);
            for (int i = 0; i < 20; i++)
            {
                Assert.True(other.TrySelectAndReserve(rest, none, out GuestActivity chosen));
                Assert.Same(far, chosen);
                chosen.Point.Release(second);
            }
            // The second guest can neither take nor release the point the first holds.
            Assert.False(near.Point.TryReserve(second));
            near.Point.Release(second);
            Assert.True(near.Point.IsReservedBy(first));
            // A rejected activity waits out the retry delay.
            other.Reject(far);
            // With near held and far rejected, nothing is left to choose until the delay has
            // passed.
            Assert.False(other.TrySelectAndReserve(rest, none, out _));
            Host.Program.Wait(3.1f);
            Assert.True(other.TrySelectAndReserve(rest, none, out _));
            // A destroyed holder frees its point.
            first.Character.Destroy();
            Host.Program.Wait(0.1f);
            Assert.True(near.Point.IsFree);
        }
    }
}
