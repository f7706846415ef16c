// Stand-in for Mirror's Channels: the transport channel ids.
namespace Mirror
{
    public static class Channels
    {
        public const int Unreliable = 1;
    }
}
