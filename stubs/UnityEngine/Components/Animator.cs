// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and AnimationClip (Unity engine):
// states played by name or hash whose normalized time runs with the game clock; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// A state lasts its clip's length when the controller has a clip of the state's name, else this.
		private const float DefaultStateLength = 1f;

		private class LayerState
		{
			public int hash;
			public float normalizedTime;
			public float length = DefaultStateLength;
		}

		private readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private float speedValue = 1f;
		private float lastSync = float.NaN;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed
		{
			get { return speedValue; }
			set { Sync(); speedValue = value; }
		}

		// Any string gives the same number for the whole run; never 0 but for "".
		public static int StringToHash(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name)
				{
					h ^= c;
					h *= 16777619;
				}
				return h == 0 ? 1 : (int)h;
			}
		}

		// The states of the designers' state machine are not known here: every state is taken to exist.
		public bool HasState(int layerIndex, int stateID) { return stateID != 0; }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime, stateName); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime, null); }

		private void Play(int hash, int layer, float normalizedTime, string stateName)
		{
			Sync();
			LayerState state = Layer(layer < 0 ? 0 : layer);
			bool same = state.hash == hash;
			state.hash = hash;
			if (!float.IsNegativeInfinity(normalizedTime))
				state.normalizedTime = normalizedTime;
			else if (!same)
				state.normalizedTime = 0f;
			if (!same)
				state.length = LengthOf(hash);
		}

		private float LengthOf(int hash)
		{
			if (runtimeAnimatorController != null)
				foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
					if (clip != null && StringToHash(clip.name) == hash && clip.length > 0f)
						return clip.length;
			return DefaultStateLength;
		}

		private LayerState Layer(int index)
		{
			LayerState state;
			if (!layers.TryGetValue(index, out state))
			{
				state = new LayerState();
				layers[index] = state;
			}
			return state;
		}

		// Brings the states up to the game clock: time passes for an animator only while it is active and enabled.
		private void Sync()
		{
			float now = Time.time;
			if (!float.IsNaN(lastSync) && now > lastSync && isActiveAndEnabled)
				Advance((now - lastSync) * speedValue);
			lastSync = now;
		}

		private void Advance(float seconds)
		{
			if (seconds == 0f) return;
			foreach (LayerState state in layers.Values)
				if (state.hash != 0)
					state.normalizedTime += seconds / state.length;
		}

		// Steps the animator by deltaTime seconds (scaled by speed) at once.
		public void Update(float deltaTime)
		{
			Sync();
			Advance(deltaTime * speedValue);
		}

		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			LayerState state = Layer(layerIndex);
			return new AnimatorStateInfo(state.hash, state.normalizedTime);
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }

		// Nothing in the stand-in's state machine waits on a trigger: it is set and consumed at once.
		public void SetTrigger(string name) { }
	}

	public struct AnimatorStateInfo
	{
		private readonly int hash;
		private readonly float time;
		internal AnimatorStateInfo(int hash, float normalizedTime)
		{
			this.hash = hash;
			time = normalizedTime;
		}

		public int shortNameHash { get { return hash; } }
		public float normalizedTime { get { return time; } }

		// "Name" or "Layer.Name".
		public bool IsName(string name)
		{
			if (name == null) return false;
			int dot = name.LastIndexOf('.');
			return Animator.StringToHash(dot >= 0 ? name.Substring(dot + 1) : name) == hash;
		}
	}

	public class RuntimeAnimatorController : Object
	{
		// A blank controller (what the stand-in puts where scene data would give one) has no clips.
		internal AnimationClip[] clips = new AnimationClip[0];

		public AnimationClip[] animationClips { get { return clips; } }
	}

	public class AnimationClip : Object
	{
		internal float clipLength;

		public float length { get { return clipLength; } }
	}
}
