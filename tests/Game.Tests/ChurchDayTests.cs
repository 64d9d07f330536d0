/*
 * Drives the church gameplay end to end and checks its rules. Each scene test starts with
 * StartChurch: it resets the game, optionally stores a run save under ChurchDevelopment.SaveKey,
 * registers a factory that builds GameplayScene from the ChurchScene prefab, clicks Play or
 * Continue, and waits for the gameplay log line. The test then acts through Use, NextLine, Buy and
 * FastForward. It checks the rendered screen text, the DayCycleController, ChurchDevelopment, and
 * the save read back from PlayerPrefs. Several rule tests instead construct DayCycle,
 * ChurchEconomy, the progression config or ChurchRunSave directly, with no scene.
 */
using System.Collections.Generic;
using System.Linq;
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    /// <summary>
    /// The day cycle, church development, shop, phone, dialogues and the run save, in the gameplay
    /// scene with the church's objects (Church/ChurchScene.json: the host's scene plus the day
    /// buttons, door, quota station, bed, shop terminal, phone, two conversation spots and four
    /// products), driven by walking up to an object and pressing E.
    /// </summary>
    public class ChurchDayTests
    {
        /// <summary>
        /// The development instance of the running scene. In a scene started with development off
        /// it is not expected to exist.
        /// </summary>
        private static ChurchDevelopment Development => ChurchDevelopment.Current;
        /// <summary>
        /// Parses the stored JSON on every access, so each read reflects the last save the game
        /// wrote.
        /// </summary>
        private static ChurchRunSave Saved => JsonUtility.FromJson<ChurchRunSave>(PlayerPrefs.GetString(ChurchDevelopment.SaveKey));
        /// <summary>
        /// Renders the screen afresh on each access. Hold the result in a local to check several
        /// parts of one frame.
        /// </summary>
        private static string Screen => Host.Program.Screen();

        /// <summary>
        /// A new run (Play), or a run continued from this save; without development the scene's
        /// ChurchDevelopment is left out, as in a legacy scene.
        /// </summary>
        private static void StartChurch(ChurchRunSave save = null, bool development = true) =>
            StartChurch(save != null ? JsonUtility.ToJson(save) : null, development);

        /// <summary>
        /// The save is written after the reset and before the restart, so it is already in
        /// PlayerPrefs when the restarted game looks for it. A null save leaves PlayerPrefs as the
        /// reset left them.
        /// </summary>
        private static void StartChurch(string save, bool development)
        {
            TestGame.Reset();
            if (save != null)
            {
                PlayerPrefs.SetString(ChurchDevelopment.SaveKey, save);
                PlayerPrefs.Save();
            }

            TestGame.Restart();
            // Loading "GameplayScene" clones the church prefab under that name. With development
            // off, DestroyImmediate removes ChurchDevelopment at once, before the scene's
            // components start.
            SceneManager.RegisterScene("GameplayScene", () =>
            {
                GameObject scene = Object.Instantiate(Resources.Load<GameObject>("Church/ChurchScene"));
                scene.name = "GameplayScene";
                if (!development) Object.DestroyImmediate(scene.GetComponent<ChurchDevelopment>());
            });
            // Continue is only clicked when a save was stored. The wait then holds until the
            // gameplay scene logs that it has started.
            TestGame.Click(save != null ? "Продолжить" : "Играть");
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
        }

        /// <summary>A morning after the intro call, with these products bought and explained.</summary>
        private static ChurchRunSave Explained(int budget, params string[] products) => new ChurchRunSave
        {
            Budget = budget, IntroExplained = true, ExpansionExplained = products.Length > 0,
            Purchased = products.ToList(), Explained = products.ToList()
        };

        /// <summary>The hero steps up to the object, facing it, and presses E.</summary>
        private static void Use(string name)
        {
            // The hero lands 1.2 units on the −z side of the target at height 0.05. With the
            // identity rotation it faces +z, straight at the object. The 0.1 s wait lets it settle
            // before E is pressed.
            Vector3 target = TestGame.Find<Transform>(name).position;
            Object.FindObjectsByType<Character>(FindObjectsInactive.Include).Single()
                .Teleport(new Vector3(target.x, 0.05f, target.z - 1.2f), Quaternion.identity);
            Host.Program.Wait(0.1f);
            TestGame.Press("e");
        }

        private static void FastForward(float seconds)
        {
            // At sixty times speed, FastForward(240f) waits 4 s of host time for about 240 s of
            // game time. The scale is then set back to 1.
            Time.timeScale = 60f;
            Host.Program.Wait(seconds / 60f);
            Time.timeScale = 1f;
        }

        /// <summary>Waits until the line is typed out, then taps E to go on.</summary>
        private static void NextLine()
        {
            // 1.5 s is given for the line to finish typing, so the E press goes on to the next
            // line.
            Host.Program.Wait(1.5f);
            TestGame.Press("e");
        }

        private static void Buy(string product)
        {
            // A product is first selected by its button and then bought with the Купить button.
            TestGame.Click(product);
            TestGame.Click("Купить");
        }

        /// <summary>
        /// Keeps x and z, dropping the height, so positions compare on the floor plane.
        /// </summary>
        private static Vector2 Ground(Transform item) => new Vector2(item.position.x, item.position.z);

        /// <summary>
        /// activeSelf reads the object's own flag, not whether its parents are active.
        /// </summary>
        private static bool Active(string name) => TestGame.Find<Transform>(name).gameObject.activeSelf;

        [Fact]
        public void AWorkingDayOpensAndClosesTheChurchPaysTheQuotaAndSleepsIntoTheNextMorning()
        {
            // Budget 30 with the sermon owned; paying day 1's quota leaves 20, as checked below.
            StartChurch(Explained(30, "sermon"));
            DayCycleController day = Day;
            var doors = new List<bool>();
            // Only changes of the doors are recorded, in order. The first Door press happens
            // during preparation, leaves them shut and adds nothing.
            day.DoorsChanged += doors.Add;
            Assert.Contains("День 1 · подготовка", Screen);

            Use("Door");
            Assert.False(day.AreDoorsOpen);
            Use("ShiftButton");
            Assert.Equal(DayPhase.ReceivingGuests, day.Phase);
            Use("EntranceButton");
            Host.Program.Wait(1f);
            // After a second, the entrance has swung the door hinge to 270 degrees.
            Assert.Equal(270f, TestGame.Find<Transform>("Hinge").localEulerAngles.y, 1);
            Use("Door");
            Assert.Equal(new[] { true, false }, doors);
            // The shift's time has started running down, a few seconds into its 240.
            Assert.InRange(day.RemainingTime, 230f, 239f);

            // Running past the remaining time ends the shift. No guests are inside, so the phase
            // goes straight to Closed.
            FastForward(240f);
            Assert.Equal(DayPhase.Closed, day.Phase);
            Assert.Contains("День 1 · смена завершена", Screen);
            Use("QuotaStation");
            Assert.True(day.QuotaPaid);
            Assert.Equal(20, day.ChurchBudget);

            Use("Bed");
            Assert.Contains("День 2", Screen);
            // Sleeping shows the next day's title at once, then needs about 2.5 s of transition.
            // After it, the camera is back at its start and the new morning is saved.
            Assert.True(day.IsTransitioning);
            Host.Program.Wait(2.5f);
            Assert.Equal((2, DayPhase.Preparation), (day.DayNumber, day.Phase));
            Assert.Equal(new Vector3(0f, 1.6f, -5f), Camera.main.transform.position);
            Assert.Contains("День 2 · подготовка", Screen);
            Assert.Equal((2, 20, 0), (Saved.Day, Saved.Budget, Saved.FailedQuotas));
        }

        [Fact]
        public void WithoutDevelopmentTheDaysFollowTheSequenceAndTheLastOneEndsTheRun()
        {
            // Without ChurchDevelopment the day lengths, quotas and run end come from the day
            // sequence instead.
            StartChurch(development: false);
            DayCycleController day = Day;
            Assert.Null(day.Development);
            // What the mail would have paid: the quotas of days 2 and 3 (day 1's is skipped once).
            day.TryCreditDispatchedOrder(50);

            for (int number = 1; number <= 3; number++)
            {
                Assert.Equal(number, day.DayNumber);
                Use("ShiftButton");
                FastForward(300f);
                // Day 1 stays unpaid, which gives one failed quota. Days 2 and 3 are paid from the
                // 50 credited above, leaving 0.
                if (number > 1) Use("QuotaStation");
                Use("Bed");
            }

            // Sleeping after the last day ends the run instead of starting day 4.
            Assert.Equal(DayPhase.RunComplete, day.Phase);
            Assert.Equal((3, 1, 0), (day.DayNumber, day.FailedQuotas, day.ChurchBudget));
        }

        [Fact]
        public void TheShopTerminalSellsChurchProductsWhileTheGameIsPaused()
        {
            // Budget 300: buying the pulpit, stained glass and big table leaves 102, so the three
            // cost 198 in total.
            StartChurch(Explained(300));
            Use("Shop");
            // Opening the shop pauses the game with time scale 0 and frees the cursor, until Назад
            // restores both.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            string screen = Screen;
            Assert.Contains("Лавка церкви", screen);
            Assert.Contains("[Кафедра]\n[$60   ·   +5 к престижу]", screen);
            // The donation box is listed with its requirement, the pulpit, in place of the
            // prestige it gives.
            Assert.Contains("[Ящик для пожертвований]\n[$30   ·   нужна кафедра]", screen);

            Buy("Кафедра");
            Assert.Contains("Кафедра: установлено! Утром ответьте на звонок.", Screen);
            Assert.True(Active("Pulpit"));
            Buy("Витражи");
            // The stained glass switches the New decor on and the Old one off, and raises the
            // level threshold to 10.
            Assert.True(Active("New"));
            Assert.False(Active("Old"));
            Assert.Equal(10, Development.Level.Threshold);
            Buy("Большой стол");
            Assert.Equal(8, TestGame.Find<CandleTable>("CandleTable").Capacity);
            Assert.Contains("$102  ·  Престиж 10", Screen);
            // Every purchase is saved at once, in buying order.
            Assert.Equal(new[] { "sermon", "decor", "table" }, Saved.Purchased);

            TestGame.Click("Назад");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void WithoutDevelopmentThePhoneBriefsAndTheTerminalSellsADeliveryPackage()
        {
            StartChurch(development: false);
            // Credits 20 for the purchase below; the $6 candles leave 14.
            Day.TryCreditDispatchedOrder(20);
            Use("Phone");
            Assert.Contains("Диспетчер: Доброе утро!", Screen);
            NextLine();
            // The morning briefing leaves a package at (−6, 6). A bought delivery lands at (−3,
            // 6), beside it.
            Assert.Equal(new Vector2(-6f, 6f), Ground(TestGame.Find<Transform>("Package(Clone)")));

            Use("Shop");
            TestGame.Click("Свечи   ·   $6");
            Assert.Contains("Свечи: посылка у входа.", Screen);
            Assert.Equal(14, Day.ChurchBudget);
            Assert.Contains(new Vector2(-3f, 6f), Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
                .Where(item => item.name == "Package(Clone)").Select(Ground));
        }

        [Fact]
        public void ContinueRestoresTheSavedRun()
        {
            ChurchRunSave save = Explained(75, "sermon", "decor");
            // With day 2 and the shift fact already recorded, Continue must restore the day,
            // money, decor and checklist state.
            save.Day = 2;
            save.TutorialFacts.Add("shift");
            StartChurch(save);

            string screen = Screen;
            Assert.Contains("День 2 · подготовка", screen);
            Assert.Contains("Деньги: $75", screen);
            Assert.Contains("Запустить пневмопочту", screen);
            Assert.True(Active("Pulpit"));
            Assert.False(Active("Old"));
            // The prestige and guest limit come from the two owned products being applied again on
            // load.
            Assert.Equal(10, Development.Prestige);
            Assert.Equal(6, Day.GuestLimit);
        }

        [Fact]
        public void TheTutorialChecklistTicksTasksAsTheirFactsAreRecorded()
        {
            StartChurch();
            // A new run writes its save at once: day 1, with the intro not yet explained.
            Assert.Equal((1, false), (Saved.Day, Saved.IntroExplained));
            Assert.Contains("Текущая задача: \n\nОтветить на звонок", Screen);

            Use("Phone");
            NextLine();
            NextLine();
            // Two lines into the phone call, the answer-the-call task is ticked and the checklist
            // moves on to starting the service.
            Assert.Contains("Текущая задача: \n\nНачать службу", Screen);
            Use("ShiftButton");
            Assert.Contains("Текущая задача: \n\nЗапустить пневмопочту", Screen);
        }

        [Fact]
        public void ThePhoneRingsUntilAnsweredAndOneCallPlaysEveryPendingExplanation()
        {
            // The sermon is owned but nothing is explained, and a quota warning is pending. A
            // single call must therefore play the warning, the intro, the expansion and the pulpit
            // explanation, in that order.
            ChurchRunSave save = Explained(0, "sermon");
            save.IntroExplained = save.ExpansionExplained = false;
            save.Explained.Clear();
            save.QuotaWarningPending = true;
            StartChurch(save);
            TutorialPhone phone = TestGame.Find<TutorialPhone>("Phone");
            // Two ring-time changes in the first 6 s show that it keeps ringing while unanswered.
            float seen = 0f; // the next-ring time before the first ring
            Assert.Equal(2, Rings(phone, 6f, ref seen));

            Use("Phone");
            Assert.Contains("Диспетчер: Вчерашний взнос не сдан.", Screen);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            NextLine();
            Assert.Contains("С первым утром!", Screen);
            TestGame.Press("e");
            Assert.Contains("С первым утром!", Screen);
            TestGame.Press("e");
            Assert.Contains("Начните смену кнопкой", Screen);
            InputDriver.Press("e");
            Host.Program.Wait(1f);
            InputDriver.Release("e");
            Host.Program.Wait(0.1f);
            Assert.Contains("Церковь растёт.", Screen);
            NextLine();
            Assert.Contains("Кафедра готова.", Screen);
            NextLine();

            // At the end of the call the cursor is locked again and each pending flag is cleared
            // in the save. The next 6 s then bring no new ring.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            ChurchRunSave saved = Saved;
            Assert.False(saved.QuotaWarningPending);
            Assert.True(saved.IntroExplained && saved.ExpansionExplained);
            Assert.Equal(new[] { "sermon" }, saved.Explained);
            Assert.Equal(0, Rings(phone, 6f, ref seen));
        }

        /// <summary>
        /// Waits, counting the phone's rings since the next-ring time last seen: each ring sets a new one.
        /// </summary>
        private static int Rings(TutorialPhone phone, float seconds, ref float seen)
        {
            // Samples the phone's _nextRing field every 0.1 s: 61 samples for 6 s, the first one
            // without waiting. Each change counts as one ring.
            int rings = 0;
            for (int i = 0; i <= Mathf.RoundToInt(seconds * 10f); i++)
            {
                if (i > 0)
                    Host.Program.Wait(0.1f);
                float next = (float)Field(phone, "_nextRing");
                if (next != seen)
                {
                    rings++;
                    seen = next;
                }
            }
            return rings;
        }

        [Fact]
        public void ConversationsPlayTheirNodesAndKorneevRemembersTheFirstMeeting()
        {
            // No budget and nothing bought; only the conversations are under test.
            StartChurch(Explained(0));
            Use("Korneev");
            Assert.Contains("Корнеев: Здравствуй.", Screen);
            NextLine();
            // One line is enough to record the first meeting, so the second talk opens with a
            // different greeting.
            Assert.True(Saved.MetKorneev);
            Use("Korneev");
            Assert.Contains("Корнеев: Снова ты?", Screen);
            NextLine();

            Use("Confession");
            Assert.Contains("Прихожанин: Простите меня", Screen);
            NextLine();
            // The confession ends after one line and leaves no speaker text on screen.
            Assert.DoesNotContain("Прихожанин", Screen);
        }

        // ---- the rules ----

        [Fact]
        public void DayCyclePhasesAndDoorsFollowTheShift()
        {
            // Judging by the asserts, a 10 s shift and a run that ends after day 2.
            var cycle = new DayCycle(10f, 2);
            var doors = new List<bool>();
            cycle.DoorsChanged += doors.Add;
            Assert.False(cycle.TryOpen());
            Assert.False(cycle.TryStartNextDay(10f));
            Assert.True(cycle.TryStartShift());
            Assert.False(cycle.TryStartShift());
            Assert.True(cycle.TryOpen());
            Assert.False(cycle.TryOpen());

            cycle.Update(4f, 0);
            Assert.Equal(6f, cycle.RemainingTime);
            Assert.True(cycle.TryClose());
            // A NaN step must leave the timer untouched. Otherwise the remaining time after the
            // next step would be NaN, not the 0 asserted.
            cycle.Update(float.NaN, 0);
            cycle.Update(7f, 2);
            // Time runs out with 2 guests still inside. The phase waits for them, and the doors
            // open again, which adds a third change.
            Assert.Equal((DayPhase.WaitingForGuestsToLeave, 0f, true), (cycle.Phase, cycle.RemainingTime, cycle.AreDoorsOpen));
            Assert.False(cycle.TryClose());
            cycle.Update(1f, 0);
            // Once no guests are left, the day closes and the doors shut, which is the fourth
            // change.
            Assert.Equal((DayPhase.Closed, false), (cycle.Phase, cycle.AreDoorsOpen));
            Assert.Equal(new[] { true, false, true, false }, doors);

            Assert.False(cycle.TryFinishRun());
            Assert.True(cycle.TryStartNextDay(20f));
            Assert.Equal((2, DayPhase.Preparation, 20f), (cycle.DayNumber, cycle.Phase, cycle.RemainingTime));
            cycle.TryStartShift();
            cycle.Update(20f, 0);
            // Day 2 is the last of two, so only finishing the run is allowed after it.
            Assert.False(cycle.TryStartNextDay(20f));
            Assert.True(cycle.TryFinishRun());
            Assert.Equal(DayPhase.RunComplete, cycle.Phase);

            // An endless cycle never finishes the run and keeps starting new days.
            var endless = new DayCycle(1f, 1, endless: true);
            endless.TryStartShift();
            endless.Update(1f, 0);
            Assert.False(endless.TryFinishRun());
            Assert.True(endless.TryStartNextDay(1f));
        }

        [Fact]
        public void TheEconomyCreditsSpendsAndCountsEachMissedQuotaOnce()
        {
            var economy = new ChurchEconomy();
            Assert.True(economy.TryCredit(50));
            // A credit that would overflow the budget is refused, and the budget stays at 50.
            Assert.False(economy.TryCredit(int.MaxValue));
            Assert.False(economy.TrySpend(60));
            Assert.True(economy.TrySpend(20));
            Assert.False(economy.TryPayQuota(40));
            Assert.True(economy.TryPayQuota(30));
            // After the quota is paid, a further payment, even of 0, is refused.
            Assert.False(economy.TryPayQuota(0));
            Assert.Equal(0, economy.Budget.Value);
            // FinishDay returns true only when it records a missed quota. The paid day gives
            // false.
            Assert.False(economy.FinishDay(30));

            economy.BeginNextDay();
            Assert.True(economy.FinishDay(10));
            // A day's missed quota counts once, and a quota of 0 is never missed, so FailedQuotas
            // ends at 1.
            Assert.False(economy.FinishDay(10));
            economy.BeginNextDay();
            Assert.False(economy.FinishDay(0));
            Assert.Equal(1, economy.FailedQuotas);
            // Negative saved values are clamped to 0 on restore.
            economy.RestoreMorning(-5, -1);
            Assert.Equal((0, 0), (economy.Budget.Value, economy.FailedQuotas));
        }

        [Fact]
        public void AQuotaIsRefusedWithItsShortfallAndASecondMissedOneBlocksSleep()
        {
            ChurchRunSave save = Explained(4);
            save.FailedQuotas = 1;
            StartChurch(save);
            DayCycleController day = Day;
            // A quota can only be paid once the church is closed; the refusal gives the reason.
            Assert.False(day.TryPayQuota(out string reason));
            Assert.Equal("Сначала закрой церковь.", reason);
            Use("ShiftButton");
            FastForward(240f);

            Use("QuotaStation");
            Assert.False(day.QuotaPaid);
            Assert.False(day.TryPayQuota(out reason));
            // The day 1 quota is 10 against a budget of 4, so the shortfall is $6.
            Assert.Equal("Не хватает $6.", reason);
            Use("Bed");
            // With one failed quota already saved, a second unpaid one keeps the hero awake. The
            // day, the phase and the transition stay as they were.
            Assert.Equal((1, DayPhase.Closed, false), (day.DayNumber, day.Phase, day.IsTransitioning));

            day.TryCreditDispatchedOrder(6);
            Use("QuotaStation");
            Assert.Equal(0, day.ChurchBudget);
            Use("Bed");
            Host.Program.Wait(2.5f);
            // Paying late still counts, so the failed count in the save stays 1.
            Assert.Equal((2, 1), (day.DayNumber, Saved.FailedQuotas));
        }

        [Fact]
        public void AfterTheSeventhDayTheShiftKeepsItsLastLengthAndNoQuotaIsDue()
        {
            var config = Resources.Load<ChurchProgressionConfig>("Configs/Gameplay/Days/ChurchProgression");
            // Day 9 keeps the 420 s of day 7, and from day 8 the quota is 0.
            Assert.Equal((420f, 420f), (config.Duration(7), config.Duration(9)));
            Assert.Equal((120, 0), (config.Quota(7), config.Quota(8)));
        }

        [Fact]
        public void APurchaseIsRefusedWhenClosedShortOwnedOrMissingItsRequirement()
        {
            StartChurch(Explained(100));
            ChurchDevelopment development = Development;
            ChurchUnlock Product(string id) => development.Products.Single(product => product.Id == id);

            // The donation box is refused before the sermon, its main activity, is owned.
            Assert.False(development.TryBuy(Product("donation"), out string message));
            Assert.Equal("Сначала купите основную активность.", message);
            // The sermon costs 60 and leaves 40, too little for the decor.
            Assert.True(development.TryBuy(Product("sermon"), out _));
            Assert.False(development.TryBuy(Product("sermon"), out message));
            Assert.Equal("Уже куплено.", message);
            Assert.False(development.TryBuy(Product("decor"), out message));
            Assert.Equal("Не хватает денег.", message);

            Use("ShiftButton");
            // Once the shift has started, buying is refused. The shop terminal does not open
            // either, so time keeps running and the budget and purchases are unchanged.
            Assert.False(development.TryBuy(Product("table"), out message));
            Assert.Equal("Покупка сейчас недоступна.", message);
            Use("Shop");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(40, Day.ChurchBudget);
            Assert.Equal(new[] { "sermon" }, development.Save.Purchased);
        }

        [Fact]
        public void AnUnreadableSaveFallsBackToANewRunAndSavedValuesAreClamped()
        {
            // An unparsable save is only warned about. The run starts fresh at day 1 with 0 money,
            // and a new save replaces the bad one.
            StartChurch("{ not json", true);
            Assert.Contains(TestGame.Log, line => line.StartsWith("Warning: Church save could not be read"));
            Assert.Equal((1, 0), (Day.DayNumber, Day.ChurchBudget));
            Assert.Equal(1, Saved.Day);

            var save = JsonUtility.FromJson<ChurchRunSave>("{\"Day\":0,\"Budget\":-5,\"FailedQuotas\":-2,\"Purchased\":null}");
            // Validate raises day 0 to 1, clamps negative money and failed quotas to 0, and turns
            // a null purchase list into an empty one.
            save.Validate();
            Assert.Equal((1, 0, 0), (save.Day, save.Budget, save.FailedQuotas));
            Assert.Empty(save.Purchased);
        }

        [Fact]
        public void CancellingADialogueLeavesItUndoneAndGivesInputBack()
        {
            StartChurch(Explained(0));
            Use("Korneev");
            Assert.Contains("Корнеев: Здравствуй.", Screen);
            // Escape cancels the conversation mid-line. The first meeting stays unrecorded, the
            // cursor is locked again and time runs at normal speed.
            TestGame.Press("escape");
            Assert.DoesNotContain("Корнеев", Screen);
            Assert.False(Development.Save.MetKorneev);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(1f, Time.timeScale);

            Use("Korneev");
            // The cancelled talk was not counted, so the first-meeting greeting plays again.
            Assert.Contains("Корнеев: Здравствуй.", Screen);
        }
    }
}
