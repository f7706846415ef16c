// Stand-in for Unity's visual-effect namespace (UnityEngine.VFX): UnitAI_PantherRogueKing names it
// in a using directive but calls nothing in it; a namespace of another assembly is only seen
// through a type in it, so the visual effect holds it.
namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
    }
}
