using UnityEngine;

/// <summary>
/// Shows a lore entry's image: Open puts a copy of the image prefab in the content, Close drops it.
/// </summary>
public class UI_LorePanel : UIBase
{
    public Transform content;

    public void Open(GameObject imagePrefab)
    {
        if (imagePrefab)
        {
            Instantiate(imagePrefab, content);
        }
        Open();
    }

    public override void OnClosed()
    {
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}
