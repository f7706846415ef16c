using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The part of the player that comes from the owner's own save and is synced to everyone: the
/// sapphire count, the starting weapon, the main-quest progress and the story chapter. The owning
/// client loads them from SaveManager.Current when its player starts. It also holds the owner's
/// movement input and running state, which the avatar reads, and the owner's choices when a run
/// ends (readyToLeave, goToEachOtherSessionOnGameOver_Local).
/// </summary>
public class PlayerLocalDataStorage : NetworkBehaviour
{
    [Header("Save")]
    [SyncVar] public int sapphire;
    [SyncVar] public int defaultWeapon;
    [SyncVar] public int mainQuestProgress;
    /// <summary>The level-1 potions a run starts with, from the owner's save (StartingPotionCount).</summary>
    [SyncVar] public int lv1PotionCount;
    [SyncVar(hook = nameof(HookChapterChanged))] public int chapter;
    public event Action<int> OnChapterChangedClientside;

    /// <summary>Sapphires spent in the current run; paid from the saved count when the run is settled (TargetSettleSapphire).</summary>
    public int sapphireUseInRun;
    public int adaptiveItemDropBonus;
    /// <summary>The items the owner keeps in the dimension pocket, which join the inventory when a run starts.</summary>
    public readonly List<ItemMetadata> dimensionPocketItem = new List<ItemMetadata>();
    /// <summary>The fruit-skewer item-drop bonuses the owner picked for the next run.</summary>
    public readonly List<GridInventory.ItemDropBonusData> fruitSkewerBonus = new List<GridInventory.ItemDropBonusData>();

    [Header("Input")]
    [SyncVar] public Vector2 currentInput;
    [SyncVar] public bool isInputReceived;
    [SyncVar] public bool isRunning;
    public Vector3 runningVelocity;
    /// <summary>Time moved so far towards starting a run; running begins when it is long enough.</summary>
    public float runningCountdown;

    [Header("Leave")]
    [SyncVar] public bool readyToLeave;
    public bool goToEachOtherSessionOnGameOver_Local;

    public int Networksapphire
    {
        get { return sapphire; }
        set { sapphire = value; }
    }

    public int NetworkdefaultWeapon
    {
        get { return defaultWeapon; }
        set { defaultWeapon = value; }
    }

    public int Networkchapter
    {
        get { return chapter; }
        set
        {
            int old = chapter;
            chapter = value;
            if (old != value) HookChapterChanged(old, value);
        }
    }

    void HookChapterChanged(int oldValue, int newValue)
    {
        OnChapterChangedClientside?.Invoke(newValue);
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        if (SaveManager.Current == null) return;
        List<PlayerAvatar.PassiveStatSaveData> passives = new List<PlayerAvatar.PassiveStatSaveData>();
        foreach (PassiveEntity passive in PassiveDatabase.GetAll())
        {
            passives.Add(new PlayerAvatar.PassiveStatSaveData { id = passive.id, point = SaveManager.Current.GetInt("PassivePoint_" + passive.id, 0) });
        }
        foreach (string reward in SaveManager.Current.GetString("HardModeReceivedReward", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            GetComponent<PlayerAvatar>().CmdReceiveHardModeReward(reward);
        }
        // The first race's players get their first weapon in town; past it, an unsaved starting weapon
        // is weapon 0, as the saved-weapon cut-scene and node read it.
        int defaultWeapon = SaveManager.CurrentRun.GetInt("CurrentGame", 0) > 0 ? 0 : -1;
        CmdLoad(SaveManager.Current.GetInt("Sapphire", 0), SaveManager.Current.GetInt("StartingWeaponID", defaultWeapon), CalculateMainQuestProgress(SaveManager.Current), passives.ToArray());
    }

    /// <summary>
    /// Takes the owner's saved state: sapphires, starting weapon, quest progress and talents. A run
    /// not started yet begins with the saved starting weapon, when one was saved.
    /// </summary>
    [Command]
    void CmdLoad(int savedSapphire, int weaponID, int progress, PlayerAvatar.PassiveStatSaveData[] passives)
    {
        Networksapphire = savedSapphire;
        NetworkdefaultWeapon = weaponID;
        mainQuestProgress = progress;
        GetComponent<PlayerAvatar>().LoadPassiveStatOnServer(passives);
        if (WeaponDatabase.FindWeaponById(weaponID) != null && DungeonManager.Instance && !DungeonManager.Instance.isRunStarted)
        {
            GetComponent<WeaponControllerSimple>().EquipWeapon(false, weaponID);
        }
    }

    /// <summary>The run ends: the owner's saved sapphires gain what the run earned less what it spent.</summary>
    [TargetRpc]
    public void TargetSettleSapphire(NetworkConnectionToClient conn)
    {
        if (SaveManager.Current == null) return;
        SaveManager.Current.SetInt("Sapphire", GetSapphire());
        SaveManager.Save();
    }

    /// <summary>
    /// Keeps items in the dimension pocket: the owner's profile stores them (DimensionPocketCount and
    /// DimensionPocket{i}_InstanceID/_EntityID/_Quantity) and the server's list takes them.
    /// </summary>
    public void SetDimensionPocket(List<ItemMetadata> items)
    {
        SaveManager.Current.SetInt("DimensionPocketCount", items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            SaveManager.Current.SetInt(string.Format("DimensionPocket{0}_InstanceID", i), items[i].instanceID);
            SaveManager.Current.SetInt(string.Format("DimensionPocket{0}_EntityID", i), items[i].entityID);
            SaveManager.Current.SetInt(string.Format("DimensionPocket{0}_Quantity", i), items[i].quantity);
        }
        SaveManager.Save();
        CmdSetDimensionPocket(items.ToArray());
    }

    [Command]
    void CmdSetDimensionPocket(ItemMetadata[] items)
    {
        dimensionPocketItem.Clear();
        dimensionPocketItem.AddRange(items);
    }

    /// <summary>The sapphires the player can spend now: saved, plus gained in the run, minus spent in it.</summary>
    public int GetSapphire()
    {
        PlayerSpawner spawner = GetComponent<PlayerSpawner>();
        return sapphire + (spawner ? spawner.sapphireInRun : 0) - sapphireUseInRun;
    }

    /// <summary>The owner's movement input, carried to the server.</summary>
    public void SetInput(Vector2 input, bool received)
    {
        if (input != currentInput || received != isInputReceived) CmdSetInput(input, received);
    }

    [Command]
    void CmdSetInput(Vector2 input, bool received)
    {
        currentInput = input;
        isInputReceived = received;
    }

    /// <summary>The owner chose to leave the ended run.</summary>
    [Command]
    public void CmdSetReadyToLeave()
    {
        readyToLeave = true;
    }

    public void StopRun(bool keepVelocity)
    {
        isRunning = false;
        if (!keepVelocity) runningVelocity = Vector3.zero;
    }

    public void StopRunningCountdown()
    {
        runningCountdown = 0f;
    }

    /// <summary>Recomputes the main-quest progress from the owner's save and syncs it.</summary>
    public void UpdateMainQuestProgress()
    {
        if (isOwned && SaveManager.Current != null)
        {
            CmdSetMainQuestProgress(CalculateMainQuestProgress(SaveManager.Current));
        }
    }

    [Command]
    void CmdSetMainQuestProgress(int progress)
    {
        mainQuestProgress = progress;
    }

    /// <summary>Reads the owner's starting potion count from its save again and syncs it.</summary>
    public void UpdateLv1PotionCount()
    {
        if (isOwned && SaveManager.Current != null)
        {
            CmdSetLv1PotionCount(SaveManager.Current.GetInt("StartingPotionCount", 0));
        }
    }

    [Command]
    void CmdSetLv1PotionCount(int count)
    {
        lv1PotionCount = count;
    }

    public void ChangeChapter(int chapter)
    {
        CmdChangeChapter(chapter);
    }

    [Command]
    void CmdChangeChapter(int chapter)
    {
        Networkchapter = chapter;
    }

    /// <summary>The main-quest nodes the owner's save is on.</summary>
    public List<MainQuestNodeEntity> GetCurrentMainQuestNode()
    {
        return QuestDatabase.GetCurrentMainQuestNode(SaveManager.Current);
    }

    static int CalculateMainQuestProgress(SaveData save)
    {
        // myChapter counts the hero meetings in the deep cave (1, 3, 5), each one more once the tree was told.
        int myChapter = 0;
        for (int meet = 3; meet >= 1 && myChapter == 0; meet--)
        {
            if (save.GetBool("DestinySwitch_DeepCave_Hero_Meet_" + meet))
            {
                myChapter = meet * 2 - (save.GetBool("DestinySwitch_DeepCave_Hero_Meet_" + meet + "_TreeTalk") ? 0 : 1);
            }
        }
        return CalculateMainQuestProgress(save.GetBool("DestinySwitch_PrologueClear"), save.GetBool("DestinySwitch_Chapter2Clear"),
            save.GetBool("DestinySwitch_Chapter1Clear"), save.GetBool("DestinySwitch_Chapter2Complete"),
            save.GetBool("DestinySwitch_Chapter1Complete"), save.GetBool("DestinySwitch_Chapter3Begin"), myChapter);
    }

    /// <summary>
    /// The story as one number: 0 before the prologue is cleared, 1 after it, 2 when chapter 1 is
    /// cleared and 3 when it is completed in town, 4 and 5 the same for chapter 2, then 5 plus
    /// myChapter from chapter 3 on (up to 11). Even values from 2 to 10 mean a cleared step still
    /// to be completed in town.
    /// </summary>
    public static int CalculateMainQuestProgress(bool prologueClear, bool chapter2Clear, bool chapter1Clear, bool chapter2Complete, bool chapter1Complete, bool chapter3Begin, int myChapter)
    {
        if (chapter3Begin) return 5 + Mathf.Clamp(myChapter, 0, 6);
        if (chapter2Complete) return 5;
        if (chapter2Clear) return 4;
        if (chapter1Complete) return 3;
        if (chapter1Clear) return 2;
        return prologueClear ? 1 : 0;
    }
}
