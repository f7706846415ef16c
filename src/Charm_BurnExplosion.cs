/*
 * Deals an area fire hit around a unit the owner kills, but only if that unit carries a BURN
 * debuff the owner applied. CreateExplosion is subscribed to the owner's kill event on enable and
 * removed on disable, so it runs once per kill. It checks the victim's debuffs, casts a circle at
 * the victim's position and damages every hitbox there that has a combat behaviour. It then sends
 * CreateBurnExplosionFx to clients to show the effect.
 */
using Mirror;
using UnityEngine;
using static Loc;

public class Charm_BurnExplosion : Charm_Basic
{
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damageValue;
        if (!showAllLevel)
        {
            // Signed format: an entry of 10 shows as "+10", and a negative entry keeps its minus
            // sign.
            damageValue = damageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            // The range form pairs the first entry with the entry at index maxLevel, clamped to
            // the table, so with these defaults and maxLevel 5 it reads "+10→25".
            damageValue = damageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + damageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[]
        {
            new KeywordValue("DAMAGE", damageValue, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    public int[] damageByLevel = new int[] { 10, 13, 16, 19, 22, 25 };
    public float explodeRadius = 1f;
    public GameObject explosionFxPrefab;
    /// <summary>
    /// Result buffer reused by every cast; when more than 20 colliders overlap, only 20 are
    /// reported and only those take damage.
    /// </summary>
    private RaycastHit2D[] allocatedHits = new RaycastHit2D[20];
    public string damageId = "Charm_BurnExplosion";
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnKillUnit += new System.Action<UnitAvatar, DamageInstance>(this.CreateExplosion);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnKillUnit -= new System.Action<UnitAvatar, DamageInstance>(this.CreateExplosion);
    }

    private void CreateExplosion(UnitAvatar avatar, DamageInstance instance)
    {
        if (NetworkAvatar.IsDead) return;
        var hasBurn = false;
        foreach (var debuff in avatar.Debuffs)
        {
            // Only a BURN debuff whose attacker is this charm's owner counts, and null entries are
            // skipped.
            if (debuff && debuff.ID.Equals("BURN") && debuff.NetworkAttacker == NetworkAvatar)
            {
                hasBurn = true;
                break;
            }
        }
        if (hasBurn)
        {
            Vector2 position = avatar.transform.position;
            // A zero direction and zero distance turn the cast into an overlap test of a circle of
            // explodeRadius centred on the victim.
            var count = Physics2D.CircleCastNonAlloc(position, explodeRadius, Vector2.zero, allocatedHits, 0f, CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < count; i++)
            {
                var hitbox = allocatedHits[i].transform.GetComponent<Hitbox>();
                if (hitbox)
                {
                    CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);
                    if (combatBehaviour)
                    {
                        // Damage comes from the current level with clamping, so a level past the
                        // table uses its last entry, 25.
                        DamageInstance damageInstance = DamageInstance.GetDamage(NetworkAvatar, damageId, position, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), damageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp), EDamageType.Projectile, EDamageFromType.None);
                        damageInstance.elementalType = EDamageElementalType.Fire;
                        combatBehaviour.ApplyDamage(damageInstance);
                    }
                }
            }
            if (NetworkAvatar && NetworkAvatar.TryGetComponent<PlayerSpawner>(out var playerSpawner))
            {
                this.CreateBurnExplosionFx(avatar.transform.position, playerSpawner.currentPlayerIdx);
            }
            else
            {
                this.CreateBurnExplosionFx(avatar.transform.position, -1);
            }
        }
    }

    [ClientRpc]
    private void CreateBurnExplosionFx(Vector3 position, int playerIdx)
    {
        SpriteFx.Pool.Spawn(explosionFxPrefab, position, NetworkAvatar ? NetworkAvatar.gameObject : null);
    }
}
