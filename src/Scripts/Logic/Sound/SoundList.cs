/*
 * Keeps a pool of clips and the AudioSource components on the same GameObject. Each PlaySound
 * picks an idle source, or a fallback chosen by overflowBehaviour when none is idle. It then draws
 * a clip without replacement from a refilling bag, unless an override clip is given. The source
 * and clip are handed to the callback stored by Init, so Init must run before PlaySound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class SoundList : MonoBehaviour
{
	[SerializeField]
	private List<AudioClip> clips;

	[SerializeField]
	private OverflowBehaviour overflowBehaviour;

	private List<AudioSource> sources;
	/// <summary>
	/// Clips not yet drawn in the current round. With three clips, three calls without an override
	/// play each clip once, and the fourth call refills the bag.
	/// </summary>
	private List<AudioClip> availableClips;

	private Action<AudioSource, AudioClip> playCallback;

	public void Init(Action<AudioSource, AudioClip> playSoundCallback)
	{
		if(clips == null || clips.Count < 1)
		{
			throw new Exception("Haven't audio clips. GameObject: " + gameObject.name);
		}

		sources = new List<AudioSource>();
		GetComponents(sources);

		if(sources == null || sources.Count < 1)
		{
			throw new Exception("Haven't audio sources. GameObject: " + gameObject.name);
		}

		playCallback = playSoundCallback;

		availableClips = new List<AudioClip>();
		UpdateAvailable();
	}

	private void UpdateAvailable()
	{
		// The bag refills only when empty, so no clip repeats within a round.
		if(availableClips.Count > 0)
		{
			return;
		}

		availableClips.AddRange(clips);
	}

	public void PlaySound(AudioClip overrideClip = null)
	{
		AudioSource source = sources.FirstOrDefault(s => !s.isPlaying);
		if(source == null)
		{
			switch(overflowBehaviour)
			{
				case OverflowBehaviour.IgnoreRequest:
					return;

				case OverflowBehaviour.UseRandom:
					source = sources[UnityEngine.Random.Range(0, sources.Count)];
					break;

				case OverflowBehaviour.UseWithMaxTime:
					// Takes the busiest source, the one furthest into its current clip.
					source = sources.OrderByDescending(c => c.time).First();
					break;

				default:
					throw new NotImplementedException("OverflowBehaviour not implemented: " + overflowBehaviour);
			}
		}

		var clip = overrideClip;
		if(clip == null)
		{
			UpdateAvailable();
			int clipIdx = UnityEngine.Random.Range(0, availableClips.Count);
			clip = availableClips[clipIdx];
			availableClips.RemoveAt(clipIdx);
		}

		// The callback does the actual playback; SoundManager passes its own gated PlaySound.
		playCallback(source, clip);
	}

	private enum OverflowBehaviour
	{
		IgnoreRequest,
		UseRandom,
		UseWithMaxTime
	}
}
