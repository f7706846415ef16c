// Stand-in for Steamworks.NET's EChatRoomEnterResponse: why entering a Steam lobby failed, with the
// values the in-process lobbies give.
namespace Steamworks
{
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3
    }
}
