/// <summary>
/// The frost-touch buff: a status buff whose stack cap the frozen-memory charm sets by its level.
/// </summary>
public class CharacterBuff_StatusInstance_FrostTouch : CharacterBuff_StatusInstance
{
    public void SetMaxStack(int value)
    {
        maxStackCount = value;
    }
}
