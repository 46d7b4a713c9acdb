// Stand-in for UnityEngine.AudioClip and UnityEngine.AudioSource (Unity engine): silent playback that keeps Unity's play state and position.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// A blank clip (what the stand-in puts where scene data would give one) lasts 0 seconds.
		internal float clipLength;

		public float length { get { return clipLength; } }
	}

	// Nothing is heard; the source keeps what Unity reports: isPlaying and time follow the clip's length
	// on the unscaled clock, a clip of length 0 is over as soon as it starts.
	public class AudioSource : Behaviour
	{
		private bool playing;
		private bool paused;
		private float startedAt;
		private float pausedAt;

		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public AudioClip clip { get; set; }

		private float Now { get { return paused ? pausedAt : Time.unscaledTime; } }

		private float Length { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null || Length <= 0f) return false;
				return loop || Now - startedAt < Length;
			}
		}

		// Position in the clip, in seconds.
		public float time
		{
			get
			{
				if (!playing || clip == null || Length <= 0f) return 0f;
				float elapsed = Now - startedAt;
				if (loop) return elapsed % Length;
				return elapsed < Length ? elapsed : 0f;
			}
		}

		public void Play()
		{
			playing = true;
			paused = false;
			startedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (!playing || paused) return;
			pausedAt = Time.unscaledTime;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused) return;
			startedAt += Time.unscaledTime - pausedAt;
			paused = false;
		}
	}
}
