// Stand-in for FMOD Studio's EventInstance: a handle to one instance of a sound event that keeps
// its state (started, released, volume, parameters, 3D place); no sound. Copies of a handle share it.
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
            public float volume = 1f;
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

        public void setVolume(float volume)
        {
            state.volume = volume;
        }

        /// <summary>The volume set on the instance; with no sound, the final volume is the same.</summary>
        public void getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = state.volume;
        }

        public void getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            playbackState = state.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
        }

        public void start()
        {
            state.playing = true;
        }

        public void stop(STOP_MODE mode)
        {
            state.playing = false;
        }

        /// <summary>False for a default handle, or once the instance is released and stopped.</summary>
        public bool isValid()
        {
            return state != null && (state.playing || !state.released);
        }

        /// <summary>The instance is freed once it stops; a one-shot plays on after release.</summary>
        public void release()
        {
            state.released = true;
        }
    }
}
