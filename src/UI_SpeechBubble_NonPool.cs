using UnityEngine;

/// <summary>
/// A speech bubble that a boss instantiates for itself instead of taking one from the pool, so it
/// may speak over its running talk. It stands over its speaker at the height of the speaker's
/// drawing (SetTopdownActor); with destroyOnEnd, it is destroyed once its time is up.
/// </summary>
public class UI_SpeechBubble_NonPool : UI_SpeechBubble
{
    private bool destroyOnEnd;

    public void Initialize(float height, string speakerName, string context, float time, bool isMonologue, bool destroyOnEnd)
    {
        Initialize(height, speakerName, context, time, isMonologue);
        this.destroyOnEnd = destroyOnEnd;
    }

    public void SetSpeaker(Transform speaker)
    {
        this.speaker = speaker;
    }

    public void SetTopdownActor(TopdownActor actor)
    {
        if (actor)
            height += actor.size.y;
    }

    public override void Despawn()
    {
        base.Despawn();
        if (destroyOnEnd)
            Destroy(gameObject);
    }
}
