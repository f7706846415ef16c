using System;
using Mirror;

/// <summary>
/// The katana's sheath: its move set, whether the blade is sheathed, the quick draw and what the
/// sheath action does, which its add-ons switch; a charm arms its enhanced dash attack and hears of
/// each dash attack it creates.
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
    public bool isEnhancedDashAttack;
    public Action<int, ProjectileBase> onDashAttackCreated;

    public void ActivateEnhancedDashAttack()
    {
        isEnhancedDashAttack = true;
    }

    public void DeactivateEnhancedDashAttack()
    {
        isEnhancedDashAttack = false;
    }

    protected override void OnDashAttackCreated(int idx, ProjectileBase projectile)
    {
        base.OnDashAttackCreated(idx, projectile);
        onDashAttackCreated?.Invoke(idx, projectile);
    }
}
