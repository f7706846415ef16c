// Stand-in for FMOD's RuntimeManager: one-shot events are fired and forgotten (no sound).
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
        }
    }
}
