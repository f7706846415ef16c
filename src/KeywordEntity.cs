using UnityEngine;

/// <summary>
/// A keyword shown in texts (stats, elements, debuffs): its display name and colour. Loaded by
/// KeywordDatabase, which also registers it under the resource path Keyword/{id}.
/// </summary>
public class KeywordEntity : ScriptableObject
{
    public string id = "";
    public Color textColor = Color.white;

    public string Name { get; set; } = "";

    /// <summary>
    /// The rich text that stands for the keyword: its icon from the "Keyword" sprite asset and its
    /// name in its colour.
    /// </summary>
    public string GetVisualText()
    {
        string hex = $"{Mathf.RoundToInt(textColor.r * 255):X2}{Mathf.RoundToInt(textColor.g * 255):X2}{Mathf.RoundToInt(textColor.b * 255):X2}";
        return $"<sprite=\"Keyword\" name={id}><color=#{hex}>{Name}</color>";
    }
}
