/*
 * Gives the katana an ice follow-up attack driven by a charging charm. A special attack whose fire
 * id is 9999 opens a 0.8 second window. A normal attack that starts inside that window activates
 * the charm. When the charm fires, a coroutine spawns `fireCount` networked ice explosions 0.35
 * seconds apart. Each explosion lands on the nearest valid hostile unit in an 18x18 box around the
 * owner, or at a random point within 4 units of the owner if there is none. Each one also sends an
 * RPC so that clients show the explosion effect.
 */
using Mirror;
using Mirror.RemoteCalls;
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonKatana_Nastrond : WeaponAddonCommon_StatusUnsafe
{
    [Header("Charging Charm")]
    public ChargingCharm chargingCharm;
    [Header("Damage")]
    public GameObject attackPrefab;
    public string damageId = "Weapon_Nastrond";
    public float defaultDamage = 10;
    public float damagePercent = 100;

    [Header("Explosion FX")]
    public GameObject explosionFxPrefab;

    [Header("Buffer")]
    float bufferTimer;

    void Update()
    {
        // Counts the window down each frame and clamps it at zero so that the `> 0` check in
        // `OnBeginAttackAnimation` stays false once it runs out.
        bufferTimer -= Time.deltaTime;
        if (bufferTimer <= 0) bufferTimer = 0;
    }

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        // The charm must have the owner's avatar before its effect is enabled.
        chargingCharm.SetAvatar(parent.Networkowner.unitAvatar);
        chargingCharm.EnableEffect();
        chargingCharm.OnFire += OnFire;
        parent.Networkowner.OnBeginSpecialAttackAnimation += OnBeginSpecialAttackAnimation;
        parent.Networkowner.OnBeginAttackAnimation += OnBeginAttackAnimation;
    }
    /// <summary>
    /// Removes exactly the handlers added in `OnEnableAddon`, so enable and disable must stay
    /// paired to avoid duplicate subscriptions.
    /// </summary>
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        chargingCharm.DisableEffect();
        chargingCharm.OnFire -= OnFire;
        parent.Networkowner.OnBeginSpecialAttackAnimation -= OnBeginSpecialAttackAnimation;
        parent.Networkowner.OnBeginAttackAnimation -= OnBeginAttackAnimation;
    }

    private void OnBeginSpecialAttackAnimation(int fireId)
    {
        // Only this fire id opens the window; other special attacks leave `bufferTimer` unchanged.
        if (fireId == 9999)
        {
            bufferTimer = 0.8f;
        }
    }
    private void OnBeginAttackAnimation(int fireId)
    {
        // A normal attack after the window has expired does nothing here.
        if (bufferTimer > 0)
        {
            chargingCharm.ActivateChargingCharm();
        }
    }



    //EFFECT
    private void OnFire(int count, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        // Runs the explosions over time so each one can be spaced by a wait instead of all landing
        // in one frame.
        StartCoroutine(Activate(count, damageMultiplier, mpBonus, mpDamage_MaxMP));
    }
    IEnumerator<WaitForSeconds> Activate(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        for (int i = 0; i < fireCount; i++)
        {
            // The owner is checked again on every iteration because the weapon or its owner can be
            // gone by the time a later wait ends; in that case the explosion is skipped, but the
            // wait still happens.
            if (parent && parent.Networkowner)
            {
                UnitAvatar targetUnit = SearchTarget(parent.Networkowner.unitAvatar);
                Vector2 pos = targetUnit ? (Vector2)targetUnit.transform.position : (Vector2)parent.Networkowner.transform.position + Random.insideUnitCircle * 4;

                // Damage is built in steps. For example, with defaultDamage 10, IceDamage 20 and
                // damagePercent 100 the base is 30. FROSTRELICDAMAGE 50 adds 50% to make 45. A
                // damageMultiplier of 2 gives 90, mpBonus 1 keeps 90, and adding mpDamage_MaxMP 5
                // gives 95.
                float damage = defaultDamage + parent.Networkowner.unitAvatar.GetCustomStat(ECustomStat.IceDamage) * (damagePercent / 100);
                damage += damage * parent.Networkowner.unitAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100;
                damage *= damageMultiplier;
                damage *= mpBonus;
                damage += mpDamage_MaxMP;

                GameObject g = Instantiate(attackPrefab, pos, Quaternion.identity);
                WideAreaExplosion info = g.GetComponent<WideAreaExplosion>();
                info.damageId = damageId;
                info.damageElementalType = EDamageElementalType.Ice;
                info.Networkowner = parent.Networkowner.unitAvatar;
                info.attackFaction = parent.Networkowner.unitAvatar.GetHostileFactionLayers(EDamageFromType.None);
                info.damage = damage;
                // The explosion's area is fixed at 6 by 4, independent of the damage.
                info.Networksize = new Vector2(6, 4);
                info.NetworkonTransparentOnMultiplayer = true;
                info.swingId = "FROSTRELIC";
                // The explosion is spawned on the network only after all of its fields are set, so
                // clients receive the configured values.
                NetworkServer.Spawn(g);

                RpcCreateExplosionFx(pos);
            }
            yield return new WaitForSeconds(0.35f);
        }
    }
    [ClientRpc]
    public void RpcCreateExplosionFx(Vector2 position)
    {
        // Takes an effect from the sprite pool at the hit position. The second argument is 1 when
        // the local client owns the owner's avatar and 0 otherwise.
        var fx = SpriteFx.Pool.Spawn(explosionFxPrefab, position);
        fx.SetTransparentOnMultiplayer(true, parent.Networkowner.unitAvatar.isOwned ? 1 : 0);
    }

    /// <summary>
    /// Shared by all instances to avoid allocating on each search. At most 25 colliders are
    /// examined per search, so any further hits are ignored.
    /// </summary>
    static Collider2D[] cachedSearchHits = new Collider2D[25];
    /// <summary>
    /// Returns the closest qualifying unit to `avatar`, or null if none qualifies.
    /// </summary>
    UnitAvatar SearchTarget(UnitAvatar avatar)
    {
        Vector2 boxSize = new Vector2(18, 18);
        int hitCount = Physics2D.OverlapBoxNonAlloc(avatar.transform.position, boxSize, 0, cachedSearchHits, CombatManager.Topdown1FLayerMask);
        UnitAvatar unit = null;
        for (int i = 0; i < hitCount; i++)
        {
            // Colliders without a Hitbox, a combat behaviour, or a UnitAvatar behind them are
            // skipped. Dead units, the searcher itself, and units that cannot be targeted are
            // skipped too.
            Hitbox hitbox = cachedSearchHits[i].transform.GetComponent<Hitbox>();
            if (hitbox == null) continue;

            CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour();
            if (!combatBehaviour) continue;

            UnitAvatar checkUnit = combatBehaviour as UnitAvatar;
            if (!checkUnit) continue;
            if (checkUnit.IsDead) continue;
            if (checkUnit == avatar) continue;
            if (checkUnit.canBeTarget.IsFalse()) continue;
            // Keeps only units whose hostile factions include the searcher's faction.
            if (!CombatManager.ContainsAttackableFaction(checkUnit.GetHostileFactionLayers(), avatar.faction)) continue;

            if (!unit) unit = checkUnit;
            else
            {
                float currentUnitDistance = Vector3.Distance(unit.transform.position, avatar.transform.position);
                float checkUnitDistance = Vector3.Distance(checkUnit.transform.position, avatar.transform.position);

                // A strictly smaller distance is required to replace the current pick, so on a tie
                // the earlier hit is kept.
                if (checkUnitDistance < currentUnitDistance) unit = checkUnit;
            }
        }

        return unit;
    }


    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
    protected void UserCode_RpcCreateExplosionFx__Vector2(Vector2 position)
    {
        var fx = SpriteFx.Pool.Spawn(explosionFxPrefab, position);
        fx.SetTransparentOnMultiplayer(true, parent.Networkowner.unitAvatar.isOwned ? 1 : 0);
    }
    protected static void InvokeUserCode_RpcCreateExplosionFx__Vector2(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        // The RPC body only runs on an active client; otherwise it logs an error and does nothing.
        if (!NetworkClient.active)
        {
            Debug.LogError((object)"RPC RpcCreateExplosionFx called on server.");
        }
        else
        {
            ((WeaponAddonKatana_Nastrond)obj).UserCode_RpcCreateExplosionFx__Vector2(reader.ReadVector2());
        }
    }
    static WeaponAddonKatana_Nastrond()
    {
        // Registers the RPC handler for this type under its full method signature, so incoming
        // calls are routed to `InvokeUserCode_RpcCreateExplosionFx__Vector2`.
        RemoteProcedureCalls.RegisterRpc(typeof(WeaponAddonKatana_Nastrond), "System.Void WeaponAddonKatana_Nastrond::RpcCreateExplosionFx(UnityEngine.Vector2)", new RemoteCallDelegate(InvokeUserCode_RpcCreateExplosionFx__Vector2));
    }
}
