// Stand-in for UnityEngine.SceneManagement: files import the namespace but call nothing in it; the
// game builds its scenes in code (the host), so there is no scene to load.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
