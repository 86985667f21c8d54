// Stands in for the Unity engine's animation types (Animator, Animation, curves): plain holders that keep the
// values set. AnimationCurve and Gradient evaluate for real, since code computes with them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

	[Serializable]
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys { get; set; }
		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }
		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		/// <summary>
		/// Unity refuses a key at a time that already has one and returns -1; this stub adds the
		/// duplicate anyway and returns its index after sorting.
		/// </summary>
		public int AddKey(Keyframe key) { keys = keys.Concat(new[] { key }).OrderBy(k => k.time).ToArray(); return Array.IndexOf(keys, key); }
		// Cubic Hermite between the keys, with the keys' tangents; clamped outside them.
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 1;
			while (keys[i].time < time) i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
		public Color Evaluate(float time)
		{
			Color c = Pick(colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
			c.a = Pick(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time).x;
			return c;
		}
		static Vector4 Pick((float time, Vector4 v)[] keys, float t)
		{
			if (keys.Length == 0) return Vector4.one;
			keys = keys.OrderBy(k => k.time).ToArray();
			if (t <= keys[0].time) return keys[0].v;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time) return Vector4.Lerp(keys[i - 1].v, keys[i].v, (t - keys[i - 1].time) / Mathf.Max(keys[i].time - keys[i - 1].time, 1E-06f));
			return keys[keys.Length - 1].v;
		}
	}

	public class Motion : Object { }

	public sealed class AnimationClip : Motion
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimationClip this[string name] { get { overrides.TryGetValue(name, out AnimationClip c); return c; } set { overrides[name] = value; } }
		public AnimationClip this[AnimationClip clip] { get { return this[clip.name]; } set { this[clip.name] = value; } }
		public AnimationClipPair[] clips
		{
			get
			{
				AnimationClip[] originals = runtimeAnimatorController?.animationClips ?? new AnimationClip[0];
				return originals.Select(o => new AnimationClipPair { originalClip = o, overrideClip = this[o.name] }).ToArray();
			}
			set { foreach (AnimationClipPair p in value) if (p.originalClip != null) this[p.originalClip.name] = p.overrideClip; }
		}
	}

	public sealed class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	public sealed class Avatar : Object { public bool isValid { get { return true; } } public bool isHuman { get; set; } }

	public struct AnimatorStateInfo
	{
		internal int nameHash, tagHash;
		public bool IsName(string name) { return Animator.StringToHash(name) == nameHash && nameHash != 0; }
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == tagHash && tagHash != 0; }
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		/// <summary>
		/// Both hashes are the stored name hash here; in Unity fullPathHash hashes the
		/// layer-qualified path, so it differs from shortNameHash.
		/// </summary>
		public int fullPathHash { get { return nameHash; } }
		public int shortNameHash { get { return nameHash; } }
		public int tagHashValue { get { return tagHash; } }
		/// <summary>
		/// speed and loop are fixed values here, and length stays 0 because Play never sets it;
		/// Unity reports the playing state's own values.
		/// </summary>
		public float speed { get { return 1f; } }
		public bool loop { get { return false; } }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	// Keeps the parameters set and the state last played; no state machine runs.
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public float speed { get; set; } = 1f;
		public AnimatorCullingMode cullingMode { get; set; }
		public bool applyRootMotion { get; set; }
		public bool isInitialized { get { return runtimeAnimatorController != null; } }
		public int layerCount { get { return 1; } }

		/// <summary>
		/// This is not Unity's hash: it is string.GetHashCode with the sign bit cleared and the low
		/// bit set, so null gives 0 and any other name gives a nonzero odd value that differs from
		/// the engine's.
		/// </summary>
		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode() & 0x7fffffff | 1; }

		public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { parameters[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return parameters.TryGetValue(id, out object v) && v is int i ? i : 0; }
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(StringToHash(name), out object v) && v is float f ? f : 0f; }
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return parameters.TryGetValue(id, out object v) && v is bool b && b; }
		/// <summary>
		/// A trigger stays true until ResetTrigger here; in Unity a transition that fires consumes
		/// it.
		/// </summary>
		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void ResetTrigger(string name) { parameters.Remove(StringToHash(name)); }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
		/// <summary>
		/// Layer -1 is stored as layer 0, whereas Unity searches the layers for the state, and any
		/// hash is accepted even if no such state exists.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			states[Math.Max(layer, 0)] = new AnimatorStateInfo { nameHash = stateNameHash, normalizedTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime };
		}
		/// <summary>
		/// The fixed time is dropped and play starts at 0; CrossFade switches at once without a
		/// blend, so IsInTransition is always false.
		/// </summary>
		public void PlayInFixedTime(string stateName, int layer, float fixedTime) { Play(stateName, layer, 0f); }
		public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime) { Play(stateNameHash, layer, 0f); }
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { states.TryGetValue(layerIndex, out AnimatorStateInfo s); return s; }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
		public bool IsInTransition(int layerIndex) { return false; }
		public void Rebind() { states.Clear(); }
		public void SetTime(double time) { }
		/// <summary>
		/// Update and SetTime do nothing, because no state machine runs here.
		/// </summary>
		public void Update(float deltaTime) { }
		/// <summary>
		/// behaviours is never filled, so these give null and an empty array, unlike Unity, which
		/// returns the controller's behaviours.
		/// </summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour { return behaviours.OfType<T>().FirstOrDefault(); }
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return behaviours.OfType<T>().ToArray(); }
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public bool enabled { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	public sealed class Animation : Behaviour, System.Collections.IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		AnimationClip playing;
		float playEnd;
		/// <summary>A clip plays for its length in engine time (nothing is animated).</summary>
		public bool isPlaying { get { return playing != null && Time.time < playEnd; } }
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s) && clip != null && clip.name == name) states[name] = s = new AnimationState { name = name, clip = clip };
				return s;
			}
		}
		public void AddClip(AnimationClip c, string newName) { states[newName] = new AnimationState { name = newName, clip = c }; }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public int GetClipCount() { return states.Count; }
		public bool Play() { return Begin(clip); }
		public bool Play(string animation) { return Begin(this[animation]?.clip); }
		bool Begin(AnimationClip c) { playing = c; playEnd = Time.time + (c != null ? c.length : 0f); return c != null; }
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		/// <summary>
		/// IsPlaying ignores the name and Stop(name) stops whatever clip is playing; in Unity both
		/// act on the named state only.
		/// </summary>
		public bool IsPlaying(string name) { return isPlaying; }
		public void Stop() { playing = null; }
		public void Stop(string name) { playing = null; }
		public void Sample() { }
		public System.Collections.IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
	}
}
