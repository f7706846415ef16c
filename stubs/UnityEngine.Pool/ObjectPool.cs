// Stand-in for UnityEngine.Pool: a file imports the namespace but uses nothing in it (the game pools
// through its own factories); a namespace of another assembly is only seen through a type in it.
namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
    }
}
