// Stand-in for Unity UI's IBeginDragHandler (UnityEngine.EventSystems): the event system calls OnBeginDrag on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
