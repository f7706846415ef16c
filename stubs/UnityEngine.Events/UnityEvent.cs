// Stand-in for UnityEngine.Events: files import the namespace but use nothing in it, so the event
// type holds nothing.
namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}
