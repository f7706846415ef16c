// Stand-in for Unity UI's IPointerDownHandler (UnityEngine.EventSystems): the event system calls OnPointerDown on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
