/*
 * Adds a critical-chance bonus to final-combo swings and keeps a networked crown object with the
 * avatar while the effect is enabled. Enabling the effect subscribes to the weapon controller's
 * swing and attack-animation events and spawns the crown on the server. Disabling it unsubscribes
 * and destroys the crown. The crown fires its own critical swing when the final combo's attack
 * animation begins, and it moves to the avatar's new position on server-side teleports.
 */
using Mirror;
using UnityEngine;

public class Charm_FinalComboCritical : Charm_Basic
{
    public GameObject crownPrefab;
    public float[] criticalBonusPercentByLevel = new float[] { 10 };

    private CrownOfPride crownObject;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if(WeaponController)
        {
            // The same guard removes both handlers on disable; without a WeaponController neither
            // event is wired, and the charm only spawns the crown.
            WeaponController.OnSwingCreated += AddCriticalSwing;
            WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
        }

        //관 스폰
        GameObject obj = Instantiate(crownPrefab, NetworkAvatar.transform.position, Quaternion.identity);
        crownObject = obj.GetComponent<CrownOfPride>();
        // The owner is set before NetworkServer.Spawn, so the crown already has its owner when it
        // goes out on the network.
        crownObject.SetOwner(NetworkAvatar);
        NetworkServer.Spawn(obj);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if(WeaponController)
        {
            WeaponController.OnSwingCreated -= AddCriticalSwing;
            WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
        }

        if(crownObject)
        {
            //관 파괴
            NetworkServer.Destroy(crownObject.gameObject);
            // Clearing the reference makes HandleTeleport and OnBeginAttackAnimation skip the
            // crown until the next enable.
            crownObject = null;
        }
    }
    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        // This subscription follows connect and disconnect, not enable and disable; HandleTeleport
        // does nothing while no crown exists.
        NetworkAvatar.OnSetPositionServerside += HandleTeleport;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();
        NetworkAvatar.OnSetPositionServerside -= HandleTeleport;
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string strBase;
        if(!showAllLevel)
        {
            // The "+0;-#" format adds a sign, so 10 shows as "+10" and -5 as "-5".
            strBase = criticalBonusPercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            strBase = criticalBonusPercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + criticalBonusPercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new Loc.KeywordValue[]
           {
                new Loc.KeywordValue("CRITICAL", strBase, GetPositiveColor(virtualLevelOffset)),
           };
    }
    private void HandleTeleport(Vector3 position, bool teleport)
    {
        if(teleport && crownObject)
        {
            crownObject.transform.position = position;
        }
    }
    private void OnBeginAttackAnimation(int swingId)
    {
        if(!WeaponController || !WeaponController.currentWeapon)
            return;

        // Only the swing whose index equals the current weapon's finalComboIdx triggers the crown.
        if(swingId == WeaponController.currentWeapon.finalComboIdx)
        {
            //관 레이저 발사
            if(crownObject)
            {
                crownObject.CreateCriticalSwing();
            }
        }
    }
    private void AddCriticalSwing(bool isFinalCombo, ProjectileBase projectile)
    {
        if(!isFinalCombo)
            return;

        // Clamped to the last entry of criticalBonusPercentByLevel for higher level indices; the
        // bonus is added in percent points.
        float bonus = criticalBonusPercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        projectile.additionalCriticalChancePercent += bonus;
    }
}
