// Stand-in for UnityEngine's MonoBehaviour: a scripted Behaviour whose Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable and OnDestroy EngineLoop calls by reflection, with
// coroutines and delayed calls.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs routine up to its first yield now, then on as its yields ask. Null if the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.Stop();
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        /// <summary>Calls the method of this name after time seconds (scaled), at the earliest in the next frame.</summary>
        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time);
    }
}
