using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;

/// <summary>
/// The root of the player prefab, which the network manager spawns for each connection; the
/// player's other components (PlayerAvatar, PlayerLocalDataStorage, ...) sit beside it. Every
/// spawned player is in MultiplayerList, in spawn order. The server gives each player the lowest
/// free index (currentPlayerIdx) and marks the host's own player (isHost). It also holds the
/// player's per-run counters: sapphires gained in the run and the item-drop bonuses granted.
/// On the owner's side it tells the server its Steam user (steamID) and connects the HUD elements
/// (IUIPlayerSettable) to the player's object while it lives, makes its PlayerAvatar the camera's
/// observer, names it after the Steam user and puts its costume on (the default one when none is
/// chosen).
/// </summary>
public class PlayerSpawner : NetworkBehaviour
{
    public static readonly List<PlayerSpawner> MultiplayerList = new List<PlayerSpawner>();

    [SyncVar] public int currentPlayerIdx = -1;
    [SyncVar] public bool isHost;
    [SyncVar] public ulong steamID;

    [Header("Run")]
    [SyncVar] public int sapphireInRun;
    [SyncVar] public int additionalAdaptiveItemDropBonus;
    /// <summary>Set while the player's screen is in a fade action (a move between floors).</summary>
    [SyncVar] public bool isActionFadeScreen;
    /// <summary>On game over, this player goes back to its own session instead of staying.</summary>
    [SyncVar] public bool gotoMySessionOnGameOver;

    [Header("Sapphire Bonus")]
    public List<string> sapphireBonusCategoryList = new List<string>();
    public int sapphireBonusValue;

    /// <summary>Ids of the charms this player has unlocked.</summary>
    public readonly SyncList<int> unlockedCharms = new SyncList<int>();

    /// <summary>The items of ids become unlocked for this player (a clear's unlocks).</summary>
    [Command]
    public void CmdUnlockNewItems(int[] ids)
    {
        foreach (int id in ids)
        {
            if (!unlockedCharms.Contains(id))
            {
                unlockedCharms.Add(id);
            }
        }
    }
    /// <summary>The fruit-skewer item-drop bonuses taken into the run when it started.</summary>
    public readonly List<GridInventory.ItemDropBonusData> consumeFruitSkewerBonus = new List<GridInventory.ItemDropBonusData>();

    public int NetworksapphireInRun
    {
        get { return sapphireInRun; }
        set { sapphireInRun = value; }
    }

    public int NetworkadditionalAdaptiveItemDropBonus
    {
        get { return additionalAdaptiveItemDropBonus; }
        set { additionalAdaptiveItemDropBonus = value; }
    }

    public PlayerLocalDataStorage LocalDataStorage
    {
        get { return GetComponent<PlayerLocalDataStorage>(); }
    }

    public PlayerAvatar PlayerAvatar
    {
        get { return GetComponent<PlayerAvatar>(); }
    }

    /// <summary>Marks on this client where another player asks the party to go.</summary>
    public GameObject multiplayPingPrefab;

    public void ClientCreateMultiplayPing(Vector3 position)
    {
        if (multiplayPingPrefab && SpriteFx.Pool != null) SpriteFx.Pool.Spawn(multiplayPingPrefab, position, gameObject);
    }

    /// <summary>At the run's start the items kept in the dimension pocket join the inventory as starting items.</summary>
    [Server]
    public void AddDimensionPocketItemsOnServer(ItemMetadata[] items)
    {
        GridInventory inventory = PlayerAvatar.Inventory;
        using (new GridInventory.Permission(inventory))
        {
            foreach (ItemMetadata item in items)
            {
                inventory.AddStartingItem(item, currentPlayerIdx);
            }
        }
    }

    /// <summary>
    /// The mid-save of this player's state in the run: HP, MP, money, level (and its rewards not yet taken), dice, sapphires earned and spent, floor, the
    /// equipped weapon and the inventory's items (instance id, entity, quantity and place, and what
    /// each charm keeps of itself), under Player{idx}_.
    /// </summary>
    public void SaveCurrentSessionData()
    {
        PlayerAvatar avatar = PlayerAvatar;
        string key = "Player" + currentPlayerIdx + "_";
        SaveManager.CurrentRun.SetFloat(key + "HP", avatar.hp);
        SaveManager.CurrentRun.SetInt(key + "MP", avatar.MP);
        SaveManager.CurrentRun.SetInt(key + "Money", avatar.money);
        SaveManager.CurrentRun.SetInt(key + "RerollDice", avatar.rerollDice);
        SaveManager.CurrentRun.SetInt(key + "SapphireInRun", sapphireInRun);
        SaveManager.CurrentRun.SetInt(key + "SapphireUseInRun", LocalDataStorage.sapphireUseInRun);
        SaveManager.CurrentRun.SetString(key + "FloorGuid", avatar.currentFloorGuid);
        if (TryGetComponent(out LevelController level))
        {
            SaveManager.CurrentRun.SetInt(key + "Level", level.currentLevel);
            SaveManager.CurrentRun.SetInt(key + "Exp", level.exp);
            SaveManager.CurrentRun.SetInt(key + "LevelUpRewards", level.levelUpQueue.Count);
        }
        WeaponSimple weapon = GetComponent<WeaponControllerSimple>().currentWeapon;
        SaveManager.CurrentRun.SetInt(key + "Weapon", weapon ? weapon.entityId : -1);
        List<NewItemOwnInstance> items = new List<NewItemOwnInstance>(avatar.Inventory.inventoryMatrix.Values);
        SaveManager.CurrentRun.SetInt(key + "ItemCount", items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            SaveManager.CurrentRun.SetInt(key + $"Item{i}_InstanceID", items[i].InstanceID);
            SaveManager.CurrentRun.SetInt(key + $"Item{i}_EntityID", items[i].EntityID);
            SaveManager.CurrentRun.SetInt(key + $"Item{i}_Quantity", items[i].Quantity);
            SaveManager.CurrentRun.SetInt(key + $"Item{i}_X", items[i].XIdx);
            SaveManager.CurrentRun.SetInt(key + $"Item{i}_Y", items[i].YIdx);
            if (items[i].Charm)
            {
                items[i].Charm.SaveItemOnServer(SaveManager.CurrentRun);
            }
        }
    }

    /// <summary>Puts back what SaveCurrentSessionData kept of this player (the weapon equipped, the items at their places); gives the floor it stood on, "" when none was saved.</summary>
    [Server]
    public string LoadCurrentSessionData()
    {
        PlayerAvatar avatar = PlayerAvatar;
        string key = "Player" + currentPlayerIdx + "_";
        avatar.money = SaveManager.CurrentRun.GetInt(key + "Money", avatar.money);
        avatar.rerollDice = SaveManager.CurrentRun.GetInt(key + "RerollDice", avatar.rerollDice);
        sapphireInRun = SaveManager.CurrentRun.GetInt(key + "SapphireInRun", sapphireInRun);
        LocalDataStorage.sapphireUseInRun = SaveManager.CurrentRun.GetInt(key + "SapphireUseInRun", LocalDataStorage.sapphireUseInRun);
        if (TryGetComponent(out LevelController level))
        {
            level.currentLevel = SaveManager.CurrentRun.GetInt(key + "Level", level.currentLevel);
            level.exp = SaveManager.CurrentRun.GetInt(key + "Exp", level.exp);
            for (int i = SaveManager.CurrentRun.GetInt(key + "LevelUpRewards", 0); i > 0; i--) level.QueueLevelUpReward();
        }
        int weaponId = SaveManager.CurrentRun.GetInt(key + "Weapon", -1);
        if (weaponId >= 0)
        {
            GetComponent<WeaponControllerSimple>().EquipWeapon(false, weaponId);
        }
        for (int i = 0; i < SaveManager.CurrentRun.GetInt(key + "ItemCount", 0); i++)
        {
            ItemMetadata item = new ItemMetadata(SaveManager.CurrentRun.GetInt(key + $"Item{i}_InstanceID", 0), SaveManager.CurrentRun.GetInt(key + $"Item{i}_EntityID", 0),
                (sbyte)SaveManager.CurrentRun.GetInt(key + $"Item{i}_Quantity", 1));
            avatar.Inventory.AddItemAtPosition(item, new ItemPosition(SaveManager.CurrentRun.GetInt(key + $"Item{i}_X", 0), SaveManager.CurrentRun.GetInt(key + $"Item{i}_Y", 0)), 0, false);
        }
        avatar.SetHp(SaveManager.CurrentRun.GetFloat(key + "HP", avatar.hp));
        avatar.mp = SaveManager.CurrentRun.GetInt(key + "MP", avatar.MP);
        return SaveManager.CurrentRun.GetString(key + "FloorGuid", "");
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        isHost = connectionToClient != null && ReferenceEquals(connectionToClient, NetworkServer.localConnection);
        int idx = 0;
        while (MultiplayerList.Exists(other => other != this && other.currentPlayerIdx == idx))
        {
            idx++;
        }
        currentPlayerIdx = idx;
        Register();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Register();
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        CmdSetSteamID(UserData.Me.id);
        PlayerAvatar avatar = PlayerAvatar;
        if (avatar)
        {
            if (GameCamera.Instance) GameCamera.Instance.Observer = avatar;
            if (CombatManager.Instance) CombatManager.Instance.CurrentPlayer = avatar;
            avatar.SetPlayerName(UserData.Me.Nickname);
            avatar.EquipCostume(avatar.currentCostume, avatar.currentCostumeSkin);
        }
        foreach (IUIPlayerSettable element in PlayerUIElements())
        {
            element.Connect(gameObject);
        }
    }

    public override void OnStopLocalPlayer()
    {
        base.OnStopLocalPlayer();
        foreach (IUIPlayerSettable element in PlayerUIElements())
        {
            element.Disconnect();
        }
    }

    static IUIPlayerSettable[] PlayerUIElements()
    {
        return UIManager.Instance ? UIManager.Instance.GetComponentsInChildren<IUIPlayerSettable>(true) : new IUIPlayerSettable[0];
    }

    [Command]
    void CmdSetSteamID(ulong id)
    {
        steamID = id;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        MultiplayerList.Remove(this);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        if (!NetworkServer.active)
        {
            MultiplayerList.Remove(this);
        }
    }

    private void OnDestroy()
    {
        MultiplayerList.Remove(this);
    }

    void Register()
    {
        if (!MultiplayerList.Contains(this))
        {
            MultiplayerList.Add(this);
        }
    }
}
