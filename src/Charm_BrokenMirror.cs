/*
 * Each time the server reports that the player entered a floor, grants a shield of the level's
 * size, unless the avatar is dead. Shields carry a fixed id, so disabling the charm removes the
 * shield it gave. The subscription is made only when the avatar is a PlayerAvatar.
 */
using UnityEngine;

public class Charm_BrokenMirror : Charm_StatusInstance
{
    public int[] shieldByLevel = new int[2] { 5, 12 };

    public string shieldId = "SHIELD_BROKENMIRROR";

    /// <summary>
    /// Cached so disable unsubscribes from the same object it subscribed to; null when the avatar
    /// is not a PlayerAvatar.
    /// </summary>
    private PlayerAvatar playerAvatar;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // "+0;-#" puts a plus sign on positive values, so index 0 shows "+5" and showAllLevel
        // shows "+5→12".
        string value = ((!showAllLevel) ? shieldByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") : (shieldByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + shieldByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)));
        return new Loc.KeywordValue[1]
        {
            new Loc.KeywordValue("SHIELD", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        playerAvatar = NetworkAvatar as PlayerAvatar;
        if ((bool)playerAvatar)
        {
            playerAvatar.OnEnteredFloorServerside += HandleEnterFloor;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if ((bool)playerAvatar)
        {
            playerAvatar.OnEnteredFloorServerside -= HandleEnterFloor;
        }
        playerAvatar = null;
        NetworkAvatar.RemoveShield(shieldId);
    }

    private void HandleEnterFloor(string f)
    {
        if (!NetworkAvatar.IsDead)
        {
            NetworkAvatar.AddShield(shieldByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp), shieldId);
        }
    }
}
