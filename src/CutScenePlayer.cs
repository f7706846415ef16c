/// <summary>
/// The player of the cut-scene graphs: Current is the one playing now, null while none plays (no
/// cut-scene plays yet: the graphs' runner comes with the cut-scene files).
/// </summary>
public class CutScenePlayer : UnityEngine.MonoBehaviour
{
    public static CutScenePlayer Current { get; private set; }
}
