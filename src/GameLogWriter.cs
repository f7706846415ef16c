using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game log in the corner of the screen (Instance): WriteLog adds a coloured line, the oldest
/// lines drop off past maxLines, and each line is printed to the console too.
/// </summary>
public class GameLogWriter : MonoBehaviour
{
    public static GameLogWriter Instance { get; private set; }

    public int maxLines = 30;
    public readonly List<KeyValuePair<string, Color>> lines = new List<KeyValuePair<string, Color>>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void WriteLog(string text, Color color = default)
    {
        if (color == default) color = Color.white;
        lines.Add(new KeyValuePair<string, Color>(text, color));
        if (lines.Count > maxLines) lines.RemoveAt(0);
        Debug.Log("[Log] " + text);
    }
}
