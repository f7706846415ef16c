/// <summary>
/// The look of a unit's speech bubble: the common one, or Askard's.
/// </summary>
public enum ESpeechBubbleType
{
    Normal,
    Askard,
}
