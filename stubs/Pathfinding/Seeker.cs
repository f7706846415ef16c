// Stand-in for the A* Pathfinding Project (Pathfinding): the game's files name its namespace in
// using directives but call nothing in it here; a namespace of another assembly is only seen
// through a type in it, so its path-seeking component holds it.
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
    }
}
