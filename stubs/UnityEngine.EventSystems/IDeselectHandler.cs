// Stand-in for Unity UI's IDeselectHandler (UnityEngine.EventSystems): the event system calls
// OnDeselect when the object stops being the selected one (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
