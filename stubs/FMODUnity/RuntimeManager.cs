// Stand-in for FMOD's RuntimeManager: one-shot events are fired and forgotten, instances handed out (no sound).
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
        }

        /// <summary>A new, not yet started instance of the event.</summary>
        public static FMOD.Studio.EventInstance CreateInstance(EventReference eventReference)
        {
            return new FMOD.Studio.EventInstance(eventReference.Path);
        }
    }
}
