// Stand-in for UnityEngine's Animator: keeps its parameters (by name hash), layer weights and the
// state each layer plays. The states with a clip (AnimatorState, given by the host from its asset
// table) are entered from their source state when their condition parameter holds (a trigger is
// used up; from a clip that does not loop, when it ends), play for their clip's length raising the
// clip's animation events on the components of the animator's object as their times pass, then go
// back to the layer's default state, or loop.
// Layer 0 always plays; another layer plays while its weight is above 0.
using System;
using System.Collections.Generic;
using System.Globalization;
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
        [NonSerialized] readonly Dictionary<int, (AnimatorState state, float time)> playing = new Dictionary<int, (AnimatorState, float)>();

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
            AnimatorState state = states.Find(s => s.name == stateName);
            if (state != null) Enter(state);
            else playing.Remove(0);
        }

        /// <summary>The state that layer plays, null for its default state.</summary>
        public string GetPlayingState(int layer) => playing.TryGetValue(layer, out var current) ? current.state.name : null;

        /// <summary>Back to the default state with default parameter values.</summary>
        public void Rebind()
        {
            bools.Clear();
            ints.Clear();
            floats.Clear();
            layerWeights.Clear();
            playing.Clear();
            playedState = 0;
        }

        /// <summary>Advances the states by deltaTime: enters those whose condition holds, raises the events passed, ends the clips played out.</summary>
        public void Update(float deltaTime)
        {
            foreach (int layer in Layers())
            {
                if (layer != 0 && !(layerWeights.TryGetValue(layer, out float weight) && weight > 0f)) continue;
                playing.TryGetValue(layer, out var current);
                // From any state at once; from a looping or the default state at once; from a clip at its end.
                AnimatorState next = Transition(layer, s => s.from == "any" && s != current.state)
                    ?? (current.state == null || current.state.loop ? Transition(layer, s => s.from == current.state?.name) : null);
                if (next != null)
                {
                    Enter(next);
                }
                else if (current.state != null)
                {
                    float speed = current.state.speedParameter != null && floats.TryGetValue(StringToHash(current.state.speedParameter), out float f) ? f : 1f;
                    Advance(current.state, current.time, current.time + deltaTime * speed);
                }
            }
        }

        /// <summary>The layer's first state that from allows and whose condition holds; its trigger is used up.</summary>
        AnimatorState Transition(int layer, Predicate<AnimatorState> from)
        {
            AnimatorState next = states.Find(s => s.layer == layer && from(s) && Holds(s.condition));
            if (next != null && next.isTrigger) bools[StringToHash(next.condition)] = false;
            return next;
        }

        IEnumerable<int> Layers()
        {
            SortedSet<int> layers = new SortedSet<int>();
            foreach (AnimatorState s in states) layers.Add(s.layer);
            return layers;
        }

        bool Holds(string condition)
        {
            if (string.IsNullOrEmpty(condition)) return false;
            return condition[0] == '!' ? !GetBool(StringToHash(condition.Substring(1))) : GetBool(StringToHash(condition));
        }

        void Enter(AnimatorState state)
        {
            playedState = StringToHash(state.name);
            playing[state.layer] = (state, 0f);
            Advance(state, -1f, 0f);
        }

        /// <summary>Raises the events with a time in (from, to]; past the length, loops or ends.</summary>
        void Advance(AnimatorState state, float from, float to)
        {
            foreach (AnimationEvent e in state.events)
            {
                if (e.time > from && e.time <= to && IsPlaying(state)) Raise(e);
            }
            if (!IsPlaying(state)) return;
            if (to < state.length)
            {
                playing[state.layer] = (state, to);
            }
            else if (state.loop && state.length > 0f)
            {
                playing[state.layer] = (state, 0f);
                Advance(state, -1f, to - state.length);
            }
            else
            {
                playing.Remove(state.layer);
                AnimatorState next = Transition(state.layer, s => s.from == state.name);
                if (next != null) Enter(next);
            }
        }

        bool IsPlaying(AnimatorState state) => playing.TryGetValue(state.layer, out var current) && current.state == state;

        /// <summary>Calls the method on every component of this object that has it, with the event's argument as its parameter's type.</summary>
        void Raise(AnimationEvent e)
        {
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (method.Name != e.functionName || parameters.Length > 1) continue;
                    Type type = parameters.Length == 0 ? null : parameters[0].ParameterType;
                    object[] args = type == null ? null
                        : new[] { type == typeof(string) ? e.stringParameter ?? "" : Convert.ChangeType(e.stringParameter ?? "0", type, CultureInfo.InvariantCulture) };
                    method.Invoke(component, args);
                    break;
                }
            }
        }
    }

    /// <summary>A state of an animator layer with its clip: entered from the state named from ("any":
    /// from every state; null: the default state) when condition holds ("Name": the bool or trigger,
    /// "!Name": the bool unset); it plays length seconds (scaled by the speed parameter) and raises
    /// its events.</summary>
    [Serializable]
    public class AnimatorState
    {
        public string name;
        public int layer;
        public string from;
        public string condition;
        public bool isTrigger;
        public float length;
        public bool loop;
        public string speedParameter;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    /// <summary>A clip's call of a method of its object's components at a time, with one argument.</summary>
    [Serializable]
    public class AnimationEvent
    {
        public string functionName;
        public string stringParameter;
        public float time;
    }
}
