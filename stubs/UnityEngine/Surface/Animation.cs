// Stand-in for the Unity engine: animation surface (Animator, controllers, clips). Nothing is posed; the animator keeps
// its current state and parameters, and a state's normalized time runs on the engine clock over its clip's length.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
        /// <summary>
        /// Empty here, so no object is posed; in Unity this poses the GameObject as the clip stands
        /// at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = System.Array.Empty<AnimationClip>();
        /// <summary>
        /// Settable here, with null turned into an empty array; Unity's property is read-only and
        /// lists the controller's clips.
        /// </summary>
        public virtual AnimationClip[] animationClips { get => m_Clips; set => m_Clips = value ?? System.Array.Empty<AnimationClip>(); }

        // A state is named after its clip, on the base layer: "Base Layer.<clip>".
        internal virtual AnimationClip ClipForState(int hash)
            => animationClips.FirstOrDefault(c => c != null && (Animator.StringToHash("Base Layer." + c.name) == hash || Animator.StringToHash(c.name) == hash));
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly List<AnimationClipPair> m_Pairs = new List<AnimationClipPair>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                m_Pairs.Clear();
                if (value != null) foreach (AnimationClip c in value.animationClips) m_Pairs.Add(new AnimationClipPair { originalClip = c });
            }
        }
        private RuntimeAnimatorController m_Controller;

        public override AnimationClip[] animationClips
        {
            get => m_Pairs.Select(p => p.overrideClip ?? p.originalClip).ToArray();
            set => base.animationClips = value;
        }

        // The state keeps its original clip's name; its length comes from the override.
        internal override AnimationClip ClipForState(int hash)
        {
            AnimationClipPair p = m_Pairs.FirstOrDefault(x => x.originalClip != null && (Animator.StringToHash("Base Layer." + x.originalClip.name) == hash || Animator.StringToHash(x.originalClip.name) == hash));
            return p == null ? null : p.overrideClip ?? p.originalClip;
        }

        public AnimationClipPair[] clips
        {
            get => m_Pairs.Select(p => new AnimationClipPair { originalClip = p.originalClip, overrideClip = p.overrideClip }).ToArray();
            set { foreach (AnimationClipPair v in value) Set(v.originalClip, v.overrideClip); }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClipPair p in m_Pairs) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(p.originalClip, p.overrideClip));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) Set(kv.Key, kv.Value);
        }

        private void Set(AnimationClip original, AnimationClip overrideClip)
        {
            AnimationClipPair p = m_Pairs.FirstOrDefault(x => x.originalClip == original);
            if (p != null) p.overrideClip = overrideClip;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName;
        internal float m_NormalizedTime, m_Length;
        internal bool m_Loop;
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_ShortName;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool loop => m_Loop;
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        private const float DefaultLength = 1f;
        private readonly Dictionary<int, (AnimatorControllerParameterType type, object value)> m_Params = new Dictionary<int, (AnimatorControllerParameterType, object)>();
        private RuntimeAnimatorController m_Controller;
        private int m_State;
        private float m_StateTime, m_ClockBase, m_Speed = 1f;

        public AnimatorUpdateMode updateMode { get; set; }
        // As in the engine: ready once it has a controller and is active and enabled.
        public bool isInitialized => m_Controller != null && isActiveAndEnabled;
        public void StopPlayback() { }
        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; m_State = 0; Restart(0f); } }

        public float speed
        {
            get => m_Speed;
            set { m_StateTime = StateTime; m_ClockBase = Clock; m_Speed = value; }
        }

        // Same CRC-32 the engine hashes state and parameter names with.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        private float Clock => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
        private float StateTime => m_StateTime + (Clock - m_ClockBase) * m_Speed;
        private AnimationClip StateClip => m_Controller?.ClipForState(m_State);
        private float StateLength { get { float l = StateClip?.length ?? 0f; return l > 0f ? l : DefaultLength; } }
        private void Restart(float time) { m_StateTime = time; m_ClockBase = Clock; }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(PathHash(stateName), layer, normalizedTime);
        /// <summary>
        /// The layer is ignored: the animator holds one state for all layers, where Unity plays the
        /// state on the given layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Without a start time, asking for the state already playing leaves it running.
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateNameHash == m_State) return;
                normalizedTime = 0f;
            }
            m_State = stateNameHash;
            Restart(normalizedTime * StateLength);
        }

        // No blending: the cross-fade lands on the target state at once.
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(PathHash(stateName), -1, float.NegativeInfinity);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(PathHash(stateName), layer, float.NegativeInfinity);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(PathHash(stateName), layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(PathHash(stateName), -1, float.NegativeInfinity);

        // Full path hash of a state named by string, remembering its short name's hash.
        private static readonly Dictionary<int, int> s_ShortNames = new Dictionary<int, int>();
        private static int PathHash(string stateName)
        {
            int hash = StringToHash(stateName.Contains('.') ? stateName : "Base Layer." + stateName);
            s_ShortNames[hash] = StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1));
            return hash;
        }

        /// <summary>
        /// layerIndex is ignored; a state entered only by hash, never by name, reports its full
        /// path hash as shortNameHash, where Unity gives the hash of its short name.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = StateClip;
            float length = StateLength;
            return new AnimatorStateInfo
            {
                m_FullPath = m_State,
                m_ShortName = s_ShortNames.TryGetValue(m_State, out int shortName) ? shortName : m_State,
                m_NormalizedTime = StateTime / length,
                m_Length = length,
                m_Loop = clip != null && clip.isLooping,
            };
        }
        /// <summary>
        /// Always default here, and IsInTransition is always false, since no transition ever runs;
        /// in Unity they report the blend a cross-fade has started.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Here a state exists only if its name matches a clip of the controller, on any layer;
        /// Unity checks the states of the given layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => m_Controller?.ClipForState(stateID) != null;

        public void Update(float deltaTime) { m_StateTime += deltaTime * m_Speed; }
        public void Rebind() { m_Params.Clear(); m_ParamNames.Clear(); m_State = 0; Restart(0f); }

        /// <summary>
        /// Only parameters set by name since the last Rebind are listed; Unity lists every
        /// parameter the controller defines.
        /// </summary>
        public AnimatorControllerParameter[] parameters
            => m_Params.Where(p => m_ParamNames.ContainsKey(p.Key)).Select(p => new AnimatorControllerParameter { name = m_ParamNames[p.Key], type = p.Value.type }).ToArray();

        private readonly Dictionary<int, string> m_ParamNames = new Dictionary<int, string>();
        private T Get<T>(int id) => m_Params.TryGetValue(id, out var p) && p.value is T v ? v : default;
        /// <summary>
        /// Setting an unknown name creates the parameter here; Unity warns that it does not exist
        /// and changes nothing.
        /// </summary>
        private void Set(string name, AnimatorControllerParameterType type, object value) { int id = StringToHash(name); m_ParamNames[id] = name; m_Params[id] = (type, value); }
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value);
        public void SetBool(int id, bool value) { m_Params[id] = (AnimatorControllerParameterType.Bool, value); }
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
    }
}
