// Stand-in for UnityEngine (animation module): Animator keeps its parameters; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [field: SerializeField] public bool applyRootMotion { get; set; }
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        // Deterministic FNV-1a hash of the name, so the same name always gives the same id.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetFloat(int id, float value) => _floats[id] = value;
        // Damped: moves towards the target with time constant dampTime (exponential approach).
        public void SetFloat(int id, float value, float dampTime, float deltaTime) =>
            _floats[id] = dampTime <= 0f ? value : Mathf.Lerp(GetFloat(id), value, 1f - Mathf.Exp(-deltaTime / dampTime));
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(int id, bool value) => _bools[id] = value;
    }

    public struct AnimatorClipInfo
    {
        public float weight { get; }
    }

    public class AnimationEvent
    {
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }
}
