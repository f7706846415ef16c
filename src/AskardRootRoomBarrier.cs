using Mirror;
using UnityEngine;

/// <summary>
/// The roots that close Askard's room before the cave door. Spawned hidden when the fight starts;
/// ShowBarrier raises them (their body, which blocks the way, shows), DestroyBarrier
/// breaks them: the way opens at once and the server removes the barrier after its break time, or
/// at once when told so.
/// </summary>
public class AskardRootRoomBarrier : NetworkBehaviour
{
    public GameObject body;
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
            Remove();
        else
            Invoke(nameof(Remove), destroyTime);
    }

    private void Remove()
    {
        NetworkServer.Destroy(gameObject);
    }
}
