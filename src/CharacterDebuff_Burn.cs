using UnityEngine;

/// <summary>
/// Burn: while it lasts, its target takes fire damage (damagePerTick a stack) every tickTime,
/// credited to the attacker who set it alight.
/// </summary>
public class CharacterDebuff_Burn : CharacterDebuff
{
    public int maxStackCount = 5;
    public float damagePerTick = 1f;
    public Timer tickTimer = new Timer(0.5f);

    public override string ID => "BURN";
    public override int MaxStackCount => maxStackCount;

    protected override void OnUpdate_Server()
    {
        base.OnUpdate_Server();
        if (!IsEndBuff && tickTimer.Update(Time.deltaTime))
        {
            DamageInstance damage = DamageInstance.GetDamage(Attacker, ID, Target.transform.position, uint.MaxValue,
                damagePerTick * CurrentStack, EDamageType.ElementalEffectDamage);
            damage.elementalType = EDamageElementalType.Fire;
            Target.ApplyDamage(damage);
        }
    }
}
