using UnityEngine;

/// <summary>
/// The warning at the edge of a player's view that Askard's laser is coming from one of the arena's
/// corners. Each client makes its own at its camera observer, and it keeps to that observer at the
/// offset of its corner (the laser point's index) until Fire removes it after its flash.
/// </summary>
public class AskardLaserWarning : MonoBehaviour
{
    public Vector3[] cornerOffsets = new Vector3[0];
    public float fireTime = 0.5f;

    private Transform observer;
    private Vector3 offset;

    public void Initialize(Transform observer, int idx)
    {
        this.observer = observer;
        offset = idx >= 0 && idx < cornerOffsets.Length ? cornerOffsets[idx] : Vector3.zero;
        LateUpdate();
    }

    public void Fire()
    {
        Destroy(gameObject, fireTime);
    }

    private void LateUpdate()
    {
        if (observer)
            transform.position = observer.position + offset;
    }
}
