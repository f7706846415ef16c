using TMPro;

/// <summary>The panel that tells the player a tree shop item has become theirs.</summary>
public class UI_TreeShopPurchasePanel : UIBase
{
    public TextMeshProUGUI itemText;

    public void Open(TreeShopItemEntity item)
    {
        Open();
        if (itemText)
        {
            itemText.text = item.id;
        }
    }
}
