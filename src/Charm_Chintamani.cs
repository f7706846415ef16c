/*
 * Saves the owner from death once. On each server-side damage report it checks whether hp reached
 * zero. If so, it broadcasts the rescue, restores healPercent of health, starts revive
 * invulnerability and removes this charm from the inventory, so the rescue cannot repeat.
 */
using UnityEngine;
using static Loc;

public class Charm_Chintamani : Charm_Basic
{
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new KeywordValue[]
        {
            new KeywordValue("PERCENT", healPercent.ToString() + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("LV", addLevel.ToString("+0;-#"), Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    public int healPercent = 50;
    public int addLevel = 3;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnDamagedServerside += new System.Action<DamageInstance>(this.Avatar_OnDamagedServerside);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnDamagedServerside -= new System.Action<DamageInstance>(this.Avatar_OnDamagedServerside);
    }

    private void Avatar_OnDamagedServerside(DamageInstance damage)
    {
        if (NetworkAvatar.hp <= 0)
        {
            if (DungeonManager.Instance)
            {
                DungeonManager.Instance.RpcBroadcastChintamani(NetworkAvatar);
            }
            // Clamps a negative hp to zero so the percentage heal starts from empty.
            NetworkAvatar.Networkhp = 0f;
            NetworkAvatar.HealPercent(healPercent);
            NetworkAvatar.StartReviveInvulnerable();
            using (new GridInventory.Permission(Inventory))
            {
                // The level is recorded at this charm's own grid cell before the charm leaves that
                // cell, inside a permission scope around both inventory changes.
                Inventory.AddDungeonTempLevel(new ItemPosition(xIdx, yIdx), addLevel);
                Inventory.ForceRemoveItem(xIdx, yIdx);
            }
        }
    }
}
