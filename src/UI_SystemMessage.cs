using TMPro;
using UnityEngine;

/// <summary>
/// The toast in the middle of the screen: Open shows a message for a time (seconds, real time)
/// and, when addToChat is set, also writes it to the game log (the chat).
/// </summary>
public class UI_SystemMessage : MonoBehaviour
{
    public TMP_Text text;

    public string Message { get; private set; }
    float remaining;

    public void Open(string message, float duration = 2f, bool addToChat = true)
    {
        Message = message;
        remaining = duration;
        if (text) text.text = message;
        gameObject.SetActive(true);
        if (addToChat && GameLogWriter.Instance) GameLogWriter.Instance.WriteLog(message, Color.white);
        else Debug.Log("[System] " + message);
    }

    void Update()
    {
        if ((remaining -= Time.unscaledDeltaTime) <= 0f) gameObject.SetActive(false);
    }
}
