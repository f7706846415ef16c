// Stand-in for Unity UI's IDragHandler (UnityEngine.EventSystems): the event system calls OnDrag on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
