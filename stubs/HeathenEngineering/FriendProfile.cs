// Stand-in for Heathen's FriendProfile UI component (HeathenEngineering.SteamworksIntegration.UI):
// it holds the user it shows.
using UnityEngine;

namespace HeathenEngineering.SteamworksIntegration.UI
{
    public class FriendProfile : MonoBehaviour
    {
        public UserData UserData { get; set; }
    }
}
