// Stand-in for Heathen's unofficial Steamworks native layer (SteamworksHeathenUnofficial): the
// game's files name its namespace in using directives but call nothing in it here; a namespace of
// another assembly is only seen through a type in it, so its API class holds it.
namespace SteamworksHeathenUnofficial.SteamworksNative
{
    public static class SteamAPI
    {
    }
}
