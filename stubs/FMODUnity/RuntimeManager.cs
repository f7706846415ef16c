// Stand-in for FMOD's RuntimeManager: one-shot events are fired and forgotten, instances handed out
// and placed (no sound).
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

        /// <summary>Places the instance where the transform is (no sound follows it here).</summary>
        public static void AttachInstanceToGameObject(FMOD.Studio.EventInstance instance, Transform transform, Rigidbody2D rigidbody2D = null)
        {
            instance.set3DAttributes(transform.position.To3DAttributes());
        }
    }
}
