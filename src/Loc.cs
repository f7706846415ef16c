using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's text table and keyword substitution. _ gives the text of a key from the table
/// Resources/Localization (one "key TAB text" per line, \n for a line break, # for a comment); a
/// key the table lacks gives the key itself. Convert puts keyword values into a text in place of
/// their {KEYWORD} marks.
/// </summary>
public static class Loc
{
    /// <summary>
    /// A value for the {keyword} mark of a text; with a colour the value is shown in it.
    /// </summary>
    public struct KeywordValue
    {
        public string keyword;
        public string value;

        public KeywordValue(string keyword, string value)
        {
            this.keyword = keyword;
            this.value = value;
        }

        public KeywordValue(string keyword, string value, Color color)
            : this(keyword, "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + value + "</color>")
        {
        }
    }

    private static Dictionary<string, string> table;

    public static string _(string key)
    {
        if (table == null)
        {
            table = new Dictionary<string, string>();
            TextAsset asset = Resources.Load<TextAsset>("Localization");
            foreach (string line in asset == null ? new string[0] : asset.text.Split('\n'))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0 && !line.StartsWith("#"))
                {
                    table[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
                }
            }
        }
        return key != null && table.TryGetValue(key, out string text) ? text : key;
    }

    public static string Convert(string text, params KeywordValue[] keywords)
    {
        foreach (KeywordValue keyword in keywords)
        {
            text = text.Replace("{" + keyword.keyword + "}", keyword.value);
        }
        return text;
    }

    /// <summary>
    /// noParse keeps rich-text tags in the value (a player or item name) as plain text.
    /// </summary>
    public static string Convert(string text, string keyword, string value, bool noParse = false)
    {
        return Convert(text, new KeywordValue(keyword, noParse ? "<noparse>" + value + "</noparse>" : value));
    }
}
