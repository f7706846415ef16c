using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>The panel that shows the items a clear has unlocked, one name a line.</summary>
public class UI_UnlockItemPanel : UIBase
{
    public TextMeshProUGUI itemsText;

    public void Open(List<ItemEntity> items)
    {
        Open();
        if (itemsText)
        {
            itemsText.text = string.Join("\n", items.ConvertAll(item => item.name));
        }
    }
}
