// Stand-in for Unity UI's IDropHandler (UnityEngine.EventSystems): the event system calls OnDrop on the
// object under the pointer (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface IDropHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
