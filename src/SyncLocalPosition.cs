using UnityEngine;

/// <summary>Keeps this object's local position equal to syncTarget's (an effect detached from the body it follows).</summary>
public class SyncLocalPosition : MonoBehaviour
{
    public Transform syncTarget;

    void LateUpdate()
    {
        if (syncTarget) transform.localPosition = syncTarget.localPosition;
    }
}
