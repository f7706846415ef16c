/*
 * An execute charm. Before each of the owner's hits lands, if the target's HP after that hit would
 * be at or below a level-based percent of its max HP, the hit gains the target's full max HP and
 * is retagged with this charm's damage id. HandleHpCheck marks that target. HandleKillCheck runs
 * after the hit and plays a client kill effect only for the marked unit, if it died. On the
 * server, LateUpdate clears the mark every frame, so a check and its kill are paired within one
 * frame. Bosses and minibosses are excluded.
 */
using UnityEngine;
using Mirror;


public class Charm_MinHPKill : Charm_Basic
{
    public GameObject               killFxPrefab;
    public float[]                  minHPPercentByLevel = new float[] { 4f, 8f, 13f, 21f };
    public string                   damageId = "Charm_MinHPKill";

    UnitAvatar                      target;


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percent;
        if (showAllLevel == false)
        {
            percent = ArrayExtensions.SafeRandomAccess(minHPPercentByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#");
        }
        else
        {
            // The upper end is looked up with maxLevel as the index, clamped, and is formatted
            // without the signed pattern used for the lower end.
            percent = ArrayExtensions.SafeRandomAccess(minHPPercentByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#") + "→" + ArrayExtensions.SafeRandomAccess(minHPPercentByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("LIMIT", percent + "%", GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnAttackUnitBeforeOperation += HandleHpCheck;
        NetworkAvatar.OnAttackUnit += HandleKillCheck;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnAttackUnitBeforeOperation -= HandleHpCheck;
        NetworkAvatar.OnAttackUnit -= HandleKillCheck;
    }

    void LateUpdate()
    {
        if(isServer)
        {
            target = null;
        }
    }

    void HandleHpCheck(UnitAvatar avatar, DamageInstance instance)
    {
        if (NetworkAvatar.IsDead) return;

        if (avatar.monsterType == EMonsterType.Miniboss || avatar.monsterType == EMonsterType.Boss) return;

        float hp = avatar.hp - instance.damage;
        float maxHp = avatar.MaxHp;
        float threashold = ArrayExtensions.SafeRandomAccess(minHPPercentByLevel, CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) * 0.01f;
        // Example: at the first level index the threshold is 0.04. A unit with 1000 max HP at 100
        // HP that takes 70 damage is left at 30, which is 3% of max, so it qualifies.
        if (hp / maxHp <= threashold)
        {
            // Adding a whole max HP on top of the hit makes it larger than the target's remaining
            // HP before any later modifiers.
            instance.damage += avatar.MaxHp;

            instance.SetElementalTypeToNormal(false, new Color(0.647f, 0.458f, 1.000f, 1f));
            instance.id = damageId;

            target = avatar;
        }
    }

    void HandleKillCheck(UnitAvatar victim, DamageInstance instance)
    {
        if (NetworkAvatar.IsDead) return;

        // Only the unit marked by HandleHpCheck in this frame gets the kill effect, and only if
        // its HP reached zero.
        if (target != victim) return;

        if (victim.monsterType == EMonsterType.Miniboss || victim.monsterType == EMonsterType.Boss) return;

        if(victim.hp <= 0f)
        {
            RpcCreateKillFx(victim.transform.position);
        }
    }

    [ClientRpc]
    public void RpcCreateKillFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(killFxPrefab, pos + (Vector3.down * 0.0001f), null);
    }
}
