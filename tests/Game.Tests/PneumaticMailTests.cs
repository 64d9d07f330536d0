/*
 * Plays the gameplay scene through simulated mouse and keyboard input to test the pneumatic mail
 * loop: powering the machine, receiving tubes, reading, lighting, stamping and sending orders,
 * buying boxes and upgrading the table. It also unit-tests the release schedule, the order book
 * and the drop point directly. The static constructor samples the audio service's spatial
 * one-shots at every end of frame into Sounds, which PlayWith clears and Played counts per cue.
 * PlayWith boots the game and registers a gameplay scene factory that adds the named parts, then
 * waits for the scene's start log line. LookAt and Use steer the first-person view, PointAt and
 * Drag work in the desk camera's screen space, and DeliverTube and LightCandle chain them into the
 * steps of an order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Delivery;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class PneumaticMailTests
    {
        private static PneumaticMailController Machine => TestGame.Find<PneumaticMailController>("Machine");
        /// <summary>
        /// Finds only active objects, in no particular order; callers that need an order sort the
        /// result themselves.
        /// </summary>
        private static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        /// <summary>
        /// Every one-shot sound the audio service placed in the world, caught before its end-of-frame removal.
        /// </summary>
        private static readonly HashSet<AudioSource> Sounds = new HashSet<AudioSource>();

        static PneumaticMailTests()
        {
            // One-shots are removed at the end of the frame they finish in, so the sources are
            // sampled each end of frame; the HashSet counts a source once however many frames it
            // lives.
            Engine.EndOfFrame += () =>
            {
                // Before boot there is no audio service to sample.
                if (AudioService.Current != null)
                    Sounds.UnionWith(AudioService.Current.GetComponentsInChildren<AudioSource>().Where(s => s.name.StartsWith("Spatial sound")));
            };
        }

        private static int Played(ChurchSound cue)
        {
            // Only the cue's first clip is matched, so a source playing any other clip of the same
            // cue is not counted.
            AudioClip clip = Resources.Load<ChurchSoundBank>("Audio/ChurchSoundBank").Find(cue).Clips[0];
            return Sounds.Count(s => s.clip == clip);
        }

        /// <summary>
        /// Plays into the host's gameplay scene with the named scene parts (tests/Game.Tests/Scenes) added,
        /// and the bootstrap's references to them set, as a scene holds them.
        /// </summary>
        private static void PlayWith(params string[] parts)
        {
            TestGame.Boot();
            // Sounds is static and outlives each test, so it is emptied after boot to keep menu
            // sounds and earlier tests out of the counts.
            Sounds.Clear();
            SceneManager.RegisterScene("GameplayScene", () =>
            {
                GameObject scene = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/GameplayScene"));
                scene.name = "GameplayScene";
                var bootstrap = scene.GetComponent<GameplaySceneBootstrap>();
                foreach (string part in parts)
                {
                    GameObject root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Tests/" + part));
                    root.name = part;
                    // A part may hold a mail controller, a terminal or neither; Refer writes only
                    // what was found, so a later part without one keeps an earlier part's
                    // reference.
                    Refer(bootstrap, "_pneumaticMail", root.GetComponentInChildren<PneumaticMailController>(false));
                    Refer(bootstrap, "_shopTerminal", root.GetComponentInChildren<ShopTerminal>(false));
                }
            });
            TestGame.Click("Играть");
            // The log line shows the scene's bootstrap has started, so the scene and its parts
            // exist before the test goes on.
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
        }

        private static void Refer(GameplaySceneBootstrap bootstrap, string field, Component value)
        {
            if (value != null)
                SetField(bootstrap, field, value);
        }

        /// <summary>
        /// Turns the view to the point with the mouse, as a player aims.
        /// </summary>
        private static void LookAt(Vector3 point)
        {
            // Each of six passes measures the yaw and pitch still left, sends them as a mouse
            // delta scaled by 10 and waits 0.2 s, so later passes correct what earlier ones over-
            // or undershot.
            for (int i = 0; i < 6; i++)
            {
                Vector3 to = point - Eyes.position;
                float yaw = Vector3.SignedAngle(Vector3.ProjectOnPlane(Eyes.forward, Vector3.up), Vector3.ProjectOnPlane(to, Vector3.up), Vector3.up);
                // Pitch is the difference of the two elevation angles: a level target seen with
                // the view tipped 10° down gives asin(0) − asin(−0.17) ≈ +10°.
                float pitch = MathF.Asin(to.normalized.y) * Mathf.Rad2Deg - MathF.Asin(Eyes.forward.y) * Mathf.Rad2Deg;
                InputDriver.MoveMouse(new Vector2(yaw, pitch) * 10f);
                Host.Program.Wait(0.2f);
            }
        }

        private static void Use(string target, string key)
        {
            // Use aims at the named object's position before pressing, so the press acts on
            // whatever the view then centres on.
            LookAt(TestGame.Find<Transform>(target).position);
            TestGame.Press(key);
        }

        /// <summary>
        /// Moves the mouse pointer over a world point as the desk camera shows it.
        /// </summary>
        private static void PointAt(Vector3 point)
        {
            Camera camera = Camera.main;
            Vector3 viewport = camera.WorldToViewportPoint(point);
            // Viewport coordinates run from 0 to 1, so on a 1920×1080 camera the point (0.5, 0.5)
            // becomes the pixel (960, 540).
            InputDriver.SetMousePosition(new Vector2(viewport.x * camera.pixelWidth, viewport.y * camera.pixelHeight));
            Host.Program.Wait(0.1f);
        }

        /// <summary>
        /// Presses the mouse over one point of the desk, drags to another and lets go.
        /// </summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            PointAt(from);
            // The waits put press, movement and release in separate frames, so the desk sees a
            // grab, a drag and a drop rather than one click.
            InputDriver.Press("leftButton");
            Host.Program.Wait(0.1f);
            PointAt(to);
            Host.Program.Wait(0.5f);
            InputDriver.Release("leftButton");
            Host.Program.Wait(0.3f);
        }

        private static void StartShift()
        {
            // The refusal reason becomes the failure message.
            Assert.True(Day.TryStartShift(out string reason), reason);
        }

        private static void PowerOn()
        {
            StartShift();
            Use("Lever", "e");
        }

        /// <summary>
        /// Switches the machine on, waits for the first tube, picks it up and holds it over the desk,
        /// whose intake turns it into an order form.
        /// </summary>
        private static OrderDocument DeliverTube()
        {
            PowerOn();
            // Single() also fails if the machine has let out more than one tube.
            TestGame.WaitUntil(() => All<MailTubeOrder>().Length > 0);
            MailTubeOrder tube = All<MailTubeOrder>().Single();
            Host.Program.Wait(0.5f);
            LookAt(tube.transform.position);
            // Pressing the left button with the tube in view picks it up.
            TestGame.Press("leftButton");
            // The tube is held over the desk, in its intake, as it hangs below and beside the view.
            LookAt(TestGame.Find<Transform>("Incoming tube receiver").position);
            TestGame.WaitUntil(() => All<OrderDocument>().Length > 0);
            return All<OrderDocument>().Single();
        }

        /// <summary>
        /// Takes a candle from the box, puts it on a place of the table (the first by default) and lights it with the matches.
        /// </summary>
        private static OrderCandle LightCandle(string box, string place = "A")
        {
            TestGame.Press("q");
            Use(box, "e");
            // The newly taken candle is the only one neither lit nor spent; Single() fails if none
            // or several qualify.
            OrderCandle candle = All<OrderCandle>().Single(c => !c.IsLit && !c.IsSpent);
            Assert.True(candle.GetComponent<Carryable>().IsCarried);
            Use(place, "e");
            // Lighting needs the matches in hand, so they are taken after the candle is set down
            // and the place is used again.
            Use("Matches", "leftButton");
            Use(place, "e");
            return candle;
        }

        [Fact]
        public void TheLeverPowersTheMachineAndTubesComeOutOnSchedule()
        {
            PlayWith("MailCorner");
            LookAt(TestGame.Find<Transform>("Lever").position);
            Assert.Contains("Запустить пневмопочту", Host.Program.Screen());
            // Pressing the lever before the shift starts leaves the machine off, and four seconds
            // later still no tube has come out.
            TestGame.Press("e");
            Assert.False(Machine.IsPowered);
            StartShift();
            Host.Program.Wait(4f);
            Assert.Empty(All<MailTubeOrder>());

            TestGame.Press("e");
            Assert.True(Machine.IsPowered);
            // Exactly one lever sound: the press before the shift played none.
            Assert.Equal(1, Played(ChurchSound.LeverSwitch));
            // By 3.2 s after power-on exactly one tube exists, and its order is still only issued.
            Host.Program.Wait(3.2f);

            MailTubeOrder tube = All<MailTubeOrder>().Single();
            Assert.True(Machine.TryGetOrderStatus(tube.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Issued, status);
        }

        [Fact]
        public void ATubeAtTheDeskOpensAnOrderWhoseFormIsReadAndDraggedInTheDeskView()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Opened, status);

            // The form looked at from the room opens at the desk for reading.
            Use(form.name, "e");
            Host.Program.Wait(0.5f);
            Camera view = TestGame.Find<MailDesk>("Desk").ActiveCamera;
            Assert.Same(view, Camera.main);
            string reading = Host.Program.Screen();
            // The first press closes the reading; pointing at the form and pressing again reopens
            // it, and the next press closes it.
            TestGame.Press("e");
            Assert.DoesNotContain(form.RequestText, Host.Program.Screen());
            PointAt(form.transform.position);
            TestGame.Press("e");
            Assert.Contains(form.RequestText, Host.Program.Screen());
            TestGame.Press("e");
            // The drag moves the form 0.2 along the desk's forward axis, checked to two decimals
            // below.
            Vector3 from = form.transform.position;
            InputDriver.Press("leftButton");
            Host.Program.Wait(0.1f);
            PointAt(from + TestGame.Find<Transform>("Desk").forward * 0.2f);
            Host.Program.Wait(0.5f);
            InputDriver.Release("leftButton");
            Host.Program.Wait(0.5f);
            // Leaving the desk gives the room camera back and locks the cursor again.
            TestGame.Press("q");
            Host.Program.Wait(0.5f);

            Assert.Contains(form.RequestText, reading);
            Assert.Contains("Оплата: $5", reading);
            Assert.Equal(0.2f, Vector3.Distance(from, form.transform.position), 2);
            Assert.NotSame(view, Camera.main);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void ACandleOfTheOrderedTypeTakenPlacedAndLitFulfilsTheOrder()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();

            // A request containing «белую» is served from WhiteBox; any other from RedBox.
            OrderCandle candle = LightCandle(form.RequestText.Contains("белую") ? "WhiteBox" : "RedBox");

            Assert.Same(candle, TestGame.Find<CandleSlot>("A").Occupant);
            Assert.True(candle.IsLit);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Fulfilled, status);
            Assert.True(form.HasCompletionStamp);
        }

        [Fact]
        public void TheStampedFormIsPackedAndSentAndItsRewardCreditedToTheDay()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();
            LightCandle(form.RequestText.Contains("белую") ? "WhiteBox" : "RedBox");
            Use("Desk", "e");
            Host.Program.Wait(0.5f);
            Transform stamp = All<DeskStamp>().Single().transform;

            // The stamp is grabbed 0.1 above its pivot and dropped on the form.
            Drag(stamp.position + Vector3.up * 0.1f, form.transform.position);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Stamped, status);
            Assert.True(form.HasCertificationStamp);

            // The stamp stays on the form; the form is taken by its free edge, into the outgoing lane.
            Vector3 edge = form.transform.position - Vector3.forward * 0.14f;
            Drag(edge, edge - Vector3.forward * 1.5f);
            // The budget reaching 5 shows the form's $5 reward was credited.
            TestGame.WaitUntil(() => Day.ChurchBudget == 5);
            // Unity's equality makes a destroyed object equal null, yet its OrderId can still be
            // read from the C# object below.
            Assert.True(form == null);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out status));
            Assert.Equal(CandleOrderStatus.Sent, status);
            Assert.Equal("+$5", All<FloatingOrderReward>().Single().GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void ABurntOutCandleIsRefusedByTheTableAndThrownAwayInTheBin()
        {
            PlayWith("MailCorner");
            StartShift();
            OrderCandle candle = LightCandle("RedBox");
            // After 45.5 s the lit candle has burnt out.
            Host.Program.Wait(45.5f);
            Assert.True(candle.IsSpent);

            TestGame.Press("q");
            // The left button takes the spent candle off A; using A again is refused, so the place
            // stays empty and the candle stays in hand.
            Use("A", "leftButton");
            Use("A", "e");
            Assert.Null(TestGame.Find<CandleSlot>("A").Occupant);
            Assert.True(candle.GetComponent<Carryable>().IsCarried);
            // The scene has no bin of its own: the machine made one beside the table. The hero turns and steps until the
            // candle hangs over it, then drops it.
            Transform bin = TestGame.Find<Transform>("Charcoal bin");
            Vector3 Flat(Vector3 v) => Vector3.ProjectOnPlane(v, Vector3.up);
            // Up to 40 steps while the candle is more than 0.08 from the bin horizontally: turn by
            // the angle between held candle and bin, then tap w if the bin is farther than the
            // candle, s otherwise, for one 60th of a second.
            for (int step = 0; step < 40 && Flat(candle.transform.position - bin.position).magnitude > 0.08f; step++)
            {
                Vector3 held = Flat(candle.transform.position - Eyes.position), target = Flat(bin.position - Eyes.position);
                InputDriver.MoveMouse(new Vector2(Vector3.SignedAngle(held, target, Vector3.up) * 10f, 0f));
                string key = target.magnitude > held.magnitude ? "w" : "s";
                InputDriver.Press(key);
                Host.Program.Wait(1f / 60f);
                InputDriver.Release(key);
                Host.Program.Wait(0.2f);
            }
            TestGame.Press("q");
            TestGame.WaitUntil(() => candle == null);

            Assert.Equal(1, Played(ChurchSound.TrashDrop));
        }

        [Fact]
        public void BoughtBoxesStackAtTheDropPointLandAudiblyAndOpenOnAHeldKey()
        {
            PlayWith("DeliveryCorner");
            // The day's earnings, credited as a dispatched order credits them.
            Assert.True(Day.TryCreditDispatchedOrder(5));
            Use("Terminal", "e");
            // Four $1 buys: three boxes fit and the fourth is refused for lack of room, leaving 5
            // − 3 = 2.
            for (int i = 0; i < 4; i++)
                TestGame.Click("Подсвечник   ·   $1");
            string refusal = Host.Program.Screen();
            TestGame.Click("Закрыть");
            Host.Program.Wait(1.5f);

            Assert.Contains("Над местом доставки нет свободного места.", refusal);
            Assert.Equal(2, Day.ChurchBudget);
            float[] heights = All<DeliveryBox>().Select(b => b.transform.position.y).OrderBy(y => y).ToArray();
            // The boxes stand at 0, 0.4 and 0.8, so one landed on the floor and two on boxes,
            // matching one floor sound and two stack sounds.
            Assert.Equal(new[] { 0f, 0.4f, 0.8f }, heights.Select(y => MathF.Round(y, 2)));
            Assert.Equal(1, Played(ChurchSound.BoxFloor));
            Assert.Equal(2, Played(ChurchSound.BoxStack));

            DeliveryBox top = All<DeliveryBox>().OrderBy(b => b.transform.position.y).Last();
            LookAt(top.transform.position + Vector3.up * 0.2f);
            // Holding e for 2.2 s opens the top box, which is destroyed and leaves one
            // candlestick.
            InputDriver.Press("e");
            Host.Program.Wait(2.2f);
            InputDriver.Release("e");
            Assert.True(top == null);
            Assert.Single(All<MeshFilter>(), m => m.name == "Candlestick(Clone)");
            Assert.Equal(1, Played(ChurchSound.BoxOpen));
        }

        [Fact]
        public void TheDeskCaptionsShowWhileTheDeskIsViewed()
        {
            PlayWith("MailCorner");
            Renderer caption = TestGame.Find<TextMesh>("Outgoing caption").GetComponent<Renderer>();
            // The caption renderer is off until the desk is viewed, and off again after leaving
            // it.
            Assert.False(caption.enabled);

            Use("Desk", "e");
            Assert.True(caption.enabled);
            TestGame.Press("q");
            Host.Program.Wait(0.5f);
            Assert.False(caption.enabled);
        }

        [Fact]
        public void TheTableUpgradeBoughtMidRunAddsPlacesToAGeneratedTable()
        {
            PlayWith("MailCorner");
            CandleTable table = TestGame.Find<CandleTable>("Table");
            CandleSlot[] before = table.GetComponentsInChildren<CandleSlot>();
            // A bare unlock is enough here: only its table is set before Apply is called.
            var upgrade = new GameObject("Table upgrade").AddComponent<ChurchUnlock>();
            upgrade.UpgradedTable = table;

            upgrade.Apply(true);

            // Apply(true) takes the table from 4 to 8 places and keeps the original four first;
            // Apply(false) brings it back to 4.
            Assert.Equal(8, table.GetComponentsInChildren<CandleSlot>().Length);
            Assert.Equal(before, table.GetComponentsInChildren<CandleSlot>().Take(4));
            upgrade.Apply(false);
            Assert.Equal(4, table.GetComponentsInChildren<CandleSlot>().Length);
        }

        [Fact]
        public void TheTableTakesOnlyAnOrderCandleAndOnlyOnAFreePlace()
        {
            PlayWith("MailCorner");
            OrderCandle first = LightCandle("RedBox");
            TestGame.Press("q");
            Use("RedBox", "e");
            OrderCandle second = All<OrderCandle>().Single(c => c != first);

            // A already holds the first candle, so using it keeps the second candle in hand.
            Use("A", "e");
            Assert.Same(first, TestGame.Find<CandleSlot>("A").Occupant);
            Assert.True(second.GetComponent<Carryable>().IsCarried);
            Use("B", "e");
            Assert.Same(second, TestGame.Find<CandleSlot>("B").Occupant);
            // With the matches in hand, C takes nothing: only an order candle is placed.
            Use("Matches", "leftButton");
            Use("C", "e");
            Assert.Null(TestGame.Find<CandleSlot>("C").Occupant);
        }

        [Fact]
        public void AWrongCandleFulfilsNothingAndAnOrderStampedBeforeClosingIsPaidAfter()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();
            // The lever switches the machine off again; the order already opened stays open.
            Use("Lever", "e");
            Assert.False(Machine.IsPowered);
            bool white = form.RequestText.Contains("белую");
            LightCandle(white ? "RedBox" : "WhiteBox");
            Use("Desk", "e");
            Host.Program.Wait(0.5f);
            Transform stamp = All<DeskStamp>().Single().transform;
            Drag(stamp.position + Vector3.up * 0.1f, form.transform.position);
            // Stamping beside a candle of the wrong type shows this hint and leaves the order
            // Opened.
            Assert.Contains("Сначала поставьте и зажгите свечу нужного типа.", Host.Program.Screen());
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Opened, status);
            TestGame.Press("q");
            Host.Program.Wait(0.5f);

            LightCandle(white ? "WhiteBox" : "RedBox", "B");
            // Waiting out the remaining shift time plus 0.1 s closes the day, which also powers
            // the machine off.
            Host.Program.Wait(Day.RemainingTime + 0.1f);
            Assert.Equal(DayPhase.Closed, Day.Phase);
            Assert.False(Machine.IsPowered);
            Use("Desk", "e");
            Host.Program.Wait(0.5f);
            Vector3 edge = form.transform.position - Vector3.forward * 0.14f;
            // Stamping and sending after closing still credits the reward.
            Drag(stamp.position + Vector3.up * 0.1f, form.transform.position);
            Drag(edge, edge - Vector3.forward * 1.5f);
            TestGame.WaitUntil(() => Day.ChurchBudget == 5);
        }

        [Fact]
        public void TheReleaseScheduleKeepsItsCadenceAndHoldsOneOrderWhileJammed()
        {
            var schedule = new PneumaticReleaseSchedule();
            // As traced below, the first release comes 3 s after start and then one every 16 s.
            schedule.Reset(3, 16);
            int released = 0;
            bool jammed = false;
            Func<bool> release = () => { if (jammed) return false; released++; return true; };

            schedule.Tick(2.9, true, release);
            // Nothing is released while the second argument is false.
            schedule.Tick(10, false, release);
            Assert.Equal(0, released);
            schedule.Tick(0.2, true, release);
            // 2.9 + 0.2 = 3.1 s passes the 3 s mark: one release.
            Assert.Equal(1, released);
            // A long frame owes every interval it covers.
            schedule.Tick(16 * 3, true, release);
            // 48 s more covers the marks at 19, 35 and 51 s, three releases in one call, for 4 in
            // all.
            Assert.Equal(4, released);

            jammed = true;
            schedule.Tick(40, true, release);
            // While the callback refuses, 40 s pass and the count stays 4.
            Assert.Equal(4, released);
            jammed = false;
            // A jam is not backlog: the one pending order comes out, then the cadence restarts.
            schedule.Tick(0.01, true, release);
            Assert.Equal(5, released);
            schedule.Tick(15.9, true, release);
            // 15.9 s after the released order nothing more comes out, so the next interval counts
            // from that release.
            Assert.Equal(5, released);
            Assert.Equal(5, schedule.Released);
        }

        [Fact]
        public void AnOrderMovesThroughItsStatusesOnlyInOrder()
        {
            var book = new CandleOrderBook();
            // The third and fourth orders repeat the first's type and reward.
            int red = book.Issue("red", 5), white = book.Issue("white", 7), third = book.Issue("red", 5), fourth = book.Issue("red", 5);
            // A reward of 0 is rejected.
            Assert.Throws<ArgumentException>(() => book.Issue("red", 0));

            Assert.False(book.TryStamp(red));
            Assert.False(book.TryFulfill("red", out _));
            // With 3 as the second argument, reads succeed for three orders, the fourth read is
            // refused, and re-reading red also fails.
            Assert.True(book.Read(red, 3) && book.Read(white, 3) && book.Read(third, 3));
            Assert.False(book.Read(fourth, 3));
            Assert.False(book.Read(red, 3));
            // Two red orders are open, and fulfilling by type returns red, the first issued, not
            // third.
            Assert.True(book.TryFulfill("red", out int filled));
            Assert.Equal(red, filled);
            // Dispatch is refused before the stamp.
            Assert.False(book.TryBeginDispatch(red));
            Assert.True(book.TryStamp(red));
            Assert.False(book.TryStamp(red));
            // CancelIssued only cancels an order still Issued: red has moved on, fourth has not.
            Assert.False(book.CancelIssued(red));
            Assert.True(book.CancelIssued(fourth));

            Assert.True(book.TryBeginDispatch(red));
            // Cancelling a dispatch allows it to begin again.
            Assert.True(book.CancelDispatch(red));
            Assert.True(book.TryBeginDispatch(red));
            // When the credit callback returns false the order stays Dispatching.
            Assert.False(book.TryFinishDispatch(red, amount => false, out int reward));
            Assert.True(book.TryGetStatus(red, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Dispatching, status);
            Assert.True(book.TryFinishDispatch(red, amount => amount == 5, out reward));
            Assert.Equal(5, reward);
            Assert.True(book.TryGetStatus(red, out status));
            Assert.Equal(CandleOrderStatus.Sent, status);
            // An order already Sent cannot finish dispatch again.
            Assert.False(book.TryFinishDispatch(red, amount => true, out _));
        }

        [Fact]
        public void TheDropPointRisesOverDeliveredBoxesButNotOverOtherThings()
        {
            PlayWith("DeliveryCorner");
            Transform point = TestGame.Find<Transform>("DeliveryPoint");
            BoxCollider box = Resources.Load<GameObject>("Tests/DeliveryBox").GetComponent<BoxCollider>();
            Assert.True(DeliveryDropPoint.TryGetPosition(point, box, 0.5f, out Vector3 free));
            // At an empty point the box goes 0.5 above it, the height given as the third argument.
            Assert.Equal(point.position + Vector3.up * 0.5f, free);

            UnityEngine.Object.Instantiate(box.gameObject, free, Quaternion.identity);
            Assert.True(DeliveryDropPoint.TryGetPosition(point, box, 0.5f, out Vector3 lifted));
            // With one delivered box there, the next spot is 0.45 higher.
            Assert.Equal(free.y + 0.45f, lifted.y, 3);

            new GameObject("Crate", typeof(BoxCollider)).transform.position = lifted + Vector3.up * 0.2f;
            // A plain collider named Crate, 0.2 above that spot, blocks it: the point rises over
            // delivered boxes only.
            Assert.False(DeliveryDropPoint.TryGetPosition(point, box, 0.5f, out _));
        }
    }
}
