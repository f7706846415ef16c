/// <summary>
/// Whether the run is played in hard mode: the dungeon's hard-mode environment holds the chosen
/// hard-mode effects (FEROCIOUSCLAWS, TENACIOUSBODY, ...), and any of them makes it hard.
/// </summary>
public class HardModeManager
{
    private static HardModeManager instance;

    public static HardModeManager Instance => instance ??= new HardModeManager();

    public bool IsHardMode => DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.Count > 0;
}
