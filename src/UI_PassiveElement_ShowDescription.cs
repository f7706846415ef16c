/*
 * On selection, opens the shared tooltip anchored to rectTransform with no offset and the
 * passive's entity as its content; Showing is cleared again when the element is deselected or
 * disabled.
 */
using Febucci.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_PassiveElement_ShowDescription : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    public RectTransform rectTransform;
    public UI_PassiveElement passive;

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, Vector2.zero, passive.passiveEntity);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    private void OnDisable()
    {
        Showing = false;
    }
}
