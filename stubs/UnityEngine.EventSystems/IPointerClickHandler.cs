// Stand-in for Unity UI's IPointerClickHandler (UnityEngine.EventSystems): the event system calls OnPointerClick on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
