/*
 * Keeps lazily created singletons keyed by their exact registered type, and falls back to a parent
 * container for types it lacks. Registrations are kept in order, so Initialize can build the
 * NonLazy entries and then initialize them in that same order. Creation order is tracked
 * separately, so Dispose can tear instances down in reverse. Each factory receives the resolving
 * container and can resolve its own dependencies through it.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Infrastructure.DI
{
    /// <summary>
    /// Holds one singleton per registered type, created on first Resolve by its factory. A scene
    /// container has the project container as its parent and resolves from it what it lacks.
    /// </summary>
    public class DIContainer : IDisposable
    {
        private readonly DIContainer _parent;
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly List<Registration> _registrationOrder = new List<Registration>();
        private readonly List<object> _createdInstances = new List<object>();

        public DIContainer() : this(null)
        {
        }

        public DIContainer(DIContainer parent)
        {
            _parent = parent;
        }

        public IRegistrationOptions RegisterAsSingle<T>(Func<DIContainer, T> creator)
        {
            var registration = new Registration(container => creator(container));
            // Dictionary.Add throws ArgumentException when the same type is registered twice in
            // this container; a registration of that type in the parent is shadowed instead.
            _registrations.Add(typeof(T), registration);
            _registrationOrder.Add(registration);
            return registration;
        }

        public T Resolve<T>()
        {
            // Lookup uses the exact type argument, so resolving an interface or base class finds
            // nothing unless that exact type was registered.
            if (_registrations.TryGetValue(typeof(T), out Registration registration))
                return (T)GetInstance(registration);

            // The parent creates and lists the instance itself, so this container's Dispose never
            // disposes it.
            if (_parent != null)
                return _parent.Resolve<T>();

            throw new InvalidOperationException($"No registration for {typeof(T).Name}.");
        }

        /// <summary>
        /// Creates the NonLazy entries in registration order, then initializes those that are
        /// IInitializable in the same order.
        /// </summary>
        public void Initialize()
        {
            // The eager entries are gathered before anything is created, so all of them exist
            // before any is initialized; an entry already created through Resolve is simply
            // reused.
            var eager = _registrationOrder.FindAll(registration => registration.IsNonLazy);

            foreach (Registration registration in eager)
                GetInstance(registration);

            foreach (Registration registration in eager)
                if (registration.Instance is IInitializable initializable)
                    initializable.Initialize();
        }

        /// <summary>
        /// Disposes the singletons this container created, the last created first.
        /// </summary>
        public void Dispose()
        {
            for (int i = _createdInstances.Count - 1; i >= 0; i--)
                if (_createdInstances[i] is IDisposable disposable)
                    disposable.Dispose();

            // After this the container holds no registrations, so a later Resolve goes to the
            // parent or throws.
            _createdInstances.Clear();
            _registrations.Clear();
            _registrationOrder.Clear();
        }

        private object GetInstance(Registration registration)
        {
            if (registration.IsCreated)
                return registration.Instance;

            registration.Create(this);

            // The instance is listed only after its creator returns, so dependencies resolved
            // inside the creator come earlier in the list and are disposed after the object that
            // uses them.
            _createdInstances.Add(registration.Instance);
            return registration.Instance;
        }

        private sealed class Registration : IRegistrationOptions
        {
            private readonly Func<DIContainer, object> _creator;

            public Registration(Func<DIContainer, object> creator)
            {
                _creator = creator;
            }

            public bool IsNonLazy { get; private set; }
            public bool IsCreated { get; private set; }
            public object Instance { get; private set; }

            public void NonLazy() => IsNonLazy = true;

            public void Create(DIContainer container)
            {
                Instance = _creator(container);
                IsCreated = true;
            }
        }
    }
}
