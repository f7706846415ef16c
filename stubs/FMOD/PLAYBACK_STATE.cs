// Stand-in for FMOD Studio's PLAYBACK_STATE: whether an event instance plays or has stopped.
namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }
}
