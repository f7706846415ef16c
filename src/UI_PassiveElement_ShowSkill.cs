/*
 * On selection, opens the shared tooltip with the effect text of the perk at targetLv, read from
 * the PassiveObjectMetadata on that level's perk prefab, and clears Showing on deselect or
 * disable.
 */
using Febucci.UI;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_PassiveElement_ShowSkill : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    public RectTransform rectTransform;
    public UI_PassiveElement passive;

    /// <summary>
    /// Only 5, 10 and 20 pick a perk; any other value leaves the tooltip text empty.
    /// </summary>
    public int targetLv = 5;

    public void OnSelect(BaseEventData eventData)
    {
        StringBuilder stb = new StringBuilder();
        switch (targetLv)
        {
            case 5:
                var meta5 = passive.passiveEntity.lv5PerkPrefab.GetComponent<PassiveObjectMetadata>();
                if (meta5)
                {
                    stb.AppendLine(meta5.GetEffectString());
                }
                break;
            case 10:
                var meta10 = passive.passiveEntity.lv10PerkPrefab.GetComponent<PassiveObjectMetadata>();
                if (meta10)
                {
                    stb.AppendLine(meta10.GetEffectString());
                }
                break;
            case 20:
                var meta20 = passive.passiveEntity.lv20PerkPrefab.GetComponent<PassiveObjectMetadata>();
                if (meta20)
                {
                    stb.AppendLine(meta20.GetEffectString());
                }
                break;
        }

        // Offset 14 to the right of the anchor with an empty title; when the prefab has no
        // metadata the body is empty too.
        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, new Vector2(14, 0), new SimpleTooltipObject("", stb.ToString())); 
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
