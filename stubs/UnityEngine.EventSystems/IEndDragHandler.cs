// Stand-in for Unity UI's IEndDragHandler (UnityEngine.EventSystems): the event system calls OnEndDrag on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
