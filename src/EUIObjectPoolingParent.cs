/// <summary>The UI roots that UIManager.GetRootFromType hands out: screen HUD, moving HUD, world-space UI and UI on the ground.</summary>
public enum EUIObjectPoolingParent
{
    HUD,
    DynamicHUD,
    World,
    GroundWorld
}
