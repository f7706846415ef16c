// Stand-in for Unity UI's event data (UnityEngine.EventSystems): what a select or deselect event
// carries; the handlers here read nothing from it.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
