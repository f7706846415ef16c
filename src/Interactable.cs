using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Something in the world a player uses with the interact action: the local player's input reader
/// highlights the nearest usable one in range and, on interact, calls Interactive with the player's
/// object. It is usable while enabled, active and every CheckInteractable handler agrees;
/// InteractionString replaces the guide text of interactionDescription. onInteract holds the
/// listeners set on the prefab (a board or portal method taking the actor).
/// </summary>
public class Interactable : MonoBehaviour
{
    public LocalizedString interactionDescription = new LocalizedString("Interaction_Default");
    /// <summary>Height of the guide above the object's pivot.</summary>
    public float Height = 1f;
    public bool hideGuide;
    public UnityEvent<GameObject> onInteract = new UnityEvent<GameObject>();

    public event Action<GameObject> OnInteraction;
    public event Func<bool> CheckInteractable;
    public event Func<string> InteractionString;
    public event Action OnInteractionHighlighted;
    public event Action OnInteractionDisabled;

    public virtual LocalizedString InteractionDescription => interactionDescription;

    public virtual bool IsInteractable(GameObject actor)
    {
        if (!enabled || !gameObject.activeInHierarchy) return false;
        if (CheckInteractable != null)
        {
            foreach (Func<bool> check in CheckInteractable.GetInvocationList())
            {
                if (!check()) return false;
            }
        }
        return true;
    }

    public virtual void Interactive(GameObject actor)
    {
        OnInteraction?.Invoke(actor);
        onInteract.Invoke(actor);
    }

    public virtual void InteractionHighlighted()
    {
        OnInteractionHighlighted?.Invoke();
    }

    public virtual void InteractionDisabled()
    {
        OnInteractionDisabled?.Invoke();
    }
}
