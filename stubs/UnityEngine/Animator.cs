// Stand-in for UnityEngine's Animator: keeps its parameters (by name hash), layer weights and the
// state last played; there are no clips or transitions to evaluate.
using System.Collections.Generic;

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
        public void Play(string stateName) => playedState = StringToHash(stateName);

        /// <summary>Back to the default state with default parameter values.</summary>
        public void Rebind()
        {
            bools.Clear();
            ints.Clear();
            floats.Clear();
            layerWeights.Clear();
            playedState = 0;
        }

        /// <summary>Advances the animation by deltaTime; with nothing to evaluate, the state stays.</summary>
        public void Update(float deltaTime)
        {
        }
    }
}
