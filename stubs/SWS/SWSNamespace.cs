// Stand-in for the Simple Waypoint System (SWS): a game file names its namespace in a using
// directive but calls nothing in it; a namespace of another assembly is only seen through a type
// in it, so this empty holder keeps it.
namespace SWS
{
    public static class SWSNamespace
    {
    }
}
