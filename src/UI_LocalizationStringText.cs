using TMPro;
using UnityEngine;

/// <summary>
/// A text that shows the table's text of a key (Loc._); UpdateKey changes the key.
/// </summary>
public class UI_LocalizationStringText : MonoBehaviour
{
    public TextMeshProUGUI text;

    public void UpdateKey(string key)
    {
        text.text = Loc._(key);
    }
}
