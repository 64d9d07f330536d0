// Stand-in for UnityEngine (core module): ScriptableObject — data assets created by code, cloned or loaded by Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { s_Assets.Add(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// An abstract type makes this throw, while Unity's CreateInstance logs an error and
        /// returns null.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateRaw(type);
            so.RunCreatedMessages();
            return so;
        }

        internal static ScriptableObject CreateRaw(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        // As Unity does for created and loaded assets: Awake, then OnEnable.
        internal void RunCreatedMessages()
        {
            Messages m = Messages.Of(this);
            Messages.Call(this, m.Awake);
            Messages.Call(this, m.OnEnable);
        }

        internal ScriptableObject CloneAsset()
        {
            ScriptableObject clone = CreateRaw(GetType());
            var remap = new Dictionary<Object, Object> { [this] = clone };
            Serializer.CopyFields(this, clone, remap);
            clone.name = name + "(Clone)";
            clone.RunCreatedMessages();
            return clone;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Messages m = Messages.Of(this);
            Messages.Call(this, m.OnDisable);
            Messages.Call(this, m.OnDestroy);
            base.DestroyNow();
        }
    }
}
