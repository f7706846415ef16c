/// <summary>The game's event namespace, which the Library Guard's unit imports; it holds no types the build uses.</summary>
namespace GameEvent
{
}
