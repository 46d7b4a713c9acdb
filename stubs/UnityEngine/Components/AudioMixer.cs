// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity engine): groups and exposed parameters of a mixer asset.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		// Every mixer has its root group "Master"; other groups are the asset's data.
		internal AudioMixer()
		{
			AddGroup("Master");
		}

		internal AudioMixerGroup AddGroup(string groupName)
		{
			AudioMixerGroup group = new AudioMixerGroup(this, groupName);
			groups.Add(group);
			return group;
		}

		// Groups whose name contains subPath ("" matches all), in the mixer's order.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			List<AudioMixerGroup> found = new List<AudioMixerGroup>();
			foreach (AudioMixerGroup g in groups)
				if (string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)) found.Add(g);
			return found.ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(AudioMixer mixer, string groupName)
		{
			name = groupName;
		}
	}
}
