// Stand-in for Unity's audio types (not the engine): AudioClip is a blank placeholder with a name
// and a length; AudioSource "plays" a clip for its length (or until stopped, if it loops) and makes
// no sound; AudioMixer keeps its exposed floats and has the groups Master, Music and Sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public int priority = 128;
        public bool mute;
        public AudioMixerGroup outputAudioMixerGroup;

        [NonSerialized] private bool playing;
        [NonSerialized] private float playTime;

        public bool isPlaying => playing && enabled;

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            playing = true;
            playTime = 0f;
        }

        public void Stop()
        {
            playing = false;
            playTime = 0f;
        }

        internal override void EngineDeactivated() => Stop();

        // Sound is not slowed by Time.timeScale, so it plays on unscaled time.
        internal override void EngineFrame()
        {
            if (!playing) return;
            if (clip == null) { Stop(); return; }
            playTime += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (playTime < clip.length) return;
            if (loop && clip.length > 0f)
                playTime %= clip.length;
            else
                Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixer : ScriptableObject
    {
        [NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] private AudioMixerGroup[] groups;

        private AudioMixerGroup[] Groups
        {
            get
            {
                if (groups == null)
                {
                    groups = new AudioMixerGroup[3];
                    string[] names = { "Master", "Music", "Sound" };
                    for (int i = 0; i < names.Length; i++)
                        groups[i] = new AudioMixerGroup { name = names[i], audioMixer = this };
                }
                return groups;
            }
        }

        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);

        /// <summary>The groups under the path: "Master" gives Master, Music and Sound in that order.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in Groups)
            {
                if (subPath == "Master" || group.name == subPath) found.Add(group);
            }
            return found.ToArray();
        }
    }
}
