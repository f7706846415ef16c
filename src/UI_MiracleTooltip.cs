using UnityEngine;

/// <summary>
/// The tooltip of a miracle (shown while the player stands at a miracle orb). Open shows the
/// miracle, placed at target plus offset in the UI (opener is what opened it); AttachToWorldTarget
/// pins it instead to an object in the world (its pivot at the object plus offset);
/// ActivateFGuide shows the interact-key guide on it. Close hides it and clears all of these.
/// </summary>
public class UI_MiracleTooltip : MonoBehaviour
{
    public Miracle Miracle { get; private set; }
    public MonoBehaviour Opener { get; private set; }
    public RectTransform Target { get; private set; }
    public Vector2 Offset { get; private set; }
    public Transform WorldTarget { get; private set; }
    public Vector2 Pivot { get; private set; }
    public Vector3 WorldOffset { get; private set; }
    public bool FGuideActive { get; private set; }

    public void Open(MonoBehaviour opener, RectTransform target, Vector2 offset, Miracle miracle)
    {
        Opener = opener;
        Target = target;
        Offset = offset;
        Miracle = miracle;
        gameObject.SetActive(true);
    }

    public void ActivateFGuide()
    {
        FGuideActive = true;
    }

    public void AttachToWorldTarget(Transform target, Vector2 pivot, Vector3 offset)
    {
        WorldTarget = target;
        Pivot = pivot;
        WorldOffset = offset;
    }

    public void Close()
    {
        Miracle = null;
        Opener = null;
        Target = null;
        WorldTarget = null;
        FGuideActive = false;
        gameObject.SetActive(false);
    }
}
