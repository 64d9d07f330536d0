/*
 * Checks that switching scenes through SceneSwitcherService runs a registered scene's bootstrap
 * hooks in a fixed order behind the loading screen, and that the next switch disposes the services
 * the previous scene registered. Every stub appends to the shared Calls list, so the test compares
 * one flat sequence of events. SceneManager.RegisterScene is given a factory that builds a
 * RecordingBootstrap; the bootstrap registers a SceneService in the scene's container and checks
 * that it can reach AppStateService from the project container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Project.Develop.Runtime.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class SceneSwitcherTests
    {
        /// <summary>
        /// Static, so it outlives a single test and must be cleared before each run.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public class RecordingBootstrap : SceneBootstrap
        {
            public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = default)
            {
                Calls.Add("registrations");
                // The expected sequence puts this service's Initialize right after the
                // registrations and before the bootstrap's Initialize, and its Dispose on the
                // following switch.
                container.RegisterAsSingle(_ => new SceneService()).NonLazy();
                // AppStateService is registered only in the project container, so this resolve
                // passing shows that the scene container falls back to it.
                Assert.NotNull(container.Resolve<AppStateService>());
            }

            public override IEnumerator Initialize()
            {
                Calls.Add("initialize");
                // The yield spreads Initialize over more than one coroutine step, yet both entries
                // must still come before the loading screen hides.
                yield return null;
                Calls.Add("initialized");
            }

            public override void Run() => Calls.Add("run");
        }

        private sealed class SceneService : IInitializable, IDisposable
        {
            public void Initialize() => Calls.Add("scene service initialized");
            public void Dispose() => Calls.Add("scene service disposed");
        }

        private sealed class LoadingScreen : ILoadingScreen
        {
            public bool IsShow { get; private set; }
            public void Show() { IsShow = true; Calls.Add("loading shown"); }
            public void Hide() { IsShow = false; Calls.Add("loading hidden"); }
        }

        [Fact]
        public void SwitchRunsTheBootstrapInOrderBehindTheLoadingScreenAndDisposesThePreviousScene()
        {
            TestGame.Reset();
            Calls.Clear();
            SceneManager.RegisterScene("Test", () => new GameObject("Bootstrap").AddComponent<RecordingBootstrap>());
            var project = new DIContainer();
            var appState = new AppStateService(new CommonInputReader());
            project.RegisterAsSingle(_ => appState);
            var switcher = new SceneSwitcherService(new SceneLoaderService(), new LoadingScreen(), project, appState);
            var coroutines = new GameObject("Coroutines").AddComponent<CoroutinesPerformer>();

            // Each switch runs as a coroutine, and the half-second wait gives it frames to finish,
            // so the two switches do not interleave.
            coroutines.StartPerform(switcher.ProcessSwitchTo("Test"));
            Host.Program.Wait(0.5f);
            coroutines.StartPerform(switcher.ProcessSwitchTo("Test"));
            Host.Program.Wait(0.5f);

            // Traced, the expected list holds 14 entries: "loading shown", these six, "loading
            // shown", "scene service disposed", then these six again; the second switch shows the
            // loading screen before the old scene is disposed.
            var once = new[] { "registrations", "scene service initialized", "initialize", "initialized", "loading hidden", "run" };
            var expected = new List<string> { "loading shown" };
            expected.AddRange(once);
            expected.Add("loading shown");
            expected.Add("scene service disposed");
            expected.AddRange(once);
            Assert.Equal(expected, Calls);
        }
    }
}
