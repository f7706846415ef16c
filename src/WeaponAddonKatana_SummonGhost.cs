/*
 * While enabled, spawns one networked KatanaGhost at the owner's position, bound to the katana,
 * and creates a HUD effect for it. Disabling destroys both. When the server teleports the owner,
 * the ghost is moved along with it. On the server, each frame mirrors the ghost's dash attack
 * cooldown on the HUD. The effect flashes and its fill resets when a dash attack becomes
 * available, and the fill is updated while it recharges.
 */
using Mirror;
using UnityEngine;

public class WeaponAddonKatana_SummonGhost : WeaponAddonCommon_Status
{
    [Header("Ghost")]
    public GameObject ghostPrefab;

    KatanaGhost summonedGhost;
    /// <summary>
    /// The last cooldown percentage sent to the HUD, so the fill is updated only when it changes by
    /// a whole percent.
    /// </summary>
    int prevValue;
    /// <summary>
    /// Starts true so that the HUD flashes only on a change, not on the first frame the ghost can
    /// dash.
    /// </summary>
    bool prevCanDashAttack = true;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.OnSetPositionServerside += HandleTeleport;

        if (ghostPrefab != null)
        {
            WeaponSimple_Katana katana = parent as WeaponSimple_Katana;
            if (katana != null)
            {
                GameObject g = Instantiate(ghostPrefab, parent.Networkowner.transform.position, Quaternion.identity);
                KatanaGhost script;
                if (g.TryGetComponent(out script))
                {
                    summonedGhost = script;
                    summonedGhost.SetWeapon(katana);
                }
                NetworkServer.Spawn(g);
                parent.Networkowner.unitAvatar.CreateEffectHUD("KATANAGHOST", "KatanaGhost");
            }
        }
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.OnSetPositionServerside -= HandleTeleport;

        if (summonedGhost)
        {
            NetworkServer.Destroy(summonedGhost.gameObject);
            summonedGhost = null;
        }
        parent.Networkowner.unitAvatar.DestroyEffectHUD("KatanaGhost");
    }

    void HandleTeleport(Vector3 position, bool teleport)
    {
        // Only teleports move the ghost; ordinary server-side position sets leave it where it is.
        if (teleport && summonedGhost)
        {
            summonedGhost.transform.position = position;
        }
    }

    void Update()
    {
        if (isServer && isEnabled && parent && parent.Networkowner && summonedGhost)
        {
            bool canDashAttack = summonedGhost.CanDashAttack;
            if (canDashAttack != prevCanDashAttack)
            {
                if (canDashAttack)
                {
                    parent.Networkowner.unitAvatar.SetEffectHUDFlash("KatanaGhost");
                    parent.Networkowner.unitAvatar.SetEffectHUDFillAmount("KatanaGhost", 0);
                }
                prevCanDashAttack = canDashAttack;
            }              
            if (!canDashAttack)
            {
                // Truncates the cooldown ratio to a whole percent. For example, a Ratio of 0.374
                // gives 37 and a fill of 1 - 0.37 = 0.63.
                int value = (int)(summonedGhost.dashAttackIntervalTimer.Ratio * 100);
                if (value != prevValue)
                {
                    parent.Networkowner.unitAvatar.SetEffectHUDFillAmount("KatanaGhost", 1 - value / 100f);
                    prevValue = value;
                }
            }
        }
    }
    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
