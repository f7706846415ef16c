// The game's own Audio namespace: AskardDarknessLaser names it in a using directive but uses
// nothing in it (its sound is an FMOD emitter).
namespace Audio
{
}
