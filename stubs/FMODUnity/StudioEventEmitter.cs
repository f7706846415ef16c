// Stand-in for FMOD's StudioEventEmitter: an event component that keeps whether it plays (no
// sound).
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        private bool playing;

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public bool IsPlaying()
        {
            return playing;
        }
    }
}
