// Stand-in for UnityEngine's Animator: keeps its parameters (by name hash), layer weights and the
// state last played; there are no transitions to evaluate. A state with a clip (AnimatorState, from
// the host's asset table) plays for its clip's length once played, raising the clip's animation
// events on the components of the animator's object as their times pass, then ends.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        /// <summary>Name hash of the state last played (0: the default state).</summary>
        internal int playedState;

        /// <summary>The states with a clip, as the controller asset holds them.</summary>
        public List<AnimatorState> states = new List<AnimatorState>();
        AnimatorState playing;
        float playingTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>A stable 32-bit hash of the name (FNV-1a), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;
        public void SetTrigger(int id) => bools[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => bools[id] = false;
        public void SetInteger(int id, int value) => ints[id] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        public void Play(string stateName)
        {
            playedState = StringToHash(stateName);
            playing = states.Find(s => s.name == stateName);
            playingTime = 0f;
            if (playing != null) Advance(-1f, 0f);
        }

        /// <summary>The state with a clip that layer plays, null once its clip has ended.</summary>
        public string GetPlayingState(int layer) => layer == 0 && playing != null ? playing.name : null;

        /// <summary>Back to the default state with default parameter values.</summary>
        public void Rebind()
        {
            bools.Clear();
            ints.Clear();
            floats.Clear();
            layerWeights.Clear();
            playedState = 0;
        }

        /// <summary>Advances the playing clip by deltaTime: raises the events passed, ends the clip played out.</summary>
        public void Update(float deltaTime)
        {
            if (playing != null) Advance(playingTime, playingTime + deltaTime);
        }

        /// <summary>Raises the events with a time in (from, to]; past the length, the clip ends.</summary>
        void Advance(float from, float to)
        {
            AnimatorState state = playing;
            foreach (AnimationEvent e in state.events)
            {
                if (e.time > from && e.time <= to && playing == state) Raise(e);
            }
            if (playing != state) return;
            playingTime = to;
            if (to >= state.length) playing = null;
        }

        /// <summary>Calls the method on every component of this object that has it.</summary>
        void Raise(AnimationEvent e)
        {
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                component.GetType().GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                    ?.Invoke(component, null);
            }
        }
    }

    /// <summary>A state with its clip: it plays length seconds and raises its events.</summary>
    [System.Serializable]
    public class AnimatorState
    {
        public string name;
        public float length;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    /// <summary>A clip's call of a method of its object's components at a time.</summary>
    [System.Serializable]
    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }
}
