// Stand-in for FMOD Studio's STOP_MODE: how an event instance stops (fading out, or at once).
namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }
}
