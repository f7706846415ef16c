using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// What units are made from: buff and debuff prefabs by ID (the prefabs registered under the
/// resource folders "Buff" and "Debuff") and the boss hard-mode entries (key to the status effects
/// they apply), read from Resources/Data/Units.xml.
/// </summary>
public static class UnitDatabase
{
    private static readonly Dictionary<string, CharacterBuff> buffs = new Dictionary<string, CharacterBuff>();
    private static readonly Dictionary<string, CharacterDebuff> debuffs = new Dictionary<string, CharacterDebuff>();
    private static readonly Dictionary<string, string[]> bossHardEffects = new Dictionary<string, string[]>();

    public static int Count => buffs.Count + debuffs.Count + bossHardEffects.Count;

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
            bossHardEffects[(string)e.Attribute("id")] = DatabaseFile.List(e, "effects");
        }
    }

    public static void Destroy()
    {
        buffs.Clear();
        debuffs.Clear();
        bossHardEffects.Clear();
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
