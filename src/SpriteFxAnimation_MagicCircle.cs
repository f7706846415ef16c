/// <summary>
/// The animation of a casting circle, played until its caster ends the cast (EndRequest).
/// </summary>
public class SpriteFxAnimation_MagicCircle : SpriteFxAnimation_AskardCircle
{
}
