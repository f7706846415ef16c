// Stand-in for FMOD's EventReference: the path of an FMOD event, unset when empty.
namespace FMODUnity
{
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);
    }
}
