// Stand-in for UnityEngine.Tilemaps: files import the namespace but use nothing in it (tiles are
// the game's own TileDatabase), so the tile map component holds nothing.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
    }
}
