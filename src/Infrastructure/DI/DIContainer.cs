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
        private readonly List<Type> _requests = new List<Type>();
        private bool _disposed;

        public DIContainer() : this(null)
        {
        }

        public DIContainer(DIContainer parent)
        {
            _parent = parent;
        }

        public IRegistrationOptions RegisterAsSingle<T>(Func<DIContainer, T> creator)
        {
            if (creator == null) throw new ArgumentNullException(nameof(creator));
            if (_registrations.ContainsKey(typeof(T)))
                throw new InvalidOperationException($"{typeof(T).Name} is already registered.");

            var registration = new Registration(typeof(T), container => creator(container));
            _registrations.Add(typeof(T), registration);
            _registrationOrder.Add(registration);
            return registration;
        }

        public T Resolve<T>()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(DIContainer));

            if (_registrations.TryGetValue(typeof(T), out Registration registration))
                return (T)GetInstance(registration);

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
            if (_disposed) return;
            _disposed = true;

            for (int i = _createdInstances.Count - 1; i >= 0; i--)
                if (_createdInstances[i] is IDisposable disposable)
                    disposable.Dispose();

            _createdInstances.Clear();
            _registrations.Clear();
            _registrationOrder.Clear();
        }

        private object GetInstance(Registration registration)
        {
            if (registration.IsCreated)
                return registration.Instance;

            // A factory that resolves its own type, directly or through others, would recurse forever.
            if (_requests.Contains(registration.Type))
                throw new InvalidOperationException($"Cyclic dependency while resolving {registration.Type.Name}.");

            _requests.Add(registration.Type);
            try
            {
                registration.Create(this);
            }
            finally
            {
                _requests.Remove(registration.Type);
            }

            _createdInstances.Add(registration.Instance);
            return registration.Instance;
        }

        private sealed class Registration : IRegistrationOptions
        {
            private readonly Func<DIContainer, object> _creator;

            public Registration(Type type, Func<DIContainer, object> creator)
            {
                Type = type;
                _creator = creator;
            }

            public Type Type { get; }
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
