/*
 * Listens to the Interactable on the same object and opens the farm panel only when the
 * interacting actor is the local camera's observer, so other players' interactions do nothing
 * here.
 */
using UnityEngine;

public class FarmAbilityChange : MonoBehaviour
{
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
        if(actor == GameCamera.Instance.Observer.gameObject)
        {
            UIManager.Instance.GetElement<UI_FarmPanel>().Open();
        }
    }
}
