using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// The component of a floor prefab: the floor's threat, reward event and whether it has an
/// exploration area, which stages read when they lay out a map. DungeonManager instantiates it for
/// a FloorData, Connects the data and then requests the generation, which names the floor, gives
/// its props their random ids from the floor's seed, spawns the props that have a network identity
/// of their own, gives its battle zones their monster groups and the stage's enemy bonuses, has
/// its reward spawners place the reward of its event (the node's, which Connect takes over),
/// opens its hidden rooms (a hidden rift of the
/// main area linked to one inside the room, for each hidden room the data gives) and marks it
/// generated (GenerateSuccess) so that travelling players can be put at its spawn points.
/// Every live floor is listed in FloorGenerators.
/// </summary>
public class FloorGenerator : NetworkBehaviour
{
    public static readonly List<FloorGenerator> FloorGenerators = new List<FloorGenerator>();

    public EFloorThreatType floorThreatType;
    public EFloorMainEventType floorMainEventType;
    public bool isSafeFloor;
    /// <summary>
    /// The floor has an exploration area, where hidden rooms, a merchant or travelers can be placed.
    /// </summary>
    public bool ExplorationActivated;

    [SyncVar] public string guid = "";
    [SyncVar] public int seed;
    [SyncVar(hook = nameof(HookRequestGeneration))] public bool requestGeneration;
    /// <summary>Whether the floor's quest objective is met; till then its quest-board exit stays shut.</summary>
    [SyncVar] public bool isQuestObjectiveCompleted;
    /// <summary>
    /// Objects spawned for this floor (NPCs, items); they are destroyed with it.
    /// </summary>
    public readonly List<GameObject> floorRelatedNetworkObjects = new List<GameObject>();

    /// <summary>
    /// The floor's data, set by Connect on the server.
    /// </summary>
    public FloorData DataOnServer { get; private set; }
    public bool GenerateSuccess { get; private set; }
    /// <summary>The quest-board event of the floor ("" for none) and whether its anvil is the first reward.</summary>
    public string questBoardEventId => DataOnServer != null ? DataOnServer.questBoardEventId : "";
    public bool isAnvilFirstReward => DataOnServer != null && DataOnServer.isAnvilFirstReward;

    private int clearedBattles;
    private int itemBoxRoll;
    private int pocketRoll;

    public bool NetworkrequestGeneration
    {
        get { return requestGeneration; }
        set
        {
            bool old = requestGeneration;
            requestGeneration = value;
            if (old != value) HookRequestGeneration(old, value);
        }
    }

    private void Awake()
    {
        FloorGenerators.Add(this);
    }

    private void OnDestroy()
    {
        FloorGenerators.Remove(this);
    }

    /// <summary>
    /// Binds the floor to its data. itemBoxRoll and pocketRoll (1 or 0) are kept: whether the floor
    /// gets an item box and a pocket-dimension rift (no such prefab is placed here yet).
    /// </summary>
    [Server]
    public void Connect(FloorData data, int seed, int itemBoxRoll, int pocketRoll)
    {
        DataOnServer = data;
        guid = data.guid;
        floorMainEventType = data.mainEventType;
        this.seed = seed;
        this.itemBoxRoll = itemBoxRoll;
        this.pocketRoll = pocketRoll;
    }

    void HookRequestGeneration(bool oldValue, bool newValue)
    {
        if (!newValue || GenerateSuccess)
        {
            return;
        }
        if (DataOnServer != null)
        {
            name = $"{DataOnServer.name} ({guid})";
            System.Random rand = new System.Random(seed);
            foreach (IRandomID prop in GetComponentsInChildren<IRandomID>(true))
            {
                prop.SetRandomID(rand.Next());
            }
            foreach (NetworkIdentity prop in GetComponentsInChildren<NetworkIdentity>(true))
            {
                if (prop.gameObject != gameObject)
                {
                    NetworkServer.Spawn(prop.gameObject);
                }
            }
            StageEntity stage = DungeonManager.Instance.FindStage(DataOnServer.stageName);
            foreach (BattleZone zone in GetComponentsInChildren<BattleZone>(true))
            {
                zone.SetSpawnData(this, PickSpawnPhases(zone.phaseCount, rand), DataOnServer.disturbance, 0, stage ? stage.additionalHP : 0,
                    stage ? stage.additionalATK : 0, stage ? stage.additionalDEF + DungeonManager.Instance.GetHardModeDefense(stage.name) : 0);
            }
            foreach (NodeBasedRewardSpawner reward in GetComponentsInChildren<NodeBasedRewardSpawner>(true))
            {
                reward.SpawnReward(this, rand);
            }
            BreakableProp_HiddenPortal[] rifts = GetComponentsInChildren<BreakableProp_HiddenPortal>(true);
            BreakableProp_HiddenPortal[] origins = System.Array.FindAll(rifts, rift => rift.PassageDir == HiddenPortalSide.FromOriginToTarget);
            BreakableProp_HiddenPortal[] rooms = System.Array.FindAll(rifts, rift => rift.PassageDir == HiddenPortalSide.FromTargetToOrigin);
            for (int i = 0; i < DataOnServer.hiddenRoomCount && i < origins.Length && i < rooms.Length; i++)
            {
                origins[i].Connect(rooms[i], DungeonManager.Instance.FoundHiddenRoom);
                rooms[i].Connect(origins[i]);
            }
        }
        GenerateSuccess = true;
    }

    /// <summary>
    /// Monster groups of the stage for this floor's battle, drawn with rand until they hold at
    /// least phaseCount phases: the groups of the floor's difficulty (one more with the
    /// DIFFICULTY_UP disturbance), else of the highest difficulty below it.
    /// </summary>
    private List<MonsterSpawnPhases> PickSpawnPhases(int phaseCount, System.Random rand)
    {
        List<MonsterSpawnPhases> groups = UnitDatabase.GetSpawnPhases(DataOnServer.stageName);
        int difficulty = DataOnServer.difficulty + (DataOnServer.disturbance == "DIFFICULTY_UP" ? 1 : 0);
        int nearest = groups.Where(g => g.difficulty <= difficulty).Select(g => g.difficulty).DefaultIfEmpty(-1).Max();
        groups = groups.Where(g => g.difficulty == nearest).ToList();
        List<MonsterSpawnPhases> picked = new List<MonsterSpawnPhases>();
        while (groups.Count > 0 && picked.Sum(g => g.phases.Count) < phaseCount)
        {
            picked.Add(groups.GetRandom(rand));
        }
        return picked;
    }

    /// <summary>
    /// The spawn point of that name on this floor, or null.
    /// </summary>
    public AreaSpawnPointProp FindSpawnPoint(string spawnPointName)
    {
        foreach (AreaSpawnPointProp point in GetComponentsInChildren<AreaSpawnPointProp>(true))
        {
            if (point.name == spawnPointName)
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// A battle of this floor was cleared: once every battle zone and enemy spawner of the floor
    /// is, the floor's quest objective is met (a grassland town's event is cleared).
    /// </summary>
    public void AddQuestObjectiveProgress_BattleZoneClear()
    {
        clearedBattles++;
        if (clearedBattles >= GetComponentsInChildren<BattleZone>(true).Length + GetComponentsInChildren<EnemySpawner>(true).Length)
        {
            isQuestObjectiveCompleted = true;
            if (questBoardEventId != "" && DungeonManager.Instance.FindStage(DataOnServer.stageName) is StageEntity_GrasslandTown town)
            {
                town.ClearEvent(DungeonManager.Instance, DataOnServer);
            }
        }
    }
}
