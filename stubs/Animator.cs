// Stand-in for Unity's UnityEngine.Animator (not the engine): a plain state player. It keeps its
// parameters; each clip the scene adds (AddClip) is entered from the default state when its trigger
// is set or its bool turns true, plays for its length over the "Speed" float, sends its animation
// events by name to its GameObject, then returns to the default state, whose own clip, if it has
// one, loops. An entry clip, if the scene names one, plays when the animator first runs and after
// Rebind, before it rests in the default state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
    }

    public struct AnimatorStateInfo
    {
        private string state;

        internal AnimatorStateInfo(string state) { this.state = state; }

        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        [Serializable]
        private class Clip
        {
            public string state;
            public string parameter;
            public float length;
            public AnimationEvent[] events;
        }

        // Stub-only: the state the animator rests in, the clip it starts with, and the clips it can
        // enter from there.
        public string defaultState = "";
        public string entryState = "";
        [SerializeField] private List<Clip> clips = new List<Clip>();

        [NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        // Triggers set, and bools turned true, that no clip has consumed yet.
        [NonSerialized] private List<string> pending = new List<string>();
        [NonSerialized] private Clip playing;
        [NonSerialized] private float playTime;
        [NonSerialized] private bool started;

        public void AddClip(string state, string parameter, float length, params AnimationEvent[] events)
        {
            clips.Add(new Clip { state = state, parameter = parameter, length = length, events = events });
        }

        public void SetTrigger(string name)
        {
            if (!pending.Contains(name)) pending.Add(name);
        }

        public void SetBool(string name, bool value)
        {
            bools.TryGetValue(name, out bool old);
            bools[name] = value;
            if (value && !old) SetTrigger(name);
            if (!value) pending.Remove(name);
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(playing != null ? playing.state : defaultState);
        }

        /// <summary>Back to the entry clip, or the default state, with every parameter cleared.</summary>
        public void Rebind()
        {
            Enter();
            floats.Clear();
            bools.Clear();
            pending.Clear();
        }

        // As in Unity, an animator that leaves the active hierarchy starts again from its default state.
        internal override void EngineDeactivated()
        {
            playing = null;
            playTime = 0f;
            pending.Clear();
        }

        private void Enter()
        {
            started = true;
            playing = clips.Find(c => c.state == entryState);
            playTime = 0f;
        }

        internal override void EngineFrame()
        {
            if (!started) Enter();
            if (playing == null || playing.state == defaultState)
            {
                foreach (Clip clip in clips)
                {
                    if (clip.state != defaultState && pending.Contains(clip.parameter))
                    {
                        pending.Remove(clip.parameter);
                        playing = clip;
                        playTime = 0f;
                        break;
                    }
                }
                // A clip of the default state itself loops while nothing else plays.
                if (playing == null) { playing = clips.Find(c => c.state == defaultState); playTime = 0f; }
                if (playing == null) return;
            }

            Clip current = playing;
            float rate = floats.TryGetValue("Speed", out float speedParam) ? speedParam : 1f;
            float from = playTime;
            playTime += Time.deltaTime * rate;
            bool ended = playTime >= current.length;

            if (current.events != null)
            {
                foreach (AnimationEvent e in current.events)
                {
                    bool due = e.time >= from && (e.time < playTime || ended);
                    if (!due) continue;
                    gameObject.SendMessage(e.functionName, e.intParameter);
                    // An event may rebind the animator or start another clip.
                    if (playing != current) return;
                }
            }

            if (ended)
            {
                playing = null;
                playTime = 0f;
            }
        }
    }
}
