// Stand-in for Heathen's Steamworks UI namespace (Heathen.SteamworksIntegration.UI): InventoryOrb
// names it in a using directive but calls nothing in it; a namespace of another assembly is only
// seen through a type in it, so its user-name label holds it.
using UnityEngine;

namespace Heathen.SteamworksIntegration.UI
{
    public class SetUserName : MonoBehaviour
    {
    }
}
