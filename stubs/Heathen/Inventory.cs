// Stand-in for Heathen's Steamworks API namespace (Heathen.SteamworksIntegration and its API):
// the game's files name these namespaces in using directives but call nothing in them here; a
// namespace of another assembly is only seen through a type in it, so the Inventory API holds it.
namespace Heathen.SteamworksIntegration.API
{
    public static class Inventory
    {
    }
}
