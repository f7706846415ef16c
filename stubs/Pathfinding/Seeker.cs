// Stand-in for the A* Pathfinding Project (Pathfinding): the game's files name its namespace in
// using directives but call nothing in it (the units' AI keeps its own paths); a namespace of
// another assembly is only seen through a type in it, so its path-requesting component holds it.
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
    }
}
