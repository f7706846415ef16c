// Stand-in for URP's 2D lights (UnityEngine.Rendering.Universal): the files that import it here
// call nothing on it; a light draws nothing.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
    }
}
