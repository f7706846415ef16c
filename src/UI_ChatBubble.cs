using TMPro;
using UnityEngine;

/// <summary>
/// A chat message shown over a player in the world UI: it follows its target at the given height
/// and removes itself after lifeTime seconds.
/// </summary>
public class UI_ChatBubble : MonoBehaviour
{
    public TextMeshProUGUI messageText;
    public float lifeTime = 4f;

    private Transform target;
    private float height;
    private float elapsed;

    public void SetText(Transform target, float height, string message)
    {
        this.target = target;
        this.height = height;
        elapsed = 0f;
        if (messageText) messageText.text = message;
        Follow();
    }

    private void LateUpdate()
    {
        elapsed += Time.deltaTime;
        if (!target || elapsed >= lifeTime)
        {
            Destroy(gameObject);
            return;
        }
        Follow();
    }

    private void Follow()
    {
        if (target) transform.position = target.position + new Vector3(0f, height);
    }
}
