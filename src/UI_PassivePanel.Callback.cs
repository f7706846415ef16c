using Mirror;

/// <summary>
/// The talent panel's answer to the player's passive stats changing: the changed passive's row
/// shows its new points and the free points are counted again; clearing them shows all rows empty.
/// </summary>
public partial class UI_PassivePanel
{
    private void HandleCallback(SyncDictionary<ulong, int>.Operation op, ulong id, int point)
    {
        if (!IsOpened)
        {
            return;
        }
        if (op == SyncDictionary<ulong, int>.Operation.OP_CLEAR)
        {
            ClearAllPoints();
            return;
        }
        if (icons.TryGetValue(id, out UI_PassiveElement element))
        {
            element.UpdatePointUI(playerAvatar.GetPassiveStat(id));
        }
        int usedPoint = 0;
        foreach (var haveStat in playerAvatar.passiveStats)
        {
            usedPoint += haveStat.Value;
        }
        pointText.text = (playerAvatar.maxPassivePoint - usedPoint).ToString();
    }
}
