using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PneumaticMailTests
    {
        private static DayCycleController Day => TestGame.Find<DayCycleController>("DayCycle");
        private static PneumaticMailController Machine => TestGame.Find<PneumaticMailController>("Machine");
        private static Transform Eyes => Camera.main.transform;

        /// <summary>
        /// Plays into the host's gameplay scene with the named scene parts (tests/Game.Tests/Scenes) added,
        /// and the bootstrap's references to them set, as a scene holds them.
        /// </summary>
        private static void PlayWith(params string[] parts)
        {
            TestGame.Boot();
            SceneManager.RegisterScene("GameplayScene", () =>
            {
                GameObject scene = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/GameplayScene"));
                scene.name = "GameplayScene";
                var bootstrap = scene.GetComponent<GameplaySceneBootstrap>();
                foreach (string part in parts)
                {
                    GameObject root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Tests/" + part));
                    root.name = part;
                    Refer(bootstrap, "_pneumaticMail", root.GetComponentInChildren<PneumaticMailController>());
                    Refer(bootstrap, "_shopTerminal", root.GetComponentInChildren<_Project.Develop.Runtime.Gameplay.Interaction.Actions.ShopTerminal>());
                }
            });
            TestGame.Click("Играть");
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
        }

        private static void Refer(GameplaySceneBootstrap bootstrap, string field, Component value)
        {
            if (value != null)
                typeof(GameplaySceneBootstrap).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bootstrap, value);
        }

        /// <summary>
        /// Turns the view to the point with the mouse, as a player aims.
        /// </summary>
        private static void LookAt(Vector3 point)
        {
            for (int i = 0; i < 6; i++)
            {
                Vector3 to = point - Eyes.position;
                float yaw = Vector3.SignedAngle(Vector3.ProjectOnPlane(Eyes.forward, Vector3.up), Vector3.ProjectOnPlane(to, Vector3.up), Vector3.up);
                float pitch = Mathf.Asin(to.normalized.y) * Mathf.Rad2Deg - Mathf.Asin(Eyes.forward.y) * Mathf.Rad2Deg;
                InputDriver.MoveMouse(new Vector2(yaw, pitch) * 10f);
                Host.Program.Wait(0.2f);
            }
        }

        private static void StartShift()
        {
            Assert.True(Day.TryStartShift(out string reason), reason);
        }

        private static void PowerOn()
        {
            StartShift();
            LookAt(TestGame.Find<Transform>("Lever").position);
            TestGame.Press("e");
        }

        /// <summary>
        /// Switches the machine on, waits for the first tube, picks it up and holds it over the desk,
        /// whose intake turns it into an order form.
        /// </summary>
        private static OrderDocument DeliverTube()
        {
            PowerOn();
            TestGame.WaitUntil(() => UnityEngine.Object.FindObjectsByType<MailTubeOrder>(FindObjectsSortMode.None).Length > 0);
            MailTubeOrder tube = UnityEngine.Object.FindObjectsByType<MailTubeOrder>(FindObjectsSortMode.None).Single();
            Host.Program.Wait(0.5f);
            LookAt(tube.transform.position);
            TestGame.Press("leftButton");
            LookAt(TestGame.Find<Transform>("Desk").position);
            return UnityEngine.Object.FindObjectsByType<OrderDocument>(FindObjectsSortMode.None).Single();
        }

        [Fact]
        public void ATubeAtTheDeskOpensAnOrderWhoseFormIsReadAndDraggedInTheDeskView()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Opened, status);

            TestGame.Press("e");
            Host.Program.Wait(0.5f);
            Camera view = TestGame.Find<MailDesk>("Desk").ActiveCamera;
            Assert.Same(view, Camera.main);
            PointAt(form.transform.position);
            TestGame.Press("e");
            string reading = Host.Program.Screen();
            TestGame.Press("e");
            Vector3 from = form.transform.position;
            InputDriver.Press("leftButton");
            Host.Program.Wait(0.1f);
            PointAt(from + TestGame.Find<Transform>("Desk").forward * 0.2f);
            Host.Program.Wait(0.5f);
            InputDriver.Release("leftButton");
            Host.Program.Wait(0.5f);
            TestGame.Press("q");
            Host.Program.Wait(0.5f);

            Assert.Contains(form.RequestText, reading);
            Assert.Contains("Оплата: $5", reading);
            Assert.Equal(0.2f, Vector3.Distance(from, form.transform.position), 2);
            Assert.NotSame(view, Camera.main);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        private static void Use(string target, string key)
        {
            LookAt(TestGame.Find<Transform>(target).position);
            TestGame.Press(key);
        }

        /// <summary>
        /// Takes a candle from the box, puts it on the table's first place and lights it with the matches.
        /// </summary>
        private static OrderCandle LightCandle(string box)
        {
            Use(box, "e");
            OrderCandle candle = UnityEngine.Object.FindObjectsByType<OrderCandle>(FindObjectsSortMode.None).Single(c => !c.IsLit && !c.IsSpent);
            Assert.True(candle.GetComponent<_Project.Develop.Runtime.Gameplay.Carrying.Carryable>().IsCarried);
            Use("A", "e");
            Use("Matches", "leftButton");
            Use("A", "e");
            return candle;
        }

        [Fact]
        public void ACandleOfTheOrderedTypeTakenPlacedAndLitFulfilsTheOrder()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();

            OrderCandle candle = LightCandle(form.RequestText.Contains("белую") ? "WhiteBox" : "RedBox");

            Assert.Same(candle, TestGame.Find<CandleSlot>("A").Occupant);
            Assert.True(candle.IsLit);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Fulfilled, status);
            Assert.True(form.HasCompletionStamp);
        }

        /// <summary>
        /// Moves the mouse pointer over a world point as the desk camera shows it.
        /// </summary>
        private static void PointAt(Vector3 point)
        {
            InputDriver.SetMousePosition(Camera.main.WorldToScreenPoint(point));
            Host.Program.Wait(0.1f);
        }

        /// <summary>
        /// Presses the mouse over one point of the desk, drags to another and lets go.
        /// </summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            PointAt(from);
            InputDriver.Press("leftButton");
            Host.Program.Wait(0.1f);
            PointAt(to);
            Host.Program.Wait(0.5f);
            InputDriver.Release("leftButton");
            Host.Program.Wait(0.3f);
        }

        [Fact]
        public void TheStampedFormIsPackedAndSentAndItsRewardCreditedToTheDay()
        {
            PlayWith("MailCorner");
            OrderDocument form = DeliverTube();
            LightCandle(form.RequestText.Contains("белую") ? "WhiteBox" : "RedBox");
            Use("Desk", "e");
            Host.Program.Wait(0.5f);
            Transform stamp = UnityEngine.Object.FindObjectsByType<DeskStamp>(FindObjectsSortMode.None).Single().transform;

            Drag(stamp.position + Vector3.up * 0.1f, form.transform.position);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Stamped, status);
            Assert.True(form.HasCertificationStamp);

            // The stamp stays on the form; the form is taken by its free edge, into the outgoing lane.
            Vector3 edge = form.transform.position + Vector3.back * 0.14f;
            Drag(edge, edge + Vector3.back * 1.5f);
            TestGame.WaitUntil(() => Day.ChurchBudget == 5);
            Assert.True(form == null);
            Assert.True(Machine.TryGetOrderStatus(form.OrderId, out status));
            Assert.Equal(CandleOrderStatus.Sent, status);
            Assert.Equal("+$5", UnityEngine.Object.FindObjectsByType<FloatingOrderReward>(FindObjectsSortMode.None).Single().GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void TheLeverPowersTheMachineAndTubesComeOutOnSchedule()
        {
            PlayWith("MailCorner");
            StartShift();
            Host.Program.Wait(4f);
            Assert.Empty(UnityEngine.Object.FindObjectsByType<MailTubeOrder>(FindObjectsSortMode.None));

            LookAt(TestGame.Find<Transform>("Lever").position);
            Assert.Contains("Запустить пневмопочту", Host.Program.Screen());
            TestGame.Press("e");
            Assert.True(Machine.IsPowered);
            Host.Program.Wait(3.2f);

            MailTubeOrder tube = UnityEngine.Object.FindObjectsByType<MailTubeOrder>(FindObjectsSortMode.None).Single();
            Assert.True(Machine.TryGetOrderStatus(tube.OrderId, out CandleOrderStatus status));
            Assert.Equal(CandleOrderStatus.Issued, status);
        }
    }
}
