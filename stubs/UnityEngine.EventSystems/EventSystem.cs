// Stand-in for Unity UI's EventSystem (UnityEngine.EventSystems): the current one keeps the selected
// UI object (set by a host or test).
namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        public GameObject currentSelectedGameObject { get; set; }
    }
}
