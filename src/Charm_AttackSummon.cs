/*
 * Turns the owner's hits into summons. Every basic or dash hit dealt by a UnitAvatar adds its
 * damage to a running total, and each time the total reaches the level's threshold it resets and
 * earns one bone. Three bones are spent to raise an allied skeleton that follows the owner. The
 * damage total and bone count are SyncVars, mirrored by spawned bone objects and by the HUD fill
 * and value, which the enable, hit and disable paths keep in step through SyncBoneObj.
 */
using System.Collections.Generic;
using Heathen.Steamworks;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_AttackSummon : Charm_Basic
{
    public GameObject castFxPrefab;
    public GameObject raiseFxPrefab;

    /// <summary>
    /// Damage needed per bone, indexed by level index; reads are clamped, so an index past the end
    /// uses the last entry.
    /// </summary>
    public int[] damageCutByLevel = new int[]
    {
        400,
        300,
        200,
        100
    };

    public GameObject skeletonPrefab;

    /// <summary>
    /// Running damage since the last bone. It is set to zero when a bone is earned, so overshoot is
    /// dropped: with a threshold of 400, hits of 250 then 200 give 450, earn a bone and leave 0,
    /// not 50.
    /// </summary>
    [SyncVar]
    public float damage;

    /// <summary>
    /// Bones held. It stays between 0 and 2 between hits, because reaching 3 spends them at once.
    /// </summary>
    [SyncVar]
    public sbyte bones;

    public AttackSummonBone bonePrefab;

    /// <summary>
    /// Skeletons raised by this charm that are still alive; HandleUnitDie removes the dead ones.
    /// </summary>
    private List<UnitAvatar> summoned = new List<UnitAvatar>();

    /// <summary>
    /// Spawned bone objects, one per held bone, oldest first; SyncBoneObj is the only code that
    /// changes it.
    /// </summary>
    private readonly SyncList<AttackSummonBone> boneObjects = new SyncList<AttackSummonBone>();

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string text;
        if (!showAllLevel)
        {
            text = damageCutByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            // With every level shown, the text is the first entry and the entry at maxLevel
            // (clamped), joined by an arrow.
            text = damageCutByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + damageCutByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[1]
        {
            new KeywordValue("DAMAGE", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if ((bool)WeaponController)
        {
            WeaponController.OnBasicAttack += HandleBasicAttack;
            WeaponController.OnDashAttack += HandleDashAttack;
        }
        // The HUD fill drains as bones grow: 1 - bones/3 gives 1 at zero bones and about 0.33 at
        // two.
        NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 1f - (float)(int)bones / 3f);
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), ((int)damage).ToString());
        // Respawns bone objects for bones kept while disabled, since the count itself survives
        // OnDisabledEffect.
        SyncBoneObj(bones);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if ((bool)WeaponController)
        {
            WeaponController.OnBasicAttack -= HandleBasicAttack;
            WeaponController.OnDashAttack -= HandleDashAttack;
        }
        // Removes every bone object but leaves the bones count, so a later enable restores them.
        SyncBoneObj(0);
    }

    /// <summary>
    /// Ignores hits whose source is not a UnitAvatar. HandleDashAttack repeats the same steps for
    /// dash attacks, so both kinds feed one total.
    /// </summary>
    private void HandleBasicAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (arg1 is UnitAvatar)
        {
            damage = damage + arg2.damage;
            // The threshold is read for the current level on each hit, so a level change applies
            // to damage already stored.
            if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
            {
                damage = 0f;
                bones = (sbyte)(bones + 1);
                if (bones >= 3)
                {
                    // Bones rise by one at a time, so this always lands on 0 and a summon fires
                    // once per third bone.
                    bones = (sbyte)(bones - 3);
                    Summon();
                }
                NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 1f - (float)(int)bones / 3f);
                SyncBoneObj(bones);
            }
            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), ((int)damage).ToString());
        }
    }

    private void HandleDashAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (arg1 is UnitAvatar)
        {
            damage = damage + arg2.damage;
            if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
            {
                damage = 0f;
                bones = (sbyte)(bones + 1);
                if (bones >= 3)
                {
                    bones = (sbyte)(bones - 3);
                    Summon();
                }
                NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 1f - (float)(int)bones / 3f);
                SyncBoneObj(bones);
            }
            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), ((int)damage).ToString());
        }
    }

    private void Summon()
    {
        NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
        // The skeleton and its raise effect appear at a random point within one unit of the owner.
        Vector3 spawnPosition = NetworkAvatar.transform.position + (Vector3)Random.insideUnitCircle;
        SpriteFx.Pool.Spawn(raiseFxPrefab, spawnPosition);
        GameObject skeletonObject = Object.Instantiate(skeletonPrefab, spawnPosition, Quaternion.identity);
        UnitAvatar skeleton = skeletonObject.GetComponent<UnitAvatar>();
        // Faction and leader are set before NetworkServer.Spawn, so the skeleton is spawned
        // already allied to the owner.
        skeleton.ChangeFaction(NetworkAvatar.faction);
        skeleton.SetLeader(NetworkAvatar, isRecoverHealth: true);
        skeletonObject.AddComponent<UnitAddon_CorpseRemover>();
        NetworkServer.Spawn(skeletonObject);
        skeleton.OnDie += HandleUnitDie;
        summoned.Add(skeleton);
    }

    /// <summary>
    /// Runs on any summon's death and sweeps the whole list, dropping every dead skeleton and
    /// clearing its leader. Walking backwards lets RemoveAt run without skipping entries.
    /// </summary>
    private void HandleUnitDie(DamageInstance damageInstance)
    {
        for (int i = summoned.Count - 1; i >= 0; i--)
        {
            if (summoned[i].IsDead)
            {
                summoned[i].SetLeader(null, isRecoverHealth: true);
                summoned.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Brings the number of bone objects to the given value. Missing bones are spawned 2 to 4 units
    /// from the owner in a random direction, and surplus ones are destroyed from the front of the
    /// list.
    /// </summary>
    private void SyncBoneObj(int bones)
    {
        if (bones > boneObjects.Count)
        {
            for (int i = boneObjects.Count; i < bones; i++)
            {
                AttackSummonBone attackSummonBone = Object.Instantiate(bonePrefab, NetworkAvatar.transform.position + (Vector3)Random.insideUnitCircle.normalized * Random.Range(2f, 4f), Quaternion.identity);
                NetworkServer.Spawn(attackSummonBone.gameObject);
                attackSummonBone.parent = NetworkAvatar;
                boneObjects.Add(attackSummonBone);
            }
        }
        else if (bones < boneObjects.Count)
        {
            for (int i = boneObjects.Count; i > bones; i--)
            {
                NetworkServer.Destroy(boneObjects[0].gameObject);
                boneObjects.RemoveAt(0);
            }
        }
        // Every remaining bone gets a 1-based r in list order, so removing from the front
        // renumbers the rest.
        for (int j = 0; j < boneObjects.Count; j++)
        {
            boneObjects[j].r = j + 1;
        }
    }
}
