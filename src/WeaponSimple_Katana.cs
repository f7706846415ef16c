using Mirror;

/// <summary>
/// The katana's sheath: its move set, whether the blade is sheathed, the quick draw and what the
/// sheath action does, which its add-ons switch.
/// </summary>
public class WeaponSimple_Katana : WeaponSimple
{
    public enum ESheathActionType
    {
        Sheath,
        Deflecting
    }

    public int attackMoveSet;
    [SyncVar] public bool isBladeSheathed;
    public bool NetworkisBladeSheathed
    {
        get => isBladeSheathed;
        set => isBladeSheathed = value;
    }
    public bool useQuickDraw;
    public ESheathActionType sheathActionType = ESheathActionType.Sheath;
}
