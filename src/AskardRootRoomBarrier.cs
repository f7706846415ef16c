using Mirror;
using UnityEngine;

/// <summary>
/// The roots that close Askard's room before the cave door. Spawned hidden when the fight starts;
/// ShowBarrier raises them (their body shows and their collider blocks the way), DestroyBarrier
/// breaks them: the way opens at once and the server removes the barrier after its break time, or
/// at once when told so.
/// </summary>
public class AskardRootRoomBarrier : NetworkBehaviour
{
    public GameObject body;
    public Collider2D blockCollider;
    public float destroyTime = 1f;

    [SyncVar(hook = nameof(OnChangedShown))] public bool isShown;

    public bool NetworkisShown { get => isShown; set { bool old = isShown; isShown = value; if (old != value) OnChangedShown(old, value); } }

    private void Awake()
    {
        OnChangedShown(false, isShown);
    }

    private void OnChangedShown(bool oldValue, bool newValue)
    {
        if (body)
            body.SetActive(newValue);
        if (blockCollider)
            blockCollider.enabled = newValue;
    }

    public void ShowBarrier()
    {
        if (!isServer)
            return;

        NetworkisShown = true;
    }

    public void DestroyBarrier(bool immediately = false)
    {
        if (!isServer)
            return;

        NetworkisShown = false;
        if (immediately)
            NetworkServer.Destroy(gameObject);
        else
            Destroy(gameObject, destroyTime);
    }
}
