// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip and AnimationEvent (Unity
// engine): states played by name or hash whose normalized time runs with the game clock; nothing is drawn. A controller's
// states are its clips (a state is named as its clip); a clip's length, looping and events are the artists' data (bundle
// inventories fill them), and each frame the animator sends the events its state passed to its object's scripts, then
// takes a transition of its controller whose bool or trigger is set.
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
			// Where the events were sent up to (normalized time).
			public float eventsFrom;
		}

		private readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly HashSet<int> triggers = new HashSet<int>();
		private float speedValue = 1f;
		private float lastSync = float.NaN;

		// The controller the prefab's data gives it (its clips the artists' data).
		[SerializeField] private RuntimeAnimatorController controller;

		public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; } }

		public float speed
		{
			get { return speedValue; }
			// An animator brought to a stand (a frozen unit's) or set going again: the stand-in's trace, as nothing on the screen shows it.
			set
			{
				Sync();
				if (value == 0f && speedValue != 0f) Debug.Log("[Animator] " + Engine.RootOf(transform).name + " stands still");
				if (value != 0f && speedValue == 0f) Debug.Log("[Animator] " + Engine.RootOf(transform).name + " moves again");
				speedValue = value;
			}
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

		// The controller's states are its clips.
		public bool HasState(int layerIndex, int stateID) { return stateID != 0 && ClipOf(stateID) != null; }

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
			if (!same || !float.IsNegativeInfinity(normalizedTime))
				state.eventsFrom = state.normalizedTime == 0f ? -1e-6f : state.normalizedTime;
			if (!same)
				state.length = LengthOf(hash);
		}

		private AnimationClip ClipOf(int hash)
		{
			if (runtimeAnimatorController != null)
				foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
					if (clip != null && StringToHash(clip.name) == hash)
						return clip;
			return null;
		}

		private float LengthOf(int hash)
		{
			AnimationClip clip = ClipOf(hash);
			return clip != null && clip.length > 0f ? clip.length : DefaultStateLength;
		}

		// Once a frame, after the scripts' Update: the events of the base layer's clip between the last frame and now go out
		// as messages to the scripts of the animator's object (a looping clip's every round, another's first only).
		private void LateUpdate()
		{
			// A controller with a default state (the artists' data) plays it from the first frame nothing else was played.
			LayerState first;
			bool played = layers.TryGetValue(0, out first) && first.hash != 0;
			if (!played && controller != null && !string.IsNullOrEmpty(controller.defaultState)) Play(controller.defaultState);
			Sync();
			SendEvents();
			Transit();
		}

		// The controller's transitions (the artists' data): from the base layer's state, when its bool is set or its trigger
		// was set, to another state, at once or when the state's clip has played to its end.
		private void Transit()
		{
			LayerState state;
			if (controller == null || !layers.TryGetValue(0, out state) || state.hash == 0) return;
			foreach (AnimatorTransition t in controller.transitions)
			{
				int parameter = StringToHash(t.parameter);
				bool set;
				if (StringToHash(t.from) != state.hash || !((bools.TryGetValue(parameter, out set) && set) || triggers.Contains(parameter))) continue;
				if (t.atEnd && state.normalizedTime < 1f) continue;
				triggers.Remove(parameter);
				Play(t.to);
				return;
			}
		}

		private void SendEvents()
		{
			LayerState state;
			if (!layers.TryGetValue(0, out state) || state.hash == 0) return;
			AnimationClip clip = ClipOf(state.hash);
			float from = state.eventsFrom, to = state.normalizedTime;
			state.eventsFrom = to;
			if (clip == null || clip.events == null || to <= from) return;
			int hash = state.hash;
			int last = clip.loop ? (int)System.Math.Floor(to) : 0;
			for (int round = (int)System.Math.Floor(System.Math.Max(from, 0f)); round <= last; round++)
				foreach (AnimationEvent e in clip.events)
				{
					float at = round + e.time / clip.length;
					if (at <= from || at > to || string.IsNullOrEmpty(e.functionName)) continue;
					foreach (Component c in gameObject.GetComponents<Component>())
						if (!c.isDestroyed) Messages.Send(c, e.functionName);
					// A script that plays another state from the event ends this clip's events.
					if (state.hash != hash || state.eventsFrom != to) return;
				}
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

		// Steps the animator by deltaTime seconds (scaled by speed) at once, with the events the step passes (a disabled
		// animator that a script steps itself gets no frame of its own).
		public void Update(float deltaTime)
		{
			Sync();
			Advance(deltaTime * speedValue);
			SendEvents();
			Transit();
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

		// A trigger stays set until a transition of the controller takes it.
		public void SetTrigger(string name) { triggers.Add(StringToHash(name)); }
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
		[SerializeField] internal AnimationClip[] clips = new AnimationClip[0];
		// The state the controller enters by itself (a clip's name); none: it waits for a script to play one.
		[SerializeField] internal string defaultState = "";
		// The transitions between its states (the artists' data; none in a blank controller).
		[SerializeField] internal List<AnimatorTransition> transitions = new List<AnimatorTransition>();

		public AnimationClip[] animationClips { get { return clips; } }
	}

	public class AnimationClip : Object
	{
		[SerializeField] internal float clipLength;
		[SerializeField] internal bool loop;
		[SerializeField] internal List<AnimationEvent> events = new List<AnimationEvent>();

		public float length { get { return clipLength; } }
	}

	// A transition of a controller: from a state to another when a bool or trigger parameter is set, at once or at the clip's end.
	[System.Serializable]
	internal class AnimatorTransition
	{
		[SerializeField] internal string from = "";
		[SerializeField] internal string parameter = "";
		[SerializeField] internal string to = "";
		[SerializeField] internal bool atEnd;
	}

	// An event of a clip: at that time (seconds) the function of that name is called on the animator's object.
	[System.Serializable]
	internal class AnimationEvent
	{
		[SerializeField] internal float time;
		[SerializeField] internal string functionName = "";
	}
}
