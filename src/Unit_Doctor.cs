using UnityEngine;

/// <summary>
/// A healer of its own faction. StartHeal (server) heals every other living unit of its faction
/// within healRadius by healPercent of its max HP; then the heal is not ready (the staff rests on
/// the shoulder) for healCooldown seconds.
/// </summary>
public class Unit_Doctor : UnitAvatar
{
    [Header("Doctor")]
    public WeaponShoulder shoulder;
    public bool isIgnoreLeader;
    public bool isIgnoreOtherDoctor;
    public float healRadius = 1.5f;
    public float healPercent = 20f;
    public float healCooldown = 2f;

    public bool isHealReady = true;

    private float cooldown;

    protected override void Update()
    {
        base.Update();
        if (!isHealReady && (cooldown -= Time.deltaTime) <= 0f)
        {
            isHealReady = true;
        }
    }

    public virtual void StartHeal()
    {
        foreach (UnitAvatar ally in CombatManager.Instance.GetAllCreatureInFaction(faction))
        {
            if (ally && ally != this && !ally.IsDead && Vector2.Distance(ally.transform.position, transform.position) <= healRadius)
            {
                ally.HealPercent(healPercent);
            }
        }
        isHealReady = false;
        cooldown = healCooldown;
    }
}
