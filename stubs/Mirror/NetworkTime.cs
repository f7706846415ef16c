// Stand-in for Mirror's NetworkTime: on a host the network time is the host's own clock, here the
// engine loop's unscaled time.
using UnityEngine;

namespace Mirror
{
    public static class NetworkTime
    {
        public static double time => Time.unscaledTime;
    }
}
