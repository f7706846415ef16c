using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Keywords by id and the game's constant values, read from Resources/Data/Keywords.xml.
/// Constant keys are case-insensitive (stored upper case). Convert expands the &lt;tag=ID&gt;
/// marks of a text into the keywords' visual text.
/// </summary>
public static class KeywordDatabase
{
    private static readonly Dictionary<string, KeywordEntity> keywords = new Dictionary<string, KeywordEntity>();
    private static readonly Dictionary<string, int> constValues = new Dictionary<string, int>();
    private static readonly Dictionary<string, float> constFloatValues = new Dictionary<string, float>();
    private static readonly Regex tagPattern = new Regex("<tag=([^>]+)>");

    public static int Count => keywords.Count + constValues.Count + constFloatValues.Count;

    public static IReadOnlyDictionary<string, int> ConstValueDictionary => constValues;
    public static IReadOnlyDictionary<string, float> ConstFloatValueDictionary => constFloatValues;

    public static void Initialize()
    {
        XElement root = DatabaseFile.Load("Keywords");
        foreach (XElement e in root.Elements("Keyword"))
        {
            KeywordEntity keyword = DatabaseFile.Create<KeywordEntity>(e);
            keyword.id = (string)e.Attribute("id");
            keyword.Name = (string)e.Attribute("name") ?? keyword.id;
            keyword.textColor = ParseColor((string)e.Attribute("color") ?? "#FFFFFF");
            keywords[keyword.id] = keyword;
            Resources.Register("Keyword/" + keyword.id, keyword);
        }
        foreach (XElement e in root.Elements("Const"))
        {
            constValues[((string)e.Attribute("id")).ToUpperInvariant()] = (int)e.Attribute("value");
        }
        foreach (XElement e in root.Elements("ConstFloat"))
        {
            constFloatValues[((string)e.Attribute("id")).ToUpperInvariant()] = (float)e.Attribute("value");
        }
    }

    public static void Destroy()
    {
        keywords.Clear();
        constValues.Clear();
        constFloatValues.Clear();
    }

    /// <summary>
    /// The constant's value; 0 with an error for an unknown key. fromSession is meant to read the
    /// running session's copy first (DungeonManager.constValueDictionary); that read is added once
    /// DungeonManager.cs is in the build.
    /// </summary>
    public static int GetConstValue(string key, bool fromSession = false)
    {
        string upper = key.ToUpperInvariant();
        if (constValues.TryGetValue(upper, out int value))
            return value;
        Debug.LogError($"Const value {key} not found");
        return 0;
    }

    public static KeywordEntity GetEntity(string id)
    {
        return id == null ? null : keywords.GetValueOrDefault(id);
    }

    /// <summary>
    /// The text with each &lt;tag=ID&gt; replaced by the keyword's visual text; an unknown ID is
    /// left as the bare ID.
    /// </summary>
    public static string Convert(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return tagPattern.Replace(text, match =>
        {
            KeywordEntity keyword = GetEntity(match.Groups[1].Value);
            return keyword ? keyword.GetVisualText() : match.Groups[1].Value;
        });
    }

    private static Color ParseColor(string hex)
    {
        int rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
        return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f);
    }
}
