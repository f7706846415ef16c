// Stand-in for UnityEngine.Rendering's DebugUI: a file imports its members statically but uses none,
// so it holds nothing.
namespace UnityEngine.Rendering
{
    public class DebugUI
    {
    }
}
