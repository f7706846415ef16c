using UnityEngine;

/// <summary>
/// A speech bubble made for one saying instead of taken from the pool: an instant one shows its
/// whole text at once, it sits over its speaker's body (SetTopdownActor) and is destroyed when its
/// time runs out.
/// </summary>
public class UI_SpeechBubble_NonPool : UI_SpeechBubble
{
    public void Initialize(float height, string speakerName, string context, float time, bool isMonologue, bool isInstant)
    {
        Initialize(height, speakerName, context, time, isMonologue);
        if (isInstant)
        {
            Skip();
        }
    }

    public void SetSpeaker(Transform speaker)
    {
        this.speaker = speaker;
    }

    /// <summary>The bubble rises over the speaker's body.</summary>
    public void SetTopdownActor(TopdownActorRenderingMetadata actor)
    {
        height = actor.size.y;
    }

    public override void Despawn()
    {
        OnDespawn();
        Destroy(gameObject);
    }
}
