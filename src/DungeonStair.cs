using UnityEngine;

/// <summary>
/// The way down to the next floor, shown once a floor's battle is cleared: a player who uses it
/// asks for the world map from here (PlayerAvatar.RequestWorldMap), to choose where to go next.
/// </summary>
public class DungeonStair : MonoBehaviour
{
    public int moveSoundIdx;
    private Interactable interactable;

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        if (actor.TryGetComponent(out PlayerAvatar player))
        {
            player.RequestWorldMap(transform.position, moveSoundIdx, false);
        }
    }
}
