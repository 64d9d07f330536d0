/*
 * Tests the DI container's lifetime rules. A Service records its creation, Initialize and Dispose
 * calls in a shared log list, so each test can assert the exact order of these events. The tests
 * cover when singletons are built (lazily on Resolve, or at Initialize when marked NonLazy),
 * disposal in reverse order, a second Dispose that does nothing, and a child container that falls
 * back to its parent. The assembly attribute turns off parallel runs for every test in the
 * assembly, so tests that share static game state never overlap.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Infrastructure.DI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class DIContainerTests
    {
        /// <summary>
        /// Writes "create", "init" and "dispose" entries with its name into the list it is given,
        /// which shows when the container builds, initializes and disposes each instance.
        /// </summary>
        private sealed class Service : IInitializable, IDisposable
        {
            private readonly List<string> _log;
            private readonly string _name;

            public Service(List<string> log, string name)
            {
                _log = log;
                _name = name;
                _log.Add("create " + name);
            }

            public void Initialize() => _log.Add("init " + _name);
            public void Dispose() => _log.Add("dispose " + _name);
        }

        /// <summary>
        /// Has no lifetime interfaces, so the container has nothing to initialize or dispose for
        /// it.
        /// </summary>
        private sealed class Other
        {
        }

        [Fact]
        public void LazyEntriesWaitForResolveAndNonLazyOnesAreBuiltAndInitializedInOrder()
        {
            var log = new List<string>();
            var container = new DIContainer();
            // Registered without NonLazy, so Initialize leaves it alone and only the first Resolve
            // below creates it.
            container.RegisterAsSingle(_ => new Service(log, "lazy"));
            container.RegisterAsSingle<IDisposable>(_ => new Service(log, "first")).NonLazy();
            container.RegisterAsSingle<IInitializable>(_ => new Service(log, "second")).NonLazy();

            container.Initialize();

            // Both eager entries are created, in registration order, before either is initialized.
            // The lazy one is still absent.
            Assert.Equal(new[] { "create first", "create second", "init first", "init second" }, log);
            // The two resolves return one instance and add a single "create lazy" entry, which is
            // the fifth and last in the log.
            Assert.Same(container.Resolve<Service>(), container.Resolve<Service>());
            Assert.Equal("create lazy", log[4]);
            Assert.Equal(5, log.Count);
        }

        [Fact]
        public void DisposeDisposesWhatItCreatedLastFirstAndOnlyOnce()
        {
            var log = new List<string>();
            var container = new DIContainer();
            container.RegisterAsSingle(_ => new Service(log, "a"));
            // The factory for b resolves Service first, so a is created before b. Disposal is then
            // expected in reverse: b, then a.
            container.RegisterAsSingle<IDisposable>(c => { c.Resolve<Service>(); return new Service(log, "b"); });
            // Never resolved, so nothing is created for it and nothing is disposed.
            container.RegisterAsSingle(_ => new Other());
            container.Resolve<IDisposable>();

            container.Dispose();
            // The repeated Dispose adds no entries, so each instance is disposed only once.
            container.Dispose();

            Assert.Equal(new[] { "create a", "create b", "dispose b", "dispose a" }, log);
        }

        [Fact]
        public void SceneContainerResolvesWhatItLacksFromItsParentAndDisposesOnlyItsOwn()
        {
            var log = new List<string>();
            var project = new DIContainer();
            project.RegisterAsSingle(_ => new Service(log, "project"));
            // The scene container takes project as its parent.
            var scene = new DIContainer(project);
            scene.RegisterAsSingle(c => new Other());

            Assert.Same(project.Resolve<Service>(), scene.Resolve<Service>());
            Assert.NotNull(scene.Resolve<Other>());
            // Lookup goes from the child up to the parent, never down, so the parent cannot see
            // what only the scene registered.
            Assert.Throws<InvalidOperationException>(() => project.Resolve<Other>());

            scene.Dispose();
            // The scene resolved the project's Service, yet disposing the scene leaves that
            // instance undisposed.
            Assert.DoesNotContain("dispose project", log);
        }
    }
}
