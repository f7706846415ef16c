using UnityEngine;

/// <summary>
/// One hit: who deals it, where, to which factions, how much and of what kind, plus what the
/// attack events and the damage calculation add to it on the way. GetDamage hands out instances
/// from a ring that Initialize makes and Destroy drops, so hits make no garbage; an instance is
/// reused RingSize calls later, so it is only kept while its hit is handled.
/// </summary>
public class DamageInstance
{
    private const int RingSize = 256;
    private static DamageInstance[] ring;
    private static int next;

    public CombatBehaviour origin;
    public string id;
    public Vector2 damagePoint;
    public long targetFactionLayers;
    public float damage;
    public EDamageType damageType;
    public EDamageFromType fromType;
    public EDamageElementalType elementalType;
    public Vector2 direction;
    public int staggerLevel;
    public float externalForcePower;

    public float criticalChancePercent;
    public float criticalDamageRate;
    public float absoluteEvasionPercent;
    public bool isCriticalAttack;
    public bool isExecutionAttack;
    public bool ignoreDebuff;
    public bool useCustomColor;
    public Color color;
    /// <summary>The damage that landed, set when the hit is applied.</summary>
    public int damageResult;
    public EDamageFailType failed;
    /// <summary>The projectile that carried the hit, null for a hit dealt without one.</summary>
    public ProjectileBase damageObject;

    public bool IsCriticalOrExecutionAttack => isCriticalAttack || isExecutionAttack;

    public static void Initialize()
    {
        ring = new DamageInstance[RingSize];
        for (int i = 0; i < RingSize; i++)
        {
            ring[i] = new DamageInstance();
        }
        next = 0;
    }

    public static void Destroy()
    {
        ring = null;
    }

    /// <summary>
    /// The next instance of the ring, cleared and filled with the given values.
    /// </summary>
    public static DamageInstance GetDamage(CombatBehaviour origin, string id, Vector2 damagePoint, long targetFactionLayers, float damage,
        EDamageType damageType, EDamageFromType damageFromType = EDamageFromType.None, Vector2 knockbackDirection = default,
        int staggerLevel = 0, float externalForcePower = 0f)
    {
        DamageInstance instance = ring[next];
        next = (next + 1) % RingSize;

        instance.origin = origin;
        instance.id = id;
        instance.damagePoint = damagePoint;
        instance.targetFactionLayers = targetFactionLayers;
        instance.damage = damage;
        instance.damageType = damageType;
        instance.fromType = damageFromType;
        instance.elementalType = EDamageElementalType.Physical;
        instance.direction = knockbackDirection;
        instance.staggerLevel = staggerLevel;
        instance.externalForcePower = externalForcePower;

        instance.criticalChancePercent = 0f;
        instance.criticalDamageRate = 0f;
        instance.absoluteEvasionPercent = 0f;
        instance.isCriticalAttack = false;
        instance.isExecutionAttack = false;
        instance.ignoreDebuff = false;
        instance.useCustomColor = false;
        instance.color = default;
        instance.damageResult = 0;
        instance.failed = EDamageFailType.None;
        instance.damageObject = null;
        return instance;
    }

    public bool IsSameElementalType(EDamageElementalType type)
    {
        return elementalType == type;
    }

    public void SetCustomColor(bool useCustomColor, Color color)
    {
        this.useCustomColor = useCustomColor;
        this.color = color;
    }

    /// <summary>
    /// Turns the hit physical, sets whether it counts as critical, and shows it in color.
    /// </summary>
    public void SetElementalTypeToNormal(bool isCriticalAttack, Color color)
    {
        elementalType = EDamageElementalType.Physical;
        this.isCriticalAttack = isCriticalAttack;
        SetCustomColor(true, color);
    }
}
