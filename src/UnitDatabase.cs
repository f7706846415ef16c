using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// What units are made from: buff and debuff prefabs by ID (the prefabs registered under the
/// resource folders "Buff" and "Debuff"), the spawn entries that spawners name (their unit prefabs
/// by resource path, super armor and social names), the monster groups of each stage's battles
/// (their difficulty and phases, each phase's clear rule and units) and the boss hard-mode entries (key to the
/// status effects they apply), read from Resources/Data/Units.xml.
/// </summary>
public static class UnitDatabase
{
    private static readonly Dictionary<string, CharacterBuff> buffs = new Dictionary<string, CharacterBuff>();
    private static readonly Dictionary<string, CharacterDebuff> debuffs = new Dictionary<string, CharacterDebuff>();
    private static readonly Dictionary<string, BossHardEntity> bossHardEffects = new Dictionary<string, BossHardEntity>();
    private static readonly Dictionary<string, AvatarSpawnEntity> spawnEntities = new Dictionary<string, AvatarSpawnEntity>();
    private static readonly List<(string stage, MonsterSpawnPhases group)> spawnGroups = new List<(string, MonsterSpawnPhases)>();

    public static int Count => buffs.Count + debuffs.Count + bossHardEffects.Count + spawnEntities.Count;

    public static void Initialize()
    {
        foreach (GameObject prefab in Resources.LoadAll<GameObject>("Buff"))
        {
            if (prefab.TryGetComponent(out CharacterBuff buff))
                buffs[buff.ID] = buff;
        }
        foreach (GameObject prefab in Resources.LoadAll<GameObject>("Debuff"))
        {
            if (prefab.TryGetComponent(out CharacterDebuff debuff))
                debuffs[debuff.ID] = debuff;
        }
        foreach (XElement e in DatabaseFile.Load("Units").Elements("BossHard"))
        {
            BossHardEntity bossHard = ScriptableObject.CreateInstance<BossHardEntity>();
            bossHard.name = bossHard.id = (string)e.Attribute("id");
            bossHard.effects = DatabaseFile.List(e, "effects");
            bossHardEffects[bossHard.id] = bossHard;
        }
        foreach (XElement e in DatabaseFile.Load("Units").Elements("Spawn"))
        {
            AvatarSpawnEntity entity = DatabaseFile.Create<AvatarSpawnEntity>(e);
            entity.spawnTargets = DatabaseFile.List(e, "prefabs").Select(Resources.Load<GameObject>).ToArray();
            entity.superArmorPercent = (int?)e.Attribute("superArmor") ?? 0;
            entity.canHaveSocialId = (bool?)e.Attribute("socialId") ?? false;
            entity.randomNames.AddRange(DatabaseFile.List(e, "names").Select(key => new LocalizedString(key)));
            entity.randomAggressiveGreetings.AddRange(DatabaseFile.List(e, "greetings").Select(key => new LocalizedString(key)));
            spawnEntities[entity.name] = entity;
        }
        foreach (XElement e in DatabaseFile.Load("Units").Elements("Phases"))
        {
            MonsterSpawnPhases group = new MonsterSpawnPhases { difficulty = (int?)e.Attribute("difficulty") ?? 0, ambush = (bool?)e.Attribute("ambush") ?? false };
            foreach (XElement p in e.Elements("Phase"))
            {
                MonsterSpawnPhase phase = new MonsterSpawnPhase { clearType = DatabaseFile.Enum(p, "clear", SpawnPhaseClearType.CLEAR) };
                phase.spawnDatas.AddRange(p.Elements("Unit").Select(u => new MonsterSpawnData(GetSpawnEntity((string)u.Attribute("id")), (int?)u.Attribute("count") ?? 1,
                    Vector2.zero, 0f, EMonsterType.Normal) { moneyDropPercent = (int?)u.Attribute("money") ?? 0 }));
                group.phases.Add(phase);
            }
            spawnGroups.Add(((string)e.Attribute("stage"), group));
        }
    }

    public static void Destroy()
    {
        buffs.Clear();
        debuffs.Clear();
        bossHardEffects.Clear();
        spawnEntities.Clear();
        spawnGroups.Clear();
    }

    /// <summary>The monster groups of the stage's battles.</summary>
    public static List<MonsterSpawnPhases> GetSpawnPhases(string stageName)
    {
        return spawnGroups.Where(g => g.stage == stageName).Select(g => g.group).ToList();
    }

    /// <summary>The boss hard-mode entry of key, or null (no key, none of that key).</summary>
    public static BossHardEntity GetBossHardEntityByKey(string key)
    {
        return key != null && bossHardEffects.TryGetValue(key, out BossHardEntity bossHard) ? bossHard : null;
    }

    /// <summary>The spawn entry of that name, or null.</summary>
    public static AvatarSpawnEntity GetSpawnEntity(string name)
    {
        return name == null ? null : spawnEntities.GetValueOrDefault(name);
    }

    public static CharacterBuff GetBuff(string id)
    {
        return id == null ? null : buffs.GetValueOrDefault(id);
    }

    public static CharacterDebuff GetDebuff(string id)
    {
        return id == null ? null : debuffs.GetValueOrDefault(id);
    }
}
