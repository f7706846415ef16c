// Stand-in for Unity UI's PointerEventData (UnityEngine.EventSystems): what a pointer event
// carries; the game's files read which pointer button it was.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button;
    }
}
