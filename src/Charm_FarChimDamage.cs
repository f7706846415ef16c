/*
 * Applies chimDamageBuffPrefab to living targets the avatar hits from at least farDistance away.
 * It listens to attacks only while connected and skips hits while the effect is disabled, the
 * avatar is dead, or the hit ignores debuffs.
 */
using Mirror;
using UnityEngine;

public class Charm_FarChimDamage : Charm_StatusInstance
{
    public float farDistance = 3f;
    public CharacterDebuff chimDamageBuffPrefab;

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        NetworkAvatar.OnAttackUnit += HandleAttackUnit;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();
        NetworkAvatar.OnAttackUnit -= HandleAttackUnit;
    }

    private void HandleAttackUnit(UnitAvatar target, DamageInstance damageInstance)
    {
        if(!IsEffectEnabled) return;
        if(NetworkAvatar.IsDead || damageInstance.ignoreDebuff) return;
        if(damageInstance.damageType == EDamageType.ElementalEffectDamage) return; //칩 데미지에서 다시 칩 데미지가 발생하는것을 방지
        // The check uses >=, so with farDistance 3 a target exactly 3 units away qualifies.
        if((target.transform.position - NetworkAvatar.transform.position).magnitude >= farDistance && !target.IsDead)
        {
            target.ApplyDebuff(chimDamageBuffPrefab, NetworkAvatar);
        }
    }
}
