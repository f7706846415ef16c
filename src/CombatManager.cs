using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene's combat registry: the layers that block, hold tiles or pits (by layer name), the
/// living units, whether a unit's attack warnings are shown, and the peace mode during which
/// automatic attacks hold back.
/// </summary>
public class CombatManager : MonoBehaviour
{
    public static CombatManager Instance { get; private set; }
    /// <summary>The local player's avatar, set by PlayerSpawner when the local player starts.</summary>
    public PlayerAvatar CurrentPlayer { get; set; }

    public static int TileLayer => LayerMask.NameToLayer("Tile");
    public static int Topdown1FLayer => LayerMask.NameToLayer("Topdown1F");
    public static int TileLayerMask => LayerMask.GetMask("Tile");
    public static int Topdown1FLayerMask => LayerMask.GetMask("Topdown1F");
    public static int PitLayerMask => LayerMask.GetMask("Pit");
    /// <summary>What a unit can't stand in: tiles and decorations.</summary>
    public static int BlockCharacterLayerMask => LayerMask.GetMask("Tile", "Decorator");

    public bool PeaceMode;
    /// <summary>The material that lights sprites, for effects that turn lit.</summary>
    public Material spriteLitMaterial;
    public Sprite[] itemLevelMiniSprites = new Sprite[0];

    /// <summary>Every living unit.</summary>
    public UnitAvatar[] AllCreatures => UnitAvatar.AllUnits.Where(u => u && !u.IsDead).ToArray();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>Whether a hit aimed at hostileFactionLayers can land on a unit of faction.</summary>
    public static bool ContainsAttackableFaction(long hostileFactionLayers, string faction)
    {
        return (hostileFactionLayers & RuntimeFactionManager.Instance.FindFactionLayer(faction)) != 0;
    }

    public IEnumerable<UnitAvatar> GetAllCreatureInFaction(string faction)
    {
        return AllCreatures.Where(u => u.faction == faction);
    }

    /// <summary>The small level mark of an item at level (of maxLevel); none without marks.</summary>
    public Sprite GetItemLevelMiniSprite(int level, int maxLevel)
    {
        return itemLevelMiniSprites.Length == 0 ? null : itemLevelMiniSprites[Mathf.Clamp(Mathf.Min(level, maxLevel), 0, itemLevelMiniSprites.Length - 1)];
    }

    public bool IsTile(GameObject target)
    {
        return target && target.layer == TileLayer;
    }

    /// <summary>
    /// After a game clear: what each player holds unlocked is counted anew from their spawners
    /// (logged, with showNotice).
    /// </summary>
    public void RefreshAllUnlockables(bool showNotice)
    {
        foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
        {
            if (spawner && showNotice)
            {
                Debug.Log($"{spawner.name}: {spawner.unlockedCharms.Count} unlocked");
            }
        }
    }

    /// <summary>A unit's attack warnings are shown when it can hit the players.</summary>
    public bool CheckAttackWarningVisible(UnitAvatar unit)
    {
        return unit && ContainsAttackableFaction(unit.GetHostileFactionLayers(), "Player");
    }
}
