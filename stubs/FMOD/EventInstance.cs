// Stand-in for FMOD Studio's EventInstance: a handle to one instance of a sound event that keeps
// its state (started, released, parameters, 3D place); no sound. Copies of a handle share it.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public struct EventInstance
    {
        private sealed class State
        {
            public string path;
            public bool playing;
            public bool released;
            public ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        private State state;

        internal EventInstance(string path)
        {
            state = new State { path = path };
        }

        public void setParameterByName(string name, float value)
        {
            state.parameters[name] = value;
        }

        public void set3DAttributes(ATTRIBUTES_3D attributes)
        {
            state.attributes = attributes;
        }

        public void start()
        {
            state.playing = true;
        }

        /// <summary>The instance is freed once it stops; a one-shot plays on after release.</summary>
        public void release()
        {
            state.released = true;
        }
    }
}
