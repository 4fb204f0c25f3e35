// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity's audio module): a mixer is its groups and the
// values of its exposed parameters; nothing is mixed. A mixer with no data has the groups the host names in
// Headless.Art.MixerGroups (by default only the root group, "Master").
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal string path = "";

        internal AudioMixerGroup()
        {
        }

        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // A blank mixer (the engine's placeholder for art with no data).
        internal AudioMixer()
        {
            var names = Headless.Art.MixerGroups ?? new string[0];
            for (var i = 0; i < names.Length; i++)
            {
                var group = new AudioMixerGroup { audioMixer = this };
                group.name = names[i];
                group.path = i == 0 ? names[i] : names[0] + "/" + names[i];
                groups.Add(group);
            }
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // The groups whose path ("Master/Child/...") contains subPath; every group for an empty one.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            subPath = subPath ?? "";
            return groups.Where(g => g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        // Exposed parameters: the mixer has no data, so any name may be set and read back.
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name)
        {
            return parameters.Remove(name);
        }
    }
}
