// Stand-in for UnityEngine (core module): Component, Behaviour and MonoBehaviour (coroutines, destroyCancellationToken).
using System;
using System.Collections;
using System.Threading;

namespace UnityEngine
{
    public class Component : Object
    {
        // Set by GameObject while it constructs a component, so even constructors see their gameObject.
        [ThreadStatic] internal static GameObject s_Constructing;

        internal GameObject m_GameObject;
        internal bool m_Awoken;        // Awake ran (it is in a scene and was active once)
        internal bool m_EnabledCalled; // OnEnable ran and OnDisable not yet: active and enabled
        internal bool m_Started;

        public Component() { m_GameObject = s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Only the parameterless overload exists here; Unity also has
        /// GetComponentInParent&lt;T&gt;(bool includeInactive).
        /// </summary>
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        internal override void DestroyNow() => Activation.DestroyComponent(this);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.IsLive || !m_Awoken) return;
                if (value) Activation.Enable(this);
                else Activation.Disable(this, false);
            }
        }

        public bool isActiveAndEnabled => m_EnabledCalled && !m_Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        private CancellationTokenSource m_DestroyCts;

        public CancellationToken destroyCancellationToken
        {
            get
            {
                m_DestroyCts ??= new CancellationTokenSource();
                if (m_Destroyed && !m_DestroyCts.IsCancellationRequested) m_DestroyCts.Cancel();
                return m_DestroyCts.Token;
            }
        }

        internal void CancelDestroyToken()
        {
            if (m_DestroyCts == null || m_DestroyCts.IsCancellationRequested) return;
            try { m_DestroyCts.Cancel(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        /// <summary>
        /// Coroutines can be stopped only by their Coroutine handle here, while Unity also accepts
        /// an IEnumerator or a method name and offers StopAllCoroutines.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { if (routine != null) CoroutineRunner.Stop(this, routine, null); }
    }
}
