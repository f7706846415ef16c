/*
 * Adds an extra fire hit when the owner applies the configured burn debuff to a target, at most
 * once per igniteInterval. OnUpdate re-arms a ready flag when the timer elapses. The debuff
 * callback, subscribed while connected, consumes that flag and deals damage scaled by the owner's
 * BURNIGNITE stat.
 */
using UnityEngine;
using Mirror;


public class Charm_MagmaBead : Charm_StatusInstance
{
    [Header("Magma Bead")]
    public CharacterDebuff          burnDebuffPrefab;
    public string                   damageId = "Debuff_Burn";
    public Timer igniteInterval = new Timer(0.5f);

    /// <summary>
    /// Set by OnUpdate when the interval elapses and cleared by the next matching burn; while it is
    /// true the timer is not advanced.
    /// </summary>
    bool isChanceIgnite;


    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        NetworkAvatar.OnAddedDebuffOnTarget += OnAddedDebuffOnTarget;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnAddedDebuffOnTarget -= OnAddedDebuffOnTarget;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if(isChanceIgnite == false)
        {
            if (igniteInterval.Update(Time.deltaTime))
            {
                isChanceIgnite = true;
            }
        }
    }

    void OnAddedDebuffOnTarget(CharacterDebuff debuff, string id)
    {
        if (NetworkAvatar.IsDead) return;
        if (IsEffectEnabled == false) return;
        if (burnDebuffPrefab == null || burnDebuffPrefab.ID != id) return;
        if (isChanceIgnite == false) return;

        // The flag is consumed before the stat check, so a burn applied while BURNIGNITE is zero
        // still uses up the ready window.
        isChanceIgnite = false;

        int burnLevel = NetworkAvatar.GetCustomStatUnsafe("BURNIGNITE");
        if (burnLevel > 0 && debuff.NetworkTarget)
        {
            DamageInstance damage = DamageInstance.GetDamage(NetworkAvatar, damageId, debuff.NetworkTarget.transform.position, NetworkAvatar.GetHostileFactionLayers(), burnLevel, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero, 0, 0);
            damage.elementalType = EDamageElementalType.Fire;

            debuff.NetworkTarget.ApplyDamage(damage);
        }
    }
}
