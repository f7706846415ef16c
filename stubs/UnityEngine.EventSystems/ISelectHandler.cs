// Stand-in for Unity UI's ISelectHandler (UnityEngine.EventSystems): the event system calls OnSelect
// when the object becomes the selected one (a host or test does it here).
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
