// Stand-in for Febucci's Text Animator (Febucci.UI): the game's files name its namespace in using
// directives but call nothing in it here; a namespace of another assembly is only seen through a
// type in it, so its text component holds it.
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
    }
}

namespace Febucci.UI.Core
{
    /// <summary>The typewriter that shows a text animator's letters one by one.</summary>
    public class TypewriterCore : MonoBehaviour
    {
    }
}

namespace Febucci.UI.Examples
{
    /// <summary>A holder for the examples' namespace, which a game file names in a using directive.</summary>
    public static class ExamplesNamespace
    {
    }
}
