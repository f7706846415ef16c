using UnityEngine;

/// <summary>
/// The Panther Rogue King's arena: the box its final rush rests in and the circle its shadow
/// clones blink into, both offset from the arena's centre.
/// </summary>
public class BossEnvironment_Panther : BossEnvironment
{
    public Vector2 rushOffset;
    public Vector2 rushSize = new Vector2(10f, 6f);
    public Vector2 cloneShurikenCloneAreaOffset;
    public float cloneShurikenCloneAreaRadius = 5f;
}
