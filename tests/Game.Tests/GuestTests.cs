using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

namespace Game.Tests
{
    /// <summary>
    /// Guests in the host's gameplay scene. Each test adds the church objects its job needs, as a
    /// scene would hold them (prefabs under Church/), opens the doors through the day cycle and
    /// plays on with frames and input.
    /// </summary>
    public class GuestTests
    {
        private static GameObject _root;

        private static DayCycleController Day => TestGame.Find<DayCycleController>("DayCycle");
        private static Transform Eyes => Camera.main.transform;

        private const BindingFlags Fields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private static object Field(object target, string name) => target.GetType().GetField(name, Fields).GetValue(target);
        private static void Set(object target, string name, object value) => target.GetType().GetField(name, Fields).SetValue(target, value);

        /// <summary>The guests on their visit, as the spawner keeps them.</summary>
        private static List<Guest> Guests =>
            ((Dictionary<AIGuestController, Guest>)Field(Field(Day, "_spawner"), "_controllers")).Values.ToList();

        /// <summary>Runs frames up to the next admission and returns the new guest before its first decision.</summary>
        private static Guest NextGuest()
        {
            List<Guest> known = Guests;
            TestGame.WaitUntil(() => Guests.Except(known).Any());
            return Guests.Except(known).Single();
        }

        /// <summary>The gameplay scene is the host's, with what <paramref name="build"/> adds.</summary>
        private static void Build(Action build)
        {
            SceneManager.RegisterScene("GameplayScene", () =>
            {
                _root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/GameplayScene"));
                _root.name = "GameplayScene";
                build();
            });
        }

        private static void Start(string button)
        {
            TestGame.Click(button);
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
            save.Purchased.AddRange(owned.Select(kind => kind.ToString()));
            PlayerPrefs.SetString(ChurchDevelopment.SaveKey, JsonUtility.ToJson(save));
            PlayerPrefs.Save();
            TestGame.Restart();
            Build(() =>
            {
                var config = ScriptableObject.CreateInstance<ChurchProgressionConfig>();
                foreach (ChurchProductKind kind in owned)
                    Product(kind.ToString(), kind);
                build(config);
                var development = _root.AddComponent<ChurchDevelopment>();
                Set(development, "_config", config);
                Set(development, "_products", _root.GetComponentsInChildren<ChurchUnlock>(true));
            });
            Start("Продолжить");
        }

        private static void Product(string id, ChurchProductKind kind, params GameObject[] targets)
        {
            var product = Child(id).gameObject.AddComponent<ChurchUnlock>();
            product.Id = id;
            product.Kind = kind;
            product.Targets = targets;
        }

        private static Transform Child(string name, float x = 0f, float z = 0f, float y = 0f)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(_root.transform);
            child.position = new Vector3(x, y, z);
            return child;
        }

        private static GameObject Add(string prefab, float x, float z, float yaw = 0f, float y = 0f) =>
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Church/" + prefab), new Vector3(x, y, z),
                Quaternion.Euler(0f, yaw, 0f), _root.transform);

        private static void Shift(float seconds) =>
            Set(Resources.Load<GameDayConfig>("Configs/Gameplay/Days/Day1"), "_duration", seconds);

        private static void OpenDoors()
        {
            Assert.True(Day.TryStartShift(out string reason), reason);
            Assert.True(Day.TryUseEntrance(out reason), reason);
        }

        /// <summary>Turns the view onto a point with the mouse (a tenth of a degree per unit).</summary>
        private static void LookAt(Vector3 point)
        {
            Vector3 from = Eyes.forward, to = (point - Eyes.position).normalized;
            float yaw = Mathf.DeltaAngle(Mathf.Atan2(from.x, from.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            InputDriver.MoveMouse(new Vector2(yaw, (Mathf.Asin(to.y) - Mathf.Asin(from.y)) * Mathf.Rad2Deg) * 10f);
            Host.Program.Wait(0.1f);
        }

        private static void Hold(string key, float seconds)
        {
            InputDriver.Press(key);
            Host.Program.Wait(seconds);
            InputDriver.Release(key);
            Host.Program.Wait(0.2f);
        }

        [Fact]
        public void OpenDoorsAdmitGuestsFromTheSpawnConfigAtTheDayIntervalUpToTheSeats()
        {
            Play(() => { Add("Counter", 0f, 6f); Add("Chair", -3f, 9f); Add("Chair", 3f, 9f); });
            OpenDoors();

            Host.Program.Wait(7.9f);
            Assert.Empty(Guests);
            Host.Program.Wait(0.3f);
            Guest first = Assert.Single(Guests);
            // The spawn config's guest: an offering to leave and the sermon to hear.
            Assert.True(first.HasOffering);
            Assert.Contains(first.Needs.Preferences, need => need.Type == GuestActivityType.Rest);
            Host.Program.Wait(9.6f);
            Assert.Single(Guests);
            Host.Program.Wait(0.4f);
            Assert.Equal(2, Guests.Count);
            Host.Program.Wait(15f);
            Assert.Equal(2, Guests.Count);
            Assert.Equal(2, Day.GuestLimit);
        }

        [Fact]
        public void PrestigeLevelCapsAdmissionsAndTheDayLimitHolds()
        {
            PlayExpansion(config =>
            {
                config.Levels = new[] { new ChurchProgressionConfig.PrestigeLevel { GuestInterval = 1f, ConcurrentGuests = 2 } };
                Add("Chair", -3f, 9f); Add("Chair", 0f, 9f); Add("Chair", 3f, 9f);
            }, ChurchProductKind.Sermon);
            OpenDoors();
            Host.Program.Wait(20f);
            Assert.Equal(2, Guests.Count);

            Play(() =>
            {
                Set(Resources.Load<GameDayConfig>("Configs/Gameplay/Days/Day1"), "_maxGuestsPerDay", 1);
                Set(Resources.Load<GameDayConfig>("Configs/Gameplay/Days/Day1"), "_guestInterval", 1f);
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
            Assert.True(point.IsReservedBy(guest));
            Vector3 start = guest.Position;
            Host.Program.Wait(1f);
            // Towards the chair's point at the body config's 2 m/s.
            Assert.Equal(2f, Vector3.Distance(start, guest.Position), 1);
            Assert.True(Vector3.Distance(guest.Position, point.Position) < Vector3.Distance(start, point.Position) - 1.9f);
            TestGame.WaitUntil(() => guest.IsSeated);
            Assert.True(chair.IsWaitingForSermon);
            Assert.Equal(chair.transform.position + Vector3.up * 0.5f, guest.Position);
        }

        [Fact]
        public void AStuckGuestGivesUpAfterItsTimeoutAndWithNothingFreeWandersInExpansion()
        {
            GuestPoint point = null;
            PlayExpansion(_ =>
            {
                point = Add("Chair", 5f, 15f).GetComponent<GuestActivity>().Point;
                Child("Wall", 3.5f, 15f, 1f).gameObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 2f, 6f);
            }, ChurchProductKind.Sermon);
            OpenDoors();
            Guest guest = NextGuest();
            TestGame.WaitUntil(() => TestGame.Log.Contains("Warning: [GuestNavigation] Нет продвижения к Point; путь: PathComplete."));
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
                Set(_root.GetComponentInChildren<GuestRoute>(), "_wanderPoints", new[] { wander });
            }, ChurchProductKind.Sermon);
            OpenDoors();
            guest = NextGuest();
            TestGame.WaitUntil(() => Vector3.Distance(guest.Position, wander.position) < 0.2f);
            Assert.False(guest.Needs.IsDissatisfied);
        }

        [Fact]
        public void TheSermonReadAtThePulpitPaysTheSeatedListenerAndRecordsTheTutorialFact()
        {
            SitOnChairAction chair = null;
            PlayExpansion(_ =>
            {
                chair = Add("Chair", -1f, 4f, 180f).GetComponent<SitOnChairAction>();
                Add("Pulpit", 0f, 1.5f, 180f);
            }, ChurchProductKind.Sermon);
            Transform book = TestGame.Find<ReadSermonAction>("Pulpit(Clone)").transform.Find("Book");
            OpenDoors();
            Guest guest = NextGuest();
            TestGame.WaitUntil(() => guest.IsSeated);
            int wallet = guest.Money;

            TestGame.Press("e");
            Assert.False(chair.IsWaitingForSermon);
            // Walking away from the pulpit breaks the sermon off.
            Hold("s", 0.4f);
            Assert.True(chair.IsWaitingForSermon);
            Hold("w", 0.4f);
            LookAt(book.position);
            TestGame.Press("e");
            Host.Program.Wait(10.3f);

            Assert.InRange(Day.ChurchBudget, 9, 12);
            Assert.Equal(wallet - Day.ChurchBudget, guest.Money);
            var reward = TestGame.Find<FloatingOrderReward>("Sermon reward");
            Assert.Equal($"+${Day.ChurchBudget}", reward.GetComponent<TMPro.TMP_Text>().text);
            Assert.Contains("sermon", ChurchDevelopment.Current.Save.TutorialFacts);
            TestGame.WaitUntil(() => !guest.IsSeated);
            Assert.Contains(GuestActivityType.Rest, guest.Needs.Completed);
        }
    }
}
