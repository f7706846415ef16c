// Stand-in for FMOD's StudioEventEmitter: an event component that keeps whether it was played
// (no sound).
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

        public bool IsPlaying()
        {
            return playing;
        }
    }
}
