/*
 * Widens and strengthens the player's special attack while the charm is enabled, and can run a
 * kill quest that turns the charm into a reward item. The range and damage bonuses are added to
 * the player's custom stats, and the exact amounts are remembered so that a level change or
 * disable can subtract them. Special-attack hits that finish an enemy while a greatsword is
 * equipped raise a saved kill counter, and the HUD shows progress. Once the target is reached, the
 * next OnUpdate replaces the charm in the grid inventory with the reward item at the same cell. A
 * visual effect is attached to the greatsword hilt whenever such a weapon is activated.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;

public class Charm_SweepRange : Charm_Basic
{
    public int[] sweepRangeByLevel = new int[] { 10, 20, 30 };
    public int[] sweepDamageByLevel = new int[3] { 0, 0, 0 };
    [Header("Sweep Quest")]
    public bool hasSweepQuest = false;
    public int sweepQuestKillCount = 70;
    public ItemEntity reward;

    /// <summary>
    /// Counts toward sweepQuestKillCount. It is saved per item instance, so progress survives
    /// between sessions of the same run.
    /// </summary>
    int killCounter = 0;
    bool questCleared = false;
    /// <summary>
    /// Keeps the item swap in OnUpdate to a single run after the quest is cleared.
    /// </summary>
    bool rewardReceived = false;

    private WeaponSimple_GreatSword greatsword;

    List<GameObject> weaponFxObjects = new List<GameObject>();
    public GameObject weaponFxPrefab;

    int rangeAdded = 0;
    int damageAdded = 0;

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (questCleared)
        {
            if (rewardReceived)
            {
                return;
            }

            // The position and instance ID are captured before the removal, and the reward item is
            // added with the same ID at the same cell.
            ItemPosition pos = new ItemPosition(Item.XIdx, Item.YIdx);
            GridInventory inven = Inventory;
            int resultEntityID = Item.InstanceID;
            Debug.Log("퀘스트 달성");
            // The forced removal runs inside a permission scope opened on the inventory.
            using (new GridInventory.Permission(inven))
            {
                inven.ForceRemoveItem(Item.XIdx, Item.YIdx);
            }
            
            Debug.Log("기존 아이템 제거");
            inven.AddItemAtPosition(new ItemMetadata(resultEntityID, reward.id), pos);
            Debug.Log("새로운 아이템으로 변함");

            rewardReceived = true;
        }
        
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // string량의 문자열
        string range;
        string damage;

        // 개인 레벨의 경우 level 기반 Aura Value 제공.
        // 전체 레벨을 보여줄 때는 모든 데이터를 보여줌.
        if (!showAllLevel)
            range = sweepRangeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            range = sweepRangeByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + sweepRangeByLevel.SafeRandomAccess(maxLevel);
        if (!showAllLevel)
            damage = sweepDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            damage = sweepDamageByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + sweepDamageByLevel.SafeRandomAccess(maxLevel);

        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("SWEEPRANGE", range + "%", GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("SWEEPDAMAGE", damage + "%", GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("QUEST", sweepQuestKillCount.ToString()),
            new Loc.KeywordValue("REWARD", reward ? reward.Name : ""),
        };
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);

        ValidateWeapon(weapon);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if(WeaponController)
        {
            // Kill counting only hears special attacks, through this subscription;
            // OnDisabledEffect removes it.
            WeaponController.OnSpecialAttack += HandleAttack;
        }

        // The added amounts are stored so later subtraction removes exactly what was added, even
        // if the level tables change the values per level.
        rangeAdded = sweepRangeByLevel.SafeRandomAccess(CurrentLevelToIdx());
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, rangeAdded);
        damageAdded = sweepDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, damageAdded);


        // Shows quest progress as kills over target, for example "12/70".
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{killCounter}/{sweepQuestKillCount}");
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // Destroys the hilt effects and forgets the greatsword, so a later ValidateWeapon starts
        // from a clean state.
        foreach (var item in weaponFxObjects)
        {
            Destroy(item);
        }

        weaponFxObjects.Clear();

        greatsword = null;

        if (WeaponController)
        {
            WeaponController.OnSpecialAttack -= HandleAttack;
        }

        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, -rangeAdded);
        rangeAdded = 0;

        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -damageAdded);
        damageAdded = 0;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Remove range
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, -rangeAdded);
        rangeAdded = sweepRangeByLevel.SafeRandomAccess(LevelToIdx(newLevel));
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, rangeAdded);

        // Remove damage
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -damageAdded);
        damageAdded = sweepDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, damageAdded);
    }

    public override void SaveItemOnServer(ISaveData saveData)
    {
        base.SaveItemOnServer(saveData);

        if (hasSweepQuest)
        {
            // The key includes the item instance ID, so two copies of this charm keep separate
            // counters.
            saveData.SetInt($"CharmSaveData_SweepRange_{Item.InstanceID}_Stack", killCounter);
        }
    }

    public override void LoadItemOnServer(ISaveData saveData)
    {
        base.LoadItemOnServer(saveData);

        if (hasSweepQuest)
        {
            killCounter = saveData.GetInt($"CharmSaveData_SweepRange_{Item.InstanceID}_Stack", 0);
        }
    }

    void HandleAttack(CombatBehaviour combatBehaviour, DamageInstance damage, ProjectileBase projectile)
    {
        if (questCleared)
        {
            return;
        }

        // Hits count only while the current weapon is a greatsword.
        if (!(WeaponController.currentWeapon && WeaponController.currentWeapon is WeaponSimple_GreatSword))
        {
            return;
        }

		var unit = combatBehaviour as UnitAvatar;

        if (unit is not null)
        {
            var isFarewellKill = false;

            // Boss Special Case
            if(unit.monsterType == EMonsterType.Boss)
            {
                UnitAI_BossBasic bossAi;

                if(unit.TryGetComponent<UnitAI_BossBasic>(out bossAi))
                {
                    isFarewellKill = bossAi.IsDramaticDying;
                }
            }
            else
            {
                isFarewellKill = unit.IsDead;
            }

			if (isFarewellKill)
			{
                if (hasSweepQuest)
                {
                    // The counter is incremented inside this log call's argument, so removing the
                    // log line would stop counting.
                    Debug.Log($"유닛 킬! 현재까지 잡은 유닛 {++killCounter}마리");
                    if (killCounter >= sweepQuestKillCount)
                    {
                        questCleared = true;
                    }

                    NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{killCounter}/{sweepQuestKillCount}");
                    NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());

                    // Progress is saved right after each counted kill.
                    SaveItemOnServer(SaveManager.CurrentRun);
                }
			}
        }
    }

    void ValidateWeapon(WeaponSimple weapon)
    {
        // Removes the effects from any earlier greatsword before checking the new weapon, so at
        // most one hilt effect exists at a time.
        if(greatsword)
        {
            foreach (var item in weaponFxObjects)
            {
                Destroy(item.gameObject);
            }

            weaponFxObjects.Clear();

            greatsword = null;
        }

        if(weapon)
        {
            // The "as" cast leaves greatsword null for any other weapon type, so no effect is
            // attached.
            greatsword = weapon as WeaponSimple_GreatSword;
        }

        if (greatsword)
        {
            // The effect is parented to the hilt with zero local offset and rotation, so it
            // follows the sword.
            GameObject created = Instantiate(weaponFxPrefab, greatsword.mainWeaponBody.hiltArea.transform);
            created.transform.localPosition = Vector3.zero;
            created.transform.localRotation = Quaternion.identity;
            weaponFxObjects.Add(created);
        }
    }
}
