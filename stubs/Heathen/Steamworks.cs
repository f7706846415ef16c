// Stand-in for Heathen's Steamworks namespace (Heathen.Steamworks): the summoning charms name it in
// using directives but call nothing in it; a namespace of another assembly is only seen through a
// type in it, so its API holds it.
namespace Heathen.Steamworks
{
    public static class API
    {
    }
}
