/*
 * Runs the shared state of a dungeon run over Mirror networking. On the server it builds or
 * restores the stage list and generated floors from the current run save, queues each player's
 * floor move, and finishes that move in Update once the target floor has generated, then destroys
 * floors that no player occupies or awaits. It also keeps synced tables that clients read: dungeon
 * environment, constants, hard-mode settings and per-item stats. Every peer ticks flame-ground
 * areas for visuals, and the server applies their damage. LoadDungeon must run on the server
 * before stages are loaded or floors are moved, because it seeds the random generators and fills
 * the floor tables those paths read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public partial class DungeonManager : NetworkBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened manager is the one other code reaches
    /// through this property.
    /// </summary>
    public static DungeonManager Instance { get; private set; } = null;

    [Header("Time In World")]
    [SyncVar(hook = nameof(HandleTimeInWorld))] public float timeInWorld = .5f;
    private string bossGenerateParameter = "";
    /// <summary>
    /// Passed unchanged into every GenerateStage call, both for the lobby stage in LoadDungeon and
    /// for later stages in LocalLoadStage.
    /// </summary>
    public string BossGenerateParameter {get{return bossGenerateParameter;} set{bossGenerateParameter = value;}}
    /// <summary>
    /// Players who voted to skip a boss. LocalSkipVote keeps each spawner at most once, and
    /// ClearBossSkipVote empties the list.
    /// </summary>
    public readonly SyncList<PlayerSpawner> bossSkipVoteList = new();

    /// <summary>
    /// Reset to 0 by LoadDungeon at the start of each load.
    /// </summary>
    [SyncVar] public int victoryType;
    [SyncVar] public bool goToEachOtherSessionOnGameOver;

    /// <summary>
    /// Read from the run save key "Seed". It seeds playerSeedRand and stageSeedRand, the traveler
    /// shuffle, and the PocketDimensionPercent choice in LoadDungeon.
    /// </summary>
    [SyncVar] public int DestinySeed = -1;
    public System.Random playerSeedRand;
    /// <summary>
    /// Draws one value per generated stage. On restore LoadDungeon draws once per saved stage, so
    /// the next new stage gets the same seed as in an unbroken run. For example, with three saved
    /// stages, the fourth stage uses the fourth value.
    /// </summary>
    private System.Random stageSeedRand;

    [SyncVar]
    public bool isRunStarted;

    /// <summary>
    /// Order index handed to GenerateStage and stored in stageProgress. The lobby stage takes 0 and
    /// each later stage takes the next number.
    /// </summary>
    int stageOrder = 0;

    /// <summary>
    /// Set by RequestLeaveOnHost. Update then waits until every spawner reports readyToLeave before
    /// it restarts the game.
    /// </summary>
    public bool requestLeaveOnHost = false;

    [Header("Host")]
    [SyncVar] public string hostName = "";
    
    [Header("Time")]
    public bool countPlayedRealtimeClientside;
    /// <summary>
    /// Grows by Time.deltaTime in Update while countPlayedRealtimeClientside is true. It is written
    /// to the run save as "PlayTime" and restored from it.
    /// </summary>
    public float playedRealtimeClientside;

    [Header("Dungeon")]
    [SyncVar(hook = nameof(HandleRaceIdChanged))] 
    public int raceId = -1;
    /// <summary>
    /// Assigns the field and calls HandleRaceIdChanged itself when the value differs, so the cached
    /// Race is refreshed on the side that makes the assignment. LoadDungeon uses this path.
    /// </summary>
    public int NetworkraceId { get => raceId; set { int old = raceId; raceId = value; if (old != value) HandleRaceIdChanged(old, value); } }
    private RaceEntity _race;
    /// <summary>
    /// Looked up lazily and cached. When the lookup returns nothing, the next access tries again
    /// because the cache is still empty.
    /// </summary>
    public RaceEntity Race { get { if (!_race) { _race = RaceDatabase.FindById(raceId); } return _race; } }

    public bool loadingScreen;

    /// <summary>
    /// Stage names in generation order. Entry i matches the save key StageName{i}, which
    /// LoadDungeon reads back into this list.
    /// </summary>
    public readonly SyncList<string> sortedStages = new();

    /// <summary>
    /// Stage name to order index: the lobby stage is 0, later stages are 1, 2 and so on. It is
    /// rebuilt from the saved stage list on restore.
    /// </summary>
    public Dictionary<string, int> stageProgress = new();
    /// <summary>
    /// Every generated floor keyed by its guid. AddToGeneratedFloor also writes each entry to the
    /// run save as Floor{n} and updates FloorCount.
    /// </summary>
    public readonly SyncDictionary<string, FloorData> generatedFloors = new();
    /// <summary>
    /// Stage name to the first floor of that stage. LoadStageAndMove sends all players to this
    /// floor. It is filled by LocalLoadStage and, on restore, from the StageHead_ keys.
    /// </summary>
    private Dictionary<string, FloorData> eachStageHeads = new();

    [Header("Dungeon")]
    public Dictionary<string, int> dungeonReleaseCounter = new();

    [Header("Dungeon Environment")]
    public readonly SyncDictionary<string, int> dungeonEnvironment = new();
    /// <summary>
    /// Keeps the Race cache in line with the synced id on every peer that receives the change.
    /// </summary>
    void HandleRaceIdChanged(int oldValue, int newValue)
    {
        _race = RaceDatabase.FindById(newValue);
    }

    [Header("Session Const Value")]
    public readonly SyncDictionary<string, int> constValueDictionary = new();
    public readonly SyncDictionary<string, float> constFloatValueDictionary = new();
    
    [Header("HardMode Environment")]
    public readonly SyncDictionary<string, int> hardModeShardLevels = new();
    /// <summary>
    /// Hard-mode keys read here are "PLATEARMOR" in GetHardModeDefense and "ALLBOSS" when stages
    /// are generated. LoadDungeon does not clear this table.
    /// </summary>
    public readonly SyncDictionary<string, int> hardModeEnvironment = new();

    /// <summary>
    /// Adds the first Level entries of each known shard's stepIncreasePerLevel and skips ids the
    /// database does not know. For example, a shard at level 2 with steps [3, 5, 8] adds 3 + 5 = 8.
    /// Each array must have at least as many entries as the shard's level.
    /// </summary>
    public int CalculateCurrentHardModePoints()
    {
        int points = 0;
        foreach (var sharedMod in hardModeShardLevels)
        {
            HardModeShardEntity hardModShard = HardModeDatebase.Find(sharedMod.Key);
            if (hardModShard != null)
            {
                for (int i = 0; i < sharedMod.Value; i++)
                {
                    points += hardModShard.stepIncreasePerLevel[i];
                }
            }
        }
        return points;
    }

    /// <summary>
    /// Extra defense equals the PLATEARMOR value times (stage progress - 1). For example,
    /// PLATEARMOR 2 on a stage with progress 3 gives 4. Without the key, or for an unknown stage
    /// (progress -1), the result is 0.
    /// </summary>
    public int GetHardModeDefense(string stageName)
    {
        int totalPlateArmorIncrease = 0;
        if (hardModeEnvironment.TryGetValue("PLATEARMOR", out int plateArmor))
        {
            int stageProgress = GetStageProgress(stageName);
            if (stageProgress != -1)
            {
                int plateArmorIncrease = plateArmor * (stageProgress - 1);  // Stage progress is 1 index based
                totalPlateArmorIncrease += plateArmorIncrease;
                Debug.Log($"Stage progress: {stageProgress}, Plate Armor: {plateArmorIncrease}");
            }
        }
        return totalPlateArmorIncrease;
    }

    [Header("Floor Allocation")]
    public readonly SyncDictionary<uint, string> eachPlayersPosition = new();
    /// <summary>
    /// True from LocalMoveFloor until Update completes the move for the host's own local player.
    /// </summary>
    public bool IsHostTraveling { get; private set; }
    /// <summary>
    /// Pending floor moves. LocalMoveFloor adds them and Update completes them once their floor has
    /// generated and their timer has run out.
    /// </summary>
    List<TravelingTransaction> travelingTransactions = new();

    /// <summary>
    /// One queued move: who moves, to which floor guid and spawn point, and how arrival should be
    /// handled.
    /// </summary>
    private class TravelingTransaction {
        public PlayerAvatar avatar;
        public string floorGuid;

        /// <summary>
        /// Ensures ServerPrepareTravel is called only once while the transaction waits on its
        /// timer.
        /// </summary>
        public bool prepared = false;
        public bool keepPrevFloor = false;
        public bool randomPosition = false;

        public string spawnPoint = "";
        /// <summary>
        /// Delay after the floor finishes generating. LocalMoveFloor lengthens it when a loading
        /// screen is shown.
        /// </summary>
        public Timer waitTimer = new(1f);

        public bool recordHistory = true;
        public bool allowSave = true;
    }

    [Header("Travelers")]
    public TravelersGroup[] travelers = new TravelersGroup[0];
    /// <summary>
    /// Shuffled copy of travelers, cut to at most two groups in LoadDungeon. SpawnTravelers walks
    /// it in order.
    /// </summary>
    private List<TravelersGroup> travelerTable = new();
    /// <summary>
    /// Index of the last traveler group that a spawn attempt used. -1 means none yet. It is saved
    /// as "LastMetTravelerIdx" when a run floor starts and restored in LoadDungeon.
    /// </summary>
    private int lastMetTravelerIdx = -1;
    [Header("Protection Of Reason")]
    public FMODUnity.EventReference protectionOfRationalSoundEvent;
    public FMODUnity.EventReference breakProtectionSoundEvent;
    public GameObject breakProtectionFxPrefab;
    public GameObject protectionOfRationalFxPrefab;
    public RectTransform protectionOfRationalImagePrefab;
    public RectTransform protectionOfRationalTextPrefab;
    public LocalizedString protectionOfRationalTutorialTitle = new LocalizedString("TutorialMessageBoxTitle_ProtectionOfRational");
    public RectTransform protectionOfRationalBrokenImagePrefab;
    public RectTransform protectionOfRationalBrokenTextPrefab;
    public LocalizedString protectionOfRationalBrokenTutorialTitle = new LocalizedString("TutorialMessageBoxTitle_ProtectionOfRationalBroken");
    /// <summary>
    /// Counted per peer in RpcActivateShieldOfReason. The tutorial shows on the third activation
    /// that peer sees.
    /// </summary>
    private int protectionOfRationalTutorialCounter = 0;
    /// <summary>
    /// Hits absorbed per unit. BreakShieldOfReason counts up to 4 and then lets hits through.
    /// Entries are not removed here.
    /// </summary>
    public Dictionary<UnitAvatar, int> protectionOfRationalTable = new();
    private const int max = 4;

    [Header("Faction Hostile Change")]
    public CharacterBuff crimeDebuff;
    public LocalizedString factionHostileChangeMessage = new LocalizedString("SystemMessage_FactionHostileChange");
    public LocalizedString factionHostileChangeMessage_Merchant = new LocalizedString("SystemMessage_MerchantsHostile");

    [Header("Issued Instance ID")]
    private HashSet<int> issuedInstanceID = new();
    
    [Header("Chain Lightning")]
    public GameObject chainLightningLineFxPrefab;
    public GameObject chainLightningEndPointFxPrefab;
    public FMODUnity.EventReference chainLightningSoundEvent;

    [Header("Lobby")]
    [SyncVar]
    public int lobbyCreatedPhase;
    [SyncVar]
    public ulong lobbyCreatedSteamId;
    /// <summary>
    /// Sets how often a pure client re-checks its lobby membership against lobbyCreatedSteamId in
    /// Update.
    /// </summary>
    private Timer rejoinLobbyTimer = new Timer(1f);
    public static readonly int EAPhase = 3;

    /// <summary>
    /// Filled only on the server in OnStartServer, keyed by the prefab name.
    /// </summary>
    public Dictionary<string, AvatarSpawn_Apperance> spawnApperances = new Dictionary<string, AvatarSpawn_Apperance>();

    /// <summary>
    /// Keyed "instanceId/purpose" (see BuildGlobalItemStatKey), with values stored as strings. It
    /// is saved and restored as GlobalItemStatCount{i} key and value pairs.
    /// </summary>
    public readonly SyncDictionary<string, string> globalItemStatTable = new();

    [Header("Flame Ground")]
    public Dictionary<Vector2Int, int> flameGroundHash = new();
    private SingleObjectPoolingFactory<FlameGroundFx> flameGroundFxPool = new();
    private SingleObjectPoolingFactory<FlameGroundFadeFx> flameGroundFadeFxPool = new();
    [Header("Flame Ground")]
    public GameObject elementalGroundFireFxPrefab;
    public GameObject elementalGroundFireFadeFxPrefab;

    /// <summary>
    /// Grid cell to the fire effect currently shown there, so overlapping areas share one effect
    /// per cell.
    /// </summary>
    Dictionary<Vector2Int, FlameGroundFx> flameFx = new();

    /// <summary>
    /// Active flame areas on this peer. Each peer adds them through RpcCreateFlameGround and
    /// removes them when their ticks run out.
    /// </summary>
    List<FlameArea> currentFlameAreas = new();
    /// <summary>
    /// Flame ground damage and expiry advance once per 0.25 s tick.
    /// </summary>
    Timer flameGroundTickTimer = new(0.25f);
    /// <summary>
    /// Reused hit buffer for the spatial query, so each flame tick avoids allocating.
    /// </summary>
    TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];
    /// <summary>
    /// Reused damage requests for one tick. The array is doubled when a tick collects more targets
    /// than it holds.
    /// </summary>
    FlameAreaDamageRequest[] requests = new FlameAreaDamageRequest[10];
    [Header("Messages")]
    public LocalizedString multiplayerMessage_Leave = new LocalizedString("MultiplayerMessage_Leave");
    public LocalizedString multiplayerMessage_Choice = new LocalizedString("MultiplayerMessage_Choice");
    public LocalizedString message_Chintamani = new LocalizedString("UI_SystemMessage_Leave");

    /// <summary>
    /// Kept across scene loads. It fills the request array and sets up both effect pools parented
    /// under this object.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(this);
        Instance = this;

        // Every slot needs an object because the flame tick only overwrites fields of existing
        // entries.
        for (int i = 0; i < requests.Length; i++)
        {
            requests[i] = new FlameAreaDamageRequest();
        }
        
        flameGroundFxPool = new SingleObjectPoolingFactory<FlameGroundFx>();
        flameGroundFxPool.Initialize(transform, elementalGroundFireFxPrefab);
        flameGroundFadeFxPool = new SingleObjectPoolingFactory<FlameGroundFadeFx>();
        flameGroundFadeFxPool.Initialize(transform, elementalGroundFireFadeFxPrefab);

        // Unsubscribed in OnDestroy.
        dungeonEnvironment.Callback += HandleDungeonEnvironmentChanged;
    }

    /// <summary>
    /// Returns pooled flame effects and removes the environment callback added in Awake.
    /// </summary>
    private void OnDestroy()
    {
        flameGroundFxPool.Clear();
        flameGroundFadeFxPool.Clear();

        dungeonEnvironment.Callback -= HandleDungeonEnvironmentChanged;
    }

    /// <summary>
    /// Runs three parts each frame: client lobby sync and play-time counting, server-side leave
    /// handling and completion of floor moves, and the flame-ground tick on every peer.
    /// </summary>
    private void Update()
    {
        if (isClient)
        {
            // Client 측 검사
            if(!isServer)
            {
                // Only pure clients, only while lobbyCreatedPhase is 1, and once per timer period.
                // The client joins the host's lobby when it has none and an id is set, or leaves
                // when it is in a lobby and the id is 0.
                if (lobbyCreatedPhase == 1 && rejoinLobbyTimer.Update(Time.deltaTime))
                {
                    GameObject go = SingletonObject.Find("SteamManager");
                    if (go && API.App.Initialized && go.TryGetComponent<LobbyManager>(out LobbyManager lobbyManager))
                    {
                        if (!lobbyManager.HasLobby && lobbyCreatedSteamId != 0)
                        {
                            lobbyManager.Join(lobbyCreatedSteamId);
                        }
                        else if (lobbyManager.HasLobby && lobbyCreatedSteamId == 0)
                        {
                            lobbyManager.Leave();
                        }
                    }
                }
            }
            // 플레이 타임 측정
            if (countPlayedRealtimeClientside) //Boolean Value
            {
                // 플레이 타임 연산
                playedRealtimeClientside += Time.deltaTime; //Float Value
            }
        }
        if (isServer)
        {
            // 호스트 이동 요청
            if (requestLeaveOnHost)
            {
                // Counts the spawners that have marked readyToLeave. With an empty list, 0 >= 0
                // holds and the restart goes ahead at once.
                int readyToLeaveCount = 0;

                foreach (PlayerSpawner or in PlayerSpawner.MultiplayerList)
                {
                    if (or.LocalDataStorage.readyToLeave)
                    {
                        readyToLeaveCount++;
                    }
                }

                if (readyToLeaveCount >= PlayerSpawner.MultiplayerList.Count)
                {
                    requestLeaveOnHost = false;
                    // Before the host restarts, each remote client that chose its own session is
                    // told to leave and host on its own. The host's own spawner is skipped because
                    // it is owned here.
                    foreach (PlayerSpawner or in PlayerSpawner.MultiplayerList)
                    {
                        if (!or.isOwned)
                        {
                            if(or.gotoMySessionOnGameOver || or.LocalDataStorage.goToEachOtherSessionOnGameOver_Local)
                                TargetUserGoToEachOtherSession(or.connectionToClient);
                        }
                    }
                    (NetworkManager.singleton as BratavexNetworkManager).RestartGame();
                }
            }

            // Walks backward because a finished transaction is removed with RemoveAt(i) inside the
            // loop.
            for (int i = travelingTransactions.Count - 1; i >= 0; i--)
            {
                FloorGenerator dest = null;
                // Looks up the floor instance by guid. If several match, the last one wins.
                foreach (FloorGenerator floor in FloorGenerator.FloorGenerators)
                {
                    if (floor.guid == travelingTransactions[i].floorGuid)
                    {
                        dest = floor;
                    }
                }
                if (dest != null)
                {
                    // The move waits until the floor has generated: it prepares the avatar once,
                    // then waits for the timer set in LocalMoveFloor.
                    if (dest.GenerateSuccess)
                    {
                        TravelingTransaction transaction = travelingTransactions[i];
                        if (transaction.prepared == false)
                        {
                            transaction.avatar.ServerPrepareTravel();
                            transaction.prepared = true;
                        }
                        if (transaction.waitTimer.Update(Time.deltaTime))
                        {
                            // Removed first, so the release scan below sees only the other pending
                            // moves when it decides which floors are still awaited.
                            travelingTransactions.RemoveAt(i);

                            Vector3 spawnPosition;
                            // A missing spawn point is logged, and the floor object's own position
                            // is used instead.
                            AreaSpawnPointProp spawnPointProp = dest.FindSpawnPoint(transaction.spawnPoint);
                            if (spawnPointProp)
                                spawnPosition = spawnPointProp.SpawnPoint;
                            else
                            {
                                Debug.LogWarning("Spawn Point 찾을 수 없으므로 floor 시작점에 태어남");
                                spawnPosition = dest.transform.position;
                            }

                            if (transaction.avatar)
                            {
                                if (transaction.avatar.isLocalPlayer)
                                {
                                    IsHostTraveling = false;
                                }
                                
                                if (transaction.randomPosition)
                                {
                                    // Offset by up to one unit in a random direction, so players
                                    // moved together do not land on the same point.
                                    transaction.avatar.ReqSetPosition(spawnPosition + (Vector3)UnityEngine.Random.insideUnitCircle, true);
                                }
                                else
                                {
                                    transaction.avatar.ReqSetPosition(spawnPosition, true);
                                }
                                // Followers are always scattered around the spawn point, whatever
                                // randomPosition says.
                                foreach (UnitAvatar follower in transaction.avatar.Followers)
                                {
                                    follower.ReqSetPosition(spawnPosition + (Vector3)UnityEngine.Random.insideUnitCircle, true);
                                }

                                // These lines undo what LocalMoveFloor applied on departure: the
                                // canBeTarget counter goes back up, invulnerability ends and the
                                // loading screen is cleared with -1.
                                transaction.avatar.SetSafeMode(dest.isSafeFloor);
                                transaction.avatar.NetworkloadingScreenType = -1;
                                transaction.avatar.NetworkcanBeTarget++;
                                transaction.avatar.StopInvulnerable();
                                
                                // Occupancy is updated before the release scan, so the destination
                                // counts as occupied and is never released in the same pass.
                                eachPlayersPosition[transaction.avatar.netIdentity.netId] = transaction.floorGuid;
                                transaction.avatar.NetworkcurrentFloorGuid = transaction.floorGuid;
                                if (transaction.recordHistory)
                                {
                                    // A guid is appended when it differs from the last entry, or
                                    // whenever the history has at most one entry. Appending also
                                    // clears the last-location damage statistics.
                                    if (transaction.avatar.floorTravelHistory.Count <= 1 || transaction.avatar.floorTravelHistory[^1] != transaction.floorGuid)
                                    {
                                        transaction.avatar.floorTravelHistory.Add(transaction.floorGuid);
                                        transaction.avatar.dealsStatistics_LastLocation.Clear();
                                        transaction.avatar.NetworkreceivedDamage_LastLocation = 0;
                                        transaction.avatar.NetworkreceivedShieldDamage_LastLocation = 0;
                                    }
                                }

                                // Release scan over all instantiated floors. A floor no pending
                                // move targets and no player stands on gets its counter raised
                                // (left as is when keepPrevFloor), and an occupied or awaited one
                                // is reset to 0. For example, if one player leaves floor A for B,
                                // A's counter becomes 1 and A is destroyed with its related
                                // network objects. With keepPrevFloor, A keeps the 0 it had while
                                // occupied and survives.
                                for (int floorID = FloorGenerator.FloorGenerators.Count -1; floorID >= 0; floorID--)
                                {
                                    FloorGenerator FG = FloorGenerator.FloorGenerators[floorID];
                                    bool otherWaitingSameFloor = false;
                                    foreach (TravelingTransaction trans in travelingTransactions)
                                    {
                                        if (trans != transaction)
                                        {
                                            if (FG.guid == trans.floorGuid)
                                            {
                                                otherWaitingSameFloor = true;
                                            }
                                        }
                                    }
                                    foreach (string playerIn in eachPlayersPosition.Values)
                                    {
                                        if (FG.guid == playerIn)
                                        {
                                            otherWaitingSameFloor = true;
                                        }
                                    }
                                    if (otherWaitingSameFloor == false)
                                    {
                                        if (!transaction.keepPrevFloor)
                                        {
                                            if (!dungeonReleaseCounter.ContainsKey(FG.guid))
                                            {
                                                dungeonReleaseCounter[FG.guid] = 1;
                                            }
                                            else
                                            {
                                                dungeonReleaseCounter[FG.guid]++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        dungeonReleaseCounter[FG.guid] = 0;
                                    }
                                    if (dungeonReleaseCounter.GetValueOrDefault(FG.guid) >= 1)
                                    {
                                        Debug.Log($"Floor Release : {FG}");
                                        foreach (GameObject spawned in FG.floorRelatedNetworkObjects)
                                        {
                                            NetworkServer.Destroy(spawned);
                                        }
                                        NetworkServer.Destroy(FG.gameObject);
                                    }
                                }

                                // Host-side bookkeeping only: counts arrivals on miracle floors in
                                // the run save and clears temporary enemy relations.
                                if (transaction.avatar.isLocalPlayer)
                                {
                                    if (generatedFloors.TryGetValue(transaction.floorGuid, out FloorData floor))
                                    {
                                        if (floor.mainEventType == EFloorMainEventType.Miracle) // miracle floor
                                        {
                                            var count = SaveManager.CurrentRun.GetInt("MiracleTravelCounter", 0); 
                                            SaveManager.CurrentRun.SetInt("MiracleTravelCounter", count+1);
                                        }
                                    }
                                    RuntimeFactionManager.Instance.ResetTempEnemyRelation();
                                }
                                
                                // For an owned avatar with saving allowed, a save always happens.
                                // Mid-run session data is written only in a started, single-player
                                // run. With save version 0 only this avatar's spawner data is
                                // saved, otherwise every spawner's. Advanced cloud saving is
                                // turned off in a demo build.
                                if (transaction.allowSave)
                                {
                                    bool saveToCloud_advanced = false;
                                    if (transaction.avatar.isOwned)
                                    {
                                        if (SaveManager.CurrentRun.GetBool("RunStarted", false))
                                        {
                                            if (SaveManager.SaveVersion == 0)
                                            {
                                                if (PlayerSpawner.MultiplayerList.Count == 1)
                                                {
                                                    Debug.Log($"Singleplayer Mode : Midsave enabled");
                                                    SaveCurrentSessionData(transaction.floorGuid);
                                                    PlayerSpawner spawner = transaction.avatar.GetComponent<PlayerSpawner>();
                                                    if (spawner)
                                                        spawner.SaveCurrentSessionData();
                                                    saveToCloud_advanced = ScreenFader.Instance && ScreenFader.Instance.DemoBuild ? false : true;
                                                }
                                            }
                                            else
                                            {
                                                if (PlayerSpawner.MultiplayerList.Count == 1)
                                                {
                                                    Debug.Log($"Midsave enabled");
                                                    SaveCurrentSessionData(transaction.floorGuid);
                                                    foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                                                    {
                                                        if (spawner)
                                                            spawner.SaveCurrentSessionData();
                                                    }
                                                    saveToCloud_advanced = ScreenFader.Instance && ScreenFader.Instance.DemoBuild ? false : true;
                                                }
                                            }
                                        }
                                        SaveManager.Save(cloudSave: true, cloudSave_Advanced: saveToCloud_advanced);
                                    }
                                }

                                // Runs after SaveManager.Save, so the environment changes it makes
                                // are stored by the next save, not this one.
                                if (transaction.avatar.isOwned)
                                {
                                    bool runStarted = SaveManager.CurrentRun.GetBool("RunStarted", false);
                                    HandleStartFloorAfterSavingServerside(transaction.allowSave, transaction.floorGuid, runStarted);
                                }
                            }
                            else
                            {
                                Debug.LogError("travelling avatar가 없음");
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("불가능한 접근 : Allocated 된 floor가 없음");
                }
            }
        }

        {
            // Runs on every peer. The server gathers damage targets, and each peer counts down
            // ticks and clears the visuals of areas that have expired.
            if (flameGroundTickTimer.Update(Time.deltaTime))
            {
                int count = 0;
                for (int i = currentFlameAreas.Count - 1; i >= 0; i--)
                {
                    if (isServer)
                    {
                        // Server only: collects bodies inside the area's circle into the shared
                        // buffer.
                        int hits = TopdownSpatialHash.CircleCastNonAlloc((Vector3)currentFlameAreas[i].position, currentFlameAreas[i].radius, rigidbodies);
                        for (int h = 0; h < hits; h++)
                        {
                            CombatBehaviour unit = rigidbodies[h].GetComponent<CombatBehaviour>();
                            if (unit)
                            {
                                // dont give damage already given unit
                                bool isExists = false;
                                // A unit inside several overlapping areas is hit once per tick.
                                // Areas are scanned from last to first, so the most recently
                                // created overlapping area supplies the owner.
                                for (int j = 0; j < count; j++)
                                {
                                    if (requests[j].hitTarget == unit)
                                    {
                                        isExists = true;
                                        break;
                                    }
                                }
                                if(!isExists)
                                {
                                    var yPosition = unit.GetComponent<TopdownActorRenderingMetadata>();
                                    // Units whose rendering height is above 0.75 are skipped.
                                    // Units without that metadata count as on the ground.
                                    if (!yPosition || yPosition.YPos <= .75f)
                                    {
                                        // Doubles the buffer when it is full, for example from 10
                                        // to 20 entries, and fills the new slots with fresh
                                        // request objects.
                                        if (count == requests.Length)
                                        {
                                            Array.Resize(ref requests, requests.Length * 2);
                                            for (int r = count; r < requests.Length; r++)
                                                requests[r] = new FlameAreaDamageRequest();
                                        }
                                        requests[count].owner = currentFlameAreas[i].owner;
                                        requests[count].hitTarget = unit;
                                        count++;
                                    }
                                }
                            }
                        }
                    }

                    // Each call uses one 0.25 s tick. An area created with tickDuration 8 expires
                    // on its 8th tick, about 2 s, and its cells are drawn with -1 to take away its
                    // share.
                    if (currentFlameAreas[i].UseTick())
                    {
                        DrawFlameGroundFx(currentFlameAreas[i], -1);
                        currentFlameAreas.RemoveAt(i);
                    }
                }

                if (isServer)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var unit = requests[i].hitTarget;
                        UnitAvatar owner = requests[i].owner;

                        // Damage applies when the owner is alive or gone. Without an owner or
                        // without flame ground the base is 0. For example, an owner with
                        // FireDamage 6 deals 2 + 6 * 0.5 = 5. A missing owner uses uint.MaxValue
                        // as the hostile faction layers.
                        if (!owner || !owner.IsDead)
                        {
                            float originDamage = 0f;
                            UnitElemental_FlameGround flameGround = null;
                            if (owner && owner.HasFlameGround())
                            {
                                flameGround = owner.GetFlameGround();
                                originDamage = 2f;
                                originDamage += owner.GetCustomStat(ECustomStat.FireDamage) * 0.5f;
                            }

                            DamageInstance damageInstance = DamageInstance.GetDamage(owner, "FlameGround", (unit).transform.position, owner is null ? uint.MaxValue : owner.GetHostileFactionLayers(), 
                                originDamage, EDamageType.ElementalEffectDamage, damageFromType: EDamageFromType.None);
                            damageInstance.elementalType = EDamageElementalType.Fire;
                            if (unit.ApplyDamage(damageInstance) == EApplyDamageResult.Success && flameGround)
                            {
                                flameGround.SendFlameGroundSuccess();
                            }
                        }
                    }
                }
            }
        }
    }

    public override void OnStartServer()
    {
        // Loads every prefab under Resources/AvatarApperance, spawns one networked instance of
        // each and stores it by prefab name. Two prefabs with the same name make Dictionary.Add
        // throw.
        base.OnStartServer();

        var list = Resources.LoadAll<GameObject>("AvatarApperance");
        foreach (GameObject prefab in list)
        {
            var apperance = prefab.GetComponent<AvatarSpawn_Apperance>();
            var spawned = Instantiate(apperance);
            NetworkServer.Spawn(spawned.gameObject);

            spawnApperances.Add(apperance.name, spawned);
        }
    }

    public AvatarSpawn_Apperance FindApperanceData(string id)
    {
        // Returns null for unknown ids, and on clients, because the table is filled only in
        // OnStartServer.
        if (spawnApperances.TryGetValue(id, out AvatarSpawn_Apperance apperance))
        {
            return apperance;
        }
        return null;
    }

    [Server]
    public void LoadDungeon()
    {
        // Resets the run tables and rebuilds them either as a fresh run, when the save holds no
        // floors, or from the run save. It then reloads travelers, issued ids, item stats and
        // environment flags, and copies the constants. It starts by allowing joins again;
        // LoadStageAndMove blocks them.
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
        sortedStages.Clear();
        eachStageHeads.Clear();
        generatedFloors.Clear();
        stageProgress.Clear();
        
        dungeonEnvironment.Clear();
        constValueDictionary.Clear();
        constFloatValueDictionary.Clear();
        victoryType = 0;
        goToEachOtherSessionOnGameOver = false;
        
        stageOrder = 0;
        // Goes through the property so the cached Race is updated on the server too.
        NetworkraceId = SaveManager.CurrentRun.GetInt("CurrentGame", -1);
        DestinySeed = SaveManager.CurrentRun.GetInt("Seed", -1);
        // Both generators start from the same seed, but each advances on its own: one for player
        // use, one for stage generation.
        playerSeedRand = new System.Random(DestinySeed);
        stageSeedRand = new System.Random(DestinySeed);

        // In the fresh-run branch below, currentGame must be found, because its fields are used
        // without a check.
        RaceEntity currentGame = RaceDatabase.FindById(raceId);
        int floorCount = SaveManager.CurrentRun.GetInt("FloorCount", 0);
        // No saved floors means a new run. Otherwise the stages, floors and counters are restored
        // from the run save.
        if (floorCount <= 0)
        {
            dungeonEnvironment["ChapterNum"] = currentGame.actualChapterNum;
            isRunStarted = false;
            countPlayedRealtimeClientside = false;
            playedRealtimeClientside = 0f;
            
            // Start
            stageProgress[currentGame.lobbyStage.name] = 0;
            
            int optionalBoss = 0;
            if (hardModeEnvironment.TryGetValue("ALLBOSS", out int hardModeAllBoss))
            {
                optionalBoss = hardModeAllBoss;
                Debug.Log("LoadDungeon hardModeAllBoss: " + optionalBoss);
            }
            
            // The lobby stage takes order 0, after which stageOrder is 1. The ALLBOSS hard-mode
            // value, if set, is passed as the optional boss setting.
            var floors = currentGame.lobbyStage.GenerateStage(this, stageSeedRand.Next(), stageOrder++, true, true, currentGame.enhancedDisturbance, bossGenerateParameter, optionalBoss);
            foreach (FloorData floor in floors)
            {
                AddToGeneratedFloor(floor);
            }
            // The lobby stage is saved as StageName0 with StagesCount 1, in the same format
            // LocalLoadStage appends to later. No stage head is recorded for it.
            sortedStages.Add(currentGame.lobbyStage.name);
            SaveManager.CurrentRun.SetInt("StagesCount", 1);
            SaveManager.CurrentRun.SetString($"StageName{0}", currentGame.lobbyStage.name);
            lastMetTravelerIdx = -1;
        }
        else
        {
            // Rebuilds the stage list in saved order and draws once from stageSeedRand per stage,
            // so the next stage's seed matches an unbroken run.
            int stagesCount = SaveManager.CurrentRun.GetInt("StagesCount", 0);
            for (int i = 0; i < stagesCount; i++)
            {
                string StageName = SaveManager.CurrentRun.GetString($"StageName{i}", "...");
                sortedStages.Add(StageName);
                stageSeedRand.Next();
                stageProgress[StageName] = i;
            }
            stageOrder = stagesCount;
            isRunStarted = SaveManager.CurrentRun.GetBool("RunStarted", false);
            countPlayedRealtimeClientside = SaveManager.CurrentRun.GetBool("CountPlayTime", false);
            playedRealtimeClientside = SaveManager.CurrentRun.GetFloat("PlayTime", 0f);

            for (int i = 0; i < floorCount; i++)
            {
                // Floors are read back from the Floor0..Floor{n-1} keys written by
                // AddToGeneratedFloor. A missing entry is read from "{}".
                FloorData floor = JsonConvert.DeserializeObject<FloorData>(SaveManager.CurrentRun.GetString($"Floor{i}", "{}"));
                generatedFloors.Add(floor.guid, floor);
            }

            // Stage heads are restored from the StageHead_ keys. A guid not among the restored
            // floors is skipped.
            for (int i = 0; i < sortedStages.Count; i++)
            {
                string StageName = SaveManager.CurrentRun.GetString($"StageName{i}", "...");
                string StageHeadGuid = SaveManager.CurrentRun.GetString("StageHead_" + sortedStages[i], "");
                if (generatedFloors.ContainsKey(StageHeadGuid))
                {
                    eachStageHeads[StageName] = generatedFloors[StageHeadGuid];
                }
            }

            lastMetTravelerIdx = SaveManager.CurrentRun.GetInt("LastMetTravelerIdx", -1);
        }

        // A fresh Random(DestinySeed) is used for the shuffle, so the same seed always picks the
        // same two groups. Every load re-enables them, so DisableTraveler does not last beyond a
        // reload.
        travelerTable.Clear();
        travelerTable.AddRange(travelers);
        {
            var rand = new System.Random(DestinySeed);
            travelerTable.Shuffle(rand);
            if (travelerTable.Count > 2)
            {
                travelerTable.RemoveRange(2, travelerTable.Count - 2);
            }
        }
        foreach (TravelersGroup travelersGroup in travelerTable)
        {
            travelersGroup.enabled = true;
        }
        
        issuedInstanceID.Clear();
        {
            // Restores every issued instance id, so GenerateInstanceID will not hand them out
            // again.
            int issuedCount = SaveManager.CurrentRun.GetInt("IssuedItemInstanceIDCount", 0);
            for(int i = 0; i < issuedCount; i++)
            {
                int guid = SaveManager.CurrentRun.GetInt($"IssuedItemInstanceID{i}", -1);
                issuedInstanceID.Add(guid);
            }
        }
        // Restores the per-item stat table written by SaveCurrentSessionData. The bound is read
        // again from the save on each pass.
        for (int i = 0; i < SaveManager.CurrentRun.GetInt("GlobalItemStatCount", 0); i++)
        {
            globalItemStatTable[SaveManager.CurrentRun.GetString($"GlobalItemStatCount{i}_Key")] = SaveManager.CurrentRun.GetString($"GlobalItemStatCount{i}_Value");
        }
        
        {
            // Restores the environment flags and skips empty keys. A saved RedMerchant flag above
            // 0 makes merchants and the player hostile to each other again.
            var envCount = SaveManager.CurrentRun.GetInt("DungeonEnvironmentCount", 0);
            for (var i = 0; i < envCount; i++)
            {
                var key = SaveManager.CurrentRun.GetString($"DungeonEnvironment{i}_Key");
                var value = SaveManager.CurrentRun.GetInt($"DungeonEnvironment{i}_Value");
                if (!string.IsNullOrEmpty(key))
                {
                    dungeonEnvironment[key] = value;
                    if (key == "RedMerchant" && value > 0)
                    {
                        RuntimeFactionManager.Instance.SetRelationValue("Merchant", "Player", -100);
                        RuntimeFactionManager.Instance.SetRelationValue("Player", "Merchant", -100);
                    }
                }
            }
        }

        // 차원의 보물 창 생성
        if (!dungeonEnvironment.ContainsKey("PocketDimensionPercent"))
        {
            int deathCount = SaveManager.Current.GetInt("DeathCount", 0);
            if(deathCount > 5)
            {
                if(DestinySeed % 10 == 0)
                    dungeonEnvironment["PocketDimensionPercent"] = 10;
                else if(deathCount % 4 == 2)
                    dungeonEnvironment["PocketDimensionPercent"] = 7;
            }
        }

        // Copies the database constants over any existing entries with the same key.
        foreach(var pair in KeywordDatabase.ConstValueDictionary)
        {
            constValueDictionary[pair.Key] = pair.Value;
        }
        foreach(var pair in KeywordDatabase.ConstFloatValueDictionary)
        {
            constFloatValueDictionary[pair.Key] = pair.Value;
        }

        //SKIT/ADAPTIVE
        var itemDrop_weightName = "defaultItemDropWeight".ToUpper();
        // The derived unit percent is 100 divided by the default drop weight, truncated. For
        // example, weight 8 gives 12. The maximum is that unit times the max same-combo weight,
        // for example 12 * 3 = 36.
        var int_defaultItemDropWeight = constValueDictionary.GetValueOrDefault(itemDrop_weightName);
        var itemDrop_unitPercent_name = "adaptiveItemDropUnitPercent".ToUpper();
        var int_adaptItemDrop_unit_value = (int)(100f / int_defaultItemDropWeight);
        constValueDictionary[itemDrop_unitPercent_name] = int_adaptItemDrop_unit_value;

        var itemDrop_weightMaxName = "maxSameComboItemDropWeight".ToUpper();
        var int_maxSameComboItemDropWeight = constValueDictionary.GetValueOrDefault(itemDrop_weightMaxName);
        var itemDrop_unitPercentMax_name = "adaptiveItemDropUnitPercent_Max".ToUpper();
        var itemDrop_unitPercentMax_value = int_adaptItemDrop_unit_value * int_maxSameComboItemDropWeight;
        constValueDictionary[itemDrop_unitPercentMax_name] = itemDrop_unitPercentMax_value;
    }

    #region Instance
    [TargetRpc]
    void TargetUserGoToEachOtherSession(NetworkConnectionToClient conn)
    {
        // Runs only on the targeted remote client. It marks the leave as self-requested,
        // disconnects and starts hosting its own game.
        if(!isServer)
        {
            BratavexNetworkManager NM = NetworkManager.singleton as BratavexNetworkManager;
            NM.requestSelfLeave = true;
            NM.StopClient();
            NM.StartHost();
        }
    }

    private void AddToGeneratedFloor(FloorData data)
    {
        // The save key index is the count before the add, so the entries go to Floor0, Floor1 and
        // so on. FloorCount is then updated to match.
        int floorCount = generatedFloors.Count;
        SaveManager.CurrentRun.SetString($"Floor{floorCount}", JsonConvert.SerializeObject(data));
        generatedFloors.Add(data.guid, data);
        SaveManager.CurrentRun.SetInt("FloorCount", generatedFloors.Count);
    }
    
    public void LoadStageAndMove(string stageName)
    {
        // Server only. It generates the stage if it is new, marks the dungeon as entered and
        // blocks new joins, then applies first-entry bonuses to each player while the run has not
        // started. It then moves everyone to the stage's first floor, starts the run timer on
        // clients and closes the lobby.
        if (isServer)
        {
            LocalLoadStage(stageName);
            StageEntity stage = FindStage(stageName);
            int loadingScreenIndex = stage ? stage.stageLoadingScreenIdx : 0;
            BratavexNetworkAuthenticator.AccessDeny_InDungeon = true;

            dungeonEnvironment["IsInDungeon"] = 1;

            foreach (var player in NetworkServer.connections)
            {
                if (player.Value.identity)
                {
                    PlayerAvatar avatar = player.Value.identity.GetComponent<PlayerAvatar>();
                    if (avatar)
                    {
                        avatar.NetworkisInDungeon = 1;
                        
                        // init
                        if(!isRunStarted)
                        {
                            // The items in each player's dimension pocket are handed to the
                            // server-side spawner on first entry.
                            avatar.spawner.AddDimensionPocketItemsOnServer(avatar.localDataStorage.dimensionPocketItem.ToArray());

                            // The skewer bonus cap is the base constant plus the FRUITCOUNT stat,
                            // minus 1 when an adaptive drop bonus is set. For example, 3 + 1 - 1 =
                            // 3 bonuses. The cap is checked after each bonus is applied, so a cap
                            // of 0 or less still applies one.
                            int maxHaveCount = KeywordDatabase.GetConstValue("fruitSkewerDefaultCount");
                            List<string> alreadyHitCategoryNames = new();
                            int itemCount = 0;
                            maxHaveCount += avatar.GetCustomStatUnsafe("FRUITCOUNT");
                            if (avatar.localDataStorage.adaptiveItemDropBonus != 0)
                            {
                                maxHaveCount -= 1;
                            }
                            foreach (var itemdropBonus in avatar.localDataStorage.fruitSkewerBonus)
                            {
                                // A SAPPHIREBONUS status is added at most once per category, and
                                // only for bonuses with positive weight in the spawner's sapphire
                                // categories.
                                if(avatar.spawner.sapphireBonusCategoryList.Contains(itemdropBonus.categoryName) 
                                    && itemdropBonus.weight > 0
                                    && !alreadyHitCategoryNames.Contains(itemdropBonus.categoryName))
                                {
                                    avatar.AddOrphanedStatusInstance(StatusDatabase.CreateStatusEntity("SAPPHIREBONUS",
                                                                                                avatar.spawner.sapphireBonusValue));
                                    alreadyHitCategoryNames.Add(itemdropBonus.categoryName);
                                }

                                avatar.Inventory.AddItemDropWeight(itemdropBonus);
                                avatar.spawner.consumeFruitSkewerBonus.Add(itemdropBonus);
                                itemCount++;
                                if (itemCount >= maxHaveCount)
                                {
                                    break;
                                }
                            }

                            if(avatar.localDataStorage.adaptiveItemDropBonus != 0)
                            {
                                avatar.Inventory.NetworkadaptiveItemDropBonus += avatar.localDataStorage.adaptiveItemDropBonus;
                                avatar.spawner.NetworkadditionalAdaptiveItemDropBonus += avatar.localDataStorage.adaptiveItemDropBonus;
                            }
                        }
                    }
                }
            }
            // 1st floor stage
            MoveTogether(eachStageHeads[stageName].guid, "FLOORSTARTING", loadingScreenIndex, false, true);

            // Clients get the old flag, so they reset the play timer only when the run starts for
            // the first time.
            RpcRunStart(isRunStarted);
            SaveManager.CurrentRun.SetBool("RunStarted", true);
            isRunStarted = true;

            GameObject go = SingletonObject.Find("SteamManager");
            if (go && API.App.Initialized && go.TryGetComponent<LobbyManager>(out LobbyManager lobbyManager))
            {
                if (lobbyManager.HasLobby)
                    lobbyManager.SetJoinable(false);
            }
            // Phase 0 stops the lobby rejoin polling that clients run in Update.
            lobbyCreatedPhase = 0;

            RpcLeaveLobby();
        }
    }

    [ClientRpc]
    void RpcLeaveLobby()
    {
        // Runs on every peer, the host included, so everyone leaves the Steam lobby once the
        // dungeon begins.
        GameObject go = SingletonObject.Find("SteamManager");
        if (go && API.App.Initialized && go.TryGetComponent<LobbyManager>(out LobbyManager lobbyManager))
        {
            if(lobbyManager.HasLobby)
                lobbyManager.Leave();
        }
    }


    [ClientRpc]
    void RpcRunStart(bool isRunStarted)
    {
        // Clients start counting play time here. The counter goes back to 0 only on a new run, so
        // a resumed run continues from the restored time.
        if (!countPlayedRealtimeClientside)
        {
            try
            {
                var fountain = GameCamera.Instance;
                if (fountain && fountain.Observer)
                {
                    Debug.Log($"Analytics Event : Fountain");
                    if (fountain.Observer.localDataStorage.dimensionPocketItem.Count > 0)
                    {
                        var point = CalculateCurrentHardModePoints();
                    }
                }

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        countPlayedRealtimeClientside = true;
        if (!isRunStarted)
        {
            playedRealtimeClientside = 0;
        }
    }
    #endregion

    #region Client->Server Rpc
    public void LoadStage(string stageName)
    {
        // The host generates the stage directly, and a client asks the server through the command.
        if (isServer)
        {
            LocalLoadStage(stageName);
        }
        else
        {
            CmdLoadStage(stageName);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdLoadStage(string stageName)
    {
        // Callable without authority, so any client can ask for a stage to be generated.
        LocalLoadStage(stageName);
    }
    #endregion

    [Server]
    void LocalLoadStage(string stageName)
    {
        // A stage already in the list is ignored, whether matched by the requested name here or by
        // the resolved stage name below.
        if (sortedStages.Contains(stageName))
        {
            Debug.Log("이미 생성된 스테이지이므로 요청 무시");
            return;
        }

        StageEntity stage = FindStage(stageName);
        Debug.Log($"FindStage: {stage}");
        if (sortedStages.Contains(stage.name))
        {
            return;
        }

        // Counts players whose current weapon has no enhancements. Players without a weapon are
        // not counted, so the flag passed to generation is false only when this count reaches the
        // number of spawners.
        int withoutGoodSkillCount = 0;
        
        foreach (var player in NetworkServer.connections)
        {
            if (player.Value.identity)
            {
                WeaponControllerSimple weaponController = player.Value.identity.GetComponent<WeaponControllerSimple>();
                if (weaponController && weaponController.currentWeapon)
                {
                    WeaponEntity weaponEntity = WeaponDatabase.FindWeaponById(weaponController.currentWeapon.entityId);
                    if (weaponEntity)
                    {
                        var enhances = WeaponDatabase.GetWeaponEnhancements(weaponEntity.id);
                        if (enhances == null || enhances.Count == 0)
                        {
                            withoutGoodSkillCount++;
                        }
                    }
                }
            }
        }
        Debug.Log($"무기를 MAX까지 강화한 플레이어 수: {withoutGoodSkillCount}, 현재 플레이어 수: {PlayerSpawner.MultiplayerList.Count}");

        sortedStages.Add(stage.name);
        // Appends the stage to the saved list in the StageName{n} format that LoadDungeon reads
        // back.
        int count = SaveManager.CurrentRun.GetInt("StagesCount", 0);
        SaveManager.CurrentRun.SetInt("StagesCount", count + 1);
        SaveManager.CurrentRun.SetString($"StageName{count}", stage.name);

        bool enhancedDisturbance = Race ? Race.enhancedDisturbance : false;
        int optionalBoss = 0;
        if (hardModeEnvironment.TryGetValue("ALLBOSS", out int hardModeAllBoss))
        {
            optionalBoss = hardModeAllBoss;
            Debug.Log("hardModeAllBoss: " + optionalBoss);
        }

        // The stage is recorded at the current order, and the order is then advanced by the
        // GenerateStage call below.
        stageProgress[stage.name] = stageOrder;
        int miracleTravelCounter = SaveManager.CurrentRun.GetInt("MiracleTravelCounter", 0);
        // The miracle argument stays true until a miracle floor has been entered this run (see the
        // counter kept in Update).
        FloorData[] floors = stage.GenerateStage(this, stageSeedRand.Next(), stageOrder++, (miracleTravelCounter == 0), (withoutGoodSkillCount < PlayerSpawner.MultiplayerList.Count), enhancedDisturbance, bossGenerateParameter, optionalBoss);
        foreach (FloorData floor in floors)
        {
            AddToGeneratedFloor(floor);
        }
        // The first generated floor becomes the stage head. It is stored under the requested name
        // and saved as StageHead_ for restore.
        if (floors.Length > 0)
        {
            eachStageHeads.Add(stageName, floors[0]);
            SaveManager.CurrentRun.SetString("StageHead_" + stageName, floors[0].guid);
        }
    }

    [Server]
    public void CanEnterDungeon(Action<bool, Dictionary<int, List<string>>> result)
    {
        // Asks every client whether it may enter and reports once through the callback. A call
        // made while a poll is pending is dropped, and its callback is never invoked.
        if (validateProgressWaiting)
        {
            return;
        }
        Debug.Log("CanEnterDungeon Started");
        validateProgressWaiting = true;
        validateProgressCallback = result;
        validateProgressResults.Clear();
        allClientsQuestNodeID.Clear();
        RpcValidateProgress();
    }

    /// <summary>
    /// These four fields hold the state of one pending poll. CmdSendProgressValidationRequest fills
    /// them and resets them when the poll completes.
    /// </summary>
    private bool validateProgressWaiting = false;
    Action<bool, Dictionary<int, List<string>>> validateProgressCallback = null;
    private Dictionary<int, bool> validateProgressResults = new();
    private Dictionary<int, List<string>> allClientsQuestNodeID = new();
    [ClientRpc]
    void RpcValidateProgress()
    {
        // Each client with a current player reports. Quest nodes are checked only at main quest
        // progress 11, and any node flagged mustBeCompletedInTown blocks entry.
        if (CombatManager.Instance && CombatManager.Instance.CurrentPlayer)
        {
            List<string> currentDoingQuestNodes = new List<string>();
            bool canEnter = true;
            if (CombatManager.Instance.CurrentPlayer.localDataStorage.mainQuestProgress == 11)
            {
                var currentMainQuestNodes = CombatManager.Instance.CurrentPlayer.localDataStorage.GetCurrentMainQuestNode();
                if (currentMainQuestNodes.Count > 0)
                {
                    foreach (var mqNode in currentMainQuestNodes)
                    {
                        if (mqNode.mustBeCompletedInTown) //나중에 마을에 도착해서 스토리를 진행하는 노드일 때 이 불값을 참으로 만들어 더 이상 전투에 나서지 않도록 하자
                        {
                            canEnter = false;
                        }
                        currentDoingQuestNodes.Add(mqNode.nodeID);
                    }
                }
            }
            CmdSendProgressValidationRequest(CombatManager.Instance.CurrentPlayer.spawner.currentPlayerIdx, canEnter, currentDoingQuestNodes.ToArray());
        }
    }

    [Command(requiresAuthority = false)]
    void CmdSendProgressValidationRequest(int playerIndex, bool canEnterDungeon, string[] currentDoingQuestNodes)
    {
        // Replies outside a poll, and repeated replies from one player index, are ignored. Quest
        // nodes are kept only for players who sent some.
        if (!validateProgressWaiting)
        {
            return;
        }
        try
        {
            if (validateProgressResults.TryGetValue(playerIndex, out bool result))
            {
                return;
            }
            if (currentDoingQuestNodes != null && currentDoingQuestNodes.Length > 0)
            {
                allClientsQuestNodeID.Add(playerIndex, new List<string>(currentDoingQuestNodes));
            }
            validateProgressResults.Add(playerIndex, canEnterDungeon);
            // Completes when the number of distinct replies equals the server's connection count.
            // The result is true only if every reply allowed entry. It then invokes the callback
            // once and clears the poll state.
            if (validateProgressResults.Count == NetworkServer.connections.Count)
            {
                bool andAllJoined = true;
                foreach (var pair in validateProgressResults)
                {
                    if (pair.Value == false)
                    {
                        andAllJoined = false;
                        break;
                    }
                }
                validateProgressCallback?.Invoke(andAllJoined, allClientsQuestNodeID);
                validateProgressCallback = null;
                validateProgressResults.Clear();
                allClientsQuestNodeID.Clear();
                validateProgressWaiting = false;
                Debug.Log("CanEnterDungeon Ended, andAllJoined: " + andAllJoined);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError(e.StackTrace);
        }
    }

    [ClientRpc]
    void RpcFoundHiddenRoom()
    {
        // Unlocks the achievement on every client that receives the call.
        AchievementManager.UnlockAchievement("FOUND_HIDDEN_ROOM");
    }
    
    #region helper
    public bool IsInMultiZone(PlayerAvatar avatar)
    {
        // True only when the avatar stands on the floor named "MultiZone". It is false for a null
        // avatar or when that floor was not generated.
        if (avatar == null)
        {
            return false;
        }
        FloorData multiZone = FindFloorByName("MultiZone");
        if (multiZone != null && avatar.currentFloorGuid == multiZone.guid)
        {
            return true;
        }
        return false;
    }

    public List<FloorData> GetAllFloorInStage(string stageName)
    {
        // Linear scan over all generated floors. It returns an empty list when none match.
        var list = new List<FloorData>();
        foreach (var dict in generatedFloors)
        {
            if (dict.Value.stageName == stageName)
            {
                list.Add(dict.Value);
            }
        }
        return list;
    }

    public FloorData FindHomeFloor()
    {
        // Returns the generated floor named by the race's startingFloorNameFromMultiZone, or null
        // if there is none or the race is unknown.
        RaceEntity currentGame = RaceDatabase.FindById(raceId);
        if (currentGame)
        {
            return generatedFloors.Values.FirstOrDefault(dict => dict.name == currentGame.startingFloorNameFromMultiZone);
        }
        Debug.LogError($"Race {raceId} not found");
        return null;
    }

    public FloorData FindFloorByName(string name)
    {
        // Returns the first floor with this display name, or null. Names are not keys, so with
        // duplicates the result depends on enumeration order.
        return generatedFloors.Values.FirstOrDefault(dict => dict.name == name);
    }

    public StageEntity FindStage(string name)
    {
        // Checks the lobby stage, then the main stages, then the side stages. It returns null when
        // no stage has the name.
        if (name == Race.lobbyStage.name)
        {
            return Race.lobbyStage;
        }
        var stage = Race.stages.FirstOrDefault(dict => dict.name == name);
        if (stage != null)
        {
            return stage;
        }
        return Race.sideStages.FirstOrDefault(dict => dict.name == name);
    }

    public int GetStageProgress(string name)
    {
        // Returns -1 and logs an error when the stage was never generated or restored.
        if (stageProgress.TryGetValue(name, out var progress))
        {
            return progress;
        }
        Debug.LogError("Stage progress not found for " + name);
        return -1;
    }
    #endregion

    #region Server -> Client

    [Server]
    public void SetTime(float t)
    {
        // Subtracts 1 once at most. For example, 1.3 becomes 0.3, but 2.5 becomes 1.5.
        timeInWorld = t;
        if (timeInWorld > 1f)
        {
            timeInWorld -= 1f;
        }
    }

    void HandleTimeInWorld(float oldValue, float newValue)
    {
        // Runs on clients as the SyncVar hook and moves the sun and moon cycle to the new time.
        GameCamera.Instance.sunAndMoon.dayCycle.SetCurTime(newValue);
    }

    [Server]
    public void FoundHiddenRoom()
    {
        // Server-side entry point that broadcasts the hidden-room achievement to all clients.
        RpcFoundHiddenRoom();
    }

    #endregion

    #region Floor Allocate
    public void MoveFloor(PlayerAvatar avatar, string floorGuid, string spawnPoint = "FLOORSTARTING", int loadingScreen = 0, bool recordHistory = true, bool allowSave = true, bool keepPrevFloor = false, bool randomPosition = false)
    {
        // The host queues the move directly, and a client sends it to the server as a command.
        if (isServer)
        {
            LocalMoveFloor(avatar, floorGuid, spawnPoint, loadingScreen, recordHistory, allowSave, keepPrevFloor, randomPosition);
        }
        else
        {
            CmdMoveFloor(avatar, floorGuid, spawnPoint, loadingScreen, recordHistory, allowSave, keepPrevFloor,randomPosition);
        }
    }

    #region client->server

    [Command(requiresAuthority = false)]
    void CmdMoveFloor(PlayerAvatar avatar, string floorGuid, string spawnPoint, int loadingScreen, bool recordHistory, bool allowSave, bool keepPrevFloor, bool randomPosition, NetworkConnectionToClient sender = null)
    {
        // Any client may call this, but only for an avatar owned by that client's own connection.
        // Anything else is dropped.
        if (!avatar || avatar.connectionToClient != sender)
            return;
        LocalMoveFloor(avatar, floorGuid, spawnPoint, loadingScreen, recordHistory, allowSave, keepPrevFloor, randomPosition);
    }
    #endregion

    #region Server ->Client

    [Server]
    public void MoveTogether(string guid, string spawnPoint, int loadingScreen, bool fromWorldmapPanel, bool randomPosition)
    {
        // Queues a move for every connected player's avatar to the same floor, with history and
        // saving on and previous floors released.
        foreach (var player in NetworkServer.connections)
        {
            if (player.Value.identity)
            {
                PlayerAvatar avatar = player.Value.identity.GetComponent<PlayerAvatar>();
                if (avatar)
                {
                    MoveFloor(avatar, guid, spawnPoint, loadingScreen, true, true, false, randomPosition);
                }
            }
        }
        RuntimeFactionManager.Instance.ResetTempEnemyRelation();
    }

    [Server]
    void LocalMoveFloor(PlayerAvatar avatar, string floorGuid, string spawnPoint, int loadingScreen, bool recordHistory, bool allowSave, bool keepPrevFloor, bool randomPosition)
    {
        // A second move for the same avatar is logged but still queued.
        foreach (var item in travelingTransactions)
        {
            if (item.avatar == avatar)
            {
                Debug.LogError($"{avatar}는 이미 트랜잭션 대기열에서 이동을 기다리고 있음. 에러 수정 필요.");
            }
        }

        // Field values here set how Update handles arrival: whether history is recorded, whether a
        // save is made, whether the floor left behind is released and whether the spawn point is
        // scattered.
        TravelingTransaction transaction = new TravelingTransaction
        {
            avatar = avatar,
            floorGuid = floorGuid,
            spawnPoint = spawnPoint,
            recordHistory = recordHistory,
            allowSave = allowSave,
            keepPrevFloor = keepPrevFloor,
            randomPosition = randomPosition
        };
        travelingTransactions.Add(transaction);
        
        if (avatar.isLocalPlayer)
        {
            IsHostTraveling = true;
        }
        // These changes are undone when Update completes the move. The canBeTarget counter is
        // lowered here and raised back there.
        avatar.NetworkcanBeTarget--;
        avatar.StartInvulnerable();
        avatar.NetworkloadingScreenType = loadingScreen;

        // Loading screens 1..998 lengthen the wait: type 4 adds 4 s (5 s in total), the others add
        // 3 s (4 s). A value of 0, or 999 and above, keeps the base 1 s.
        if (loadingScreen > 0 && loadingScreen < 999)
        {
            if (loadingScreen == 4)
            {
                transaction.waitTimer.time += 4;
            }
            else
            {
                transaction.waitTimer.time += 3;
            }
        }

        // Starts building the destination if it does not exist yet. Update polls it until
        // GenerateSuccess.
        FloorAlloc(floorGuid);
    }
    [Server]
    public void FloorAlloc(string guid) // 이미 만들어진 floor라면 이 함수 호출을 씹습니다.
    {
        // An unknown guid is logged, and nothing is built.
        if (!generatedFloors.TryGetValue(guid, out FloorData floor))
        {
            Debug.LogError($" floor alloc 실패. (guid : {guid})");
            return;
        }

        foreach (var floorGen in FloorGenerator.FloorGenerators)
        {
            if(floorGen.guid == guid)
            {
                return;
            }
        }

        // Pocket dimension roll: only after more than 5 deaths and before the dimension was met
        // this run. The roll is Random(seed + 1) scaled to 0..100 against the environment percent,
        // which defaults to 1.
        int pocketRoll = 0;
        int deathCount = SaveManager.Current.GetInt("DeathCount", 0);
        if(deathCount > 5)
        {
            if (!SaveManager.CurrentRun.GetBool("PocketDimensionMet", false))
            {
                var rand = new System.Random(floor.seed + 1);
                double value = rand.NextDouble() * 100; // 0-100 범위로 변환
                int pocketPercent = dungeonEnvironment.GetValueOrDefault("PocketDimensionPercent", 1);
                if (value < pocketPercent)
                {
                    pocketRoll = 1;
                }
            }
        }

        int itemBoxRoll = 0;

        // The item box chance uses the highest Luck among players, capped at 20. For example, Luck
        // 10 gives 4.5 %. Random(seed) makes the roll repeatable for the same floor.
        int playerLuck = 0;
        foreach (var item in PlayerSpawner.MultiplayerList)
        {
            playerLuck = Mathf.Max(playerLuck, item.PlayerAvatar.GetCustomStat(ECustomStat.Luck));
        }
        playerLuck = Mathf.Min(playerLuck, 20);
        double rate = 4 + (0.05 * playerLuck); // Luck이 20이면 5%
        var rand2 = new System.Random(floor.seed);
        double randomValue = rand2.NextDouble() * 100; // 0-100 범위로 변환
        if (randomValue < rate)
        {
            itemBoxRoll = 1;
        }

        // The network prefab is found by asset id and placed at 500 units per global grid step.
        // For example, grid (2, -1) lands at (1000, -500).
        GameObject go = Instantiate(NetworkManager.singleton.spawnPrefabs.Find(p => {
            if (p)
            {
                return p.GetComponent<NetworkIdentity>().assetId == floor.prefabAssetId;
            }
            return false;
        }), new Vector3((float)floor.globalX * 500, (float)floor.globalY * 500), Quaternion.identity);
        FloorGenerator floorGenerator = go.GetComponent<FloorGenerator>();
        // The floor is connected to its data and rolls before spawning, and generation is
        // requested only after it exists on the network.
        floorGenerator.Connect(floor, floor.seed, itemBoxRoll, pocketRoll);
        NetworkServer.Spawn(go);
        floorGenerator.NetworkrequestGeneration = true;
    }

    [ClientRpc]
    public void RpcBroadcastPlayerLeave(string name, uint netId)
    {
        // Every client logs the player's name in place of the PLAYER keyword.
        GameLogWriter.Instance.WriteLog(Loc.Convert(multiplayerMessage_Leave.ToString(), "PLAYER", name), UnityEngine.Color.yellow);
    }

    [ClientRpc]
    public void RpcBroadcastChintamani(UnitAvatar avatar)
    {
        // Only the client that owns the avatar shows the log line and the system message.
        if (avatar.isOwned)
        {
            GameLogWriter.Instance.WriteLog(message_Chintamani.ToString(), UnityEngine.Color.yellow);
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(message_Chintamani.ToString(), 2.7f, false);
        }
    }
    #endregion

    #endregion

    #region Traveler

    [Server]
    public void SpawnTravelers(FloorGenerator floor, Vector2 position)
    {
        // The index is advanced before any check, so a failed or disabled attempt still uses up
        // that group. With two groups, the first two calls use groups 0 and 1, and any later call
        // only logs a warning.
        Debug.Log("여행자 생성 시도");
        lastMetTravelerIdx++;
        if (lastMetTravelerIdx >= travelerTable.Count)
        {
            Debug.LogWarning("여행자 생성 실패 : 생성 가능한 여행자 목록 없음");
            return;
        }
        TravelersGroup groupData = travelerTable[lastMetTravelerIdx];
        if (!groupData.enabled)
        {
            Debug.LogWarning("여행자 생성 실패 : 비활성화 된 여행자임");
            return;
        }
        for (int i = 0; i < groupData.travelers.Length; i++)
        {
            SocialIDEntity travelerData = groupData.travelers[i];
            // Each member spawns exactly one unit from the position in a random direction, because
            // the offset is normalized.
            GameObject npc = Instantiate(travelerData.avatarPrefab, position + UnityEngine.Random.insideUnitCircle.normalized, Quaternion.identity);
            NetworkServer.Spawn(npc);
            UnitAvatar avatar = npc.GetComponent<UnitAvatar>();
            avatar.SetRandomID(floor.seed);
            avatar.ChangeFaction(travelerData.startingFaction.name);
            npc.GetComponent<UnitAI_NewBasic>().SetSocialID(travelerData.name, 
                                                        travelerData.aName.key, 
                                                        travelerData.personality, 
                                                        travelerData.alignment, 
                                                        travelerData.npcRole.name,
                                                        travelerData.proceduralMerchantType,
                                                        travelerData.startingMoney,
                                                        travelerData.startingItems);
            // Tied to the floor, so the release scan in Update destroys these NPCs with the floor.
            floor.floorRelatedNetworkObjects.Add(npc);
        }
    }

    public void DisableTraveler(string name)
    {
        // Disables every group that contains an NPC with this name, not only the first one.
        for (int travelerIdx = travelerTable.Count -1; travelerIdx >= 0; travelerIdx--)
        {
            TravelersGroup groupData = travelerTable[travelerIdx];
            foreach (SocialIDEntity npc in groupData.travelers)
            {
                if (npc.name == name)
                {
                    groupData.enabled = false;
                    break;
                }
            }
        }
    }

    #endregion

    #region Skip
    [Server]
    public void ClearBossSkipVote()
    {
        // Empties the synced vote list, so clients see the reset.
        bossSkipVoteList.Clear();
    }

    #region Client -> Server
    public void SkipVote(PlayerSpawner id)
    {
        // The host records the vote directly, and a client sends it through the command.
        if (isServer)
        {
            LocalSkipVote(id);
        }
        else
        {
            CmdSkipVote(id);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdSkipVote(PlayerSpawner id)
    {
        // Callable without authority by any client, for any spawner it passes.
        LocalSkipVote(id);
    }
    #endregion

    [Server]
    void LocalSkipVote(PlayerSpawner id)
    {
        // A spawner that already voted is not added again.
        if (bossSkipVoteList.Contains(id))
            return;
        bossSkipVoteList.Add(id);
    }
    #endregion

    [Server]
    public bool BreakShieldOfReason(UnitAvatar target)
    {
        // Counts absorbed hits per unit. Hits 1 to 3 play the shield effect, the 4th plays the
        // break effect, and all of these return false. From the 5th hit on it returns true with no
        // effect. A null target returns false.
        if(target == null)
        {
            return false;
        }
        Vector3 position = target.transform.position;
        float centerHeight = target.TopdownActor ? target.TopdownActor.CenterYPos : 0f;
        if (!protectionOfRationalTable.ContainsKey(target))
        {
            protectionOfRationalTable[target] = 1;
            RpcActivateShieldOfReason(position, centerHeight);
        }
        else
        {
            if (protectionOfRationalTable[target] >= 4)
            {
                return true;
            }
            else
            {
                if(++protectionOfRationalTable[target] >= 4)
                {
                    RpcBreakShieldOfReason(position, centerHeight);
                }
                else
                {
                    RpcActivateShieldOfReason(position, centerHeight);
                }
            }
        }
        return false;
    }
    [ClientRpc]
    void RpcActivateShieldOfReason(Vector2 position, float height)
    {
        // Plays the shield sound and effect at the unit's center height.
        RuntimeManager.PlayOneShot(protectionOfRationalSoundEvent, position);
        SpriteFx fx = SpriteFx.Pool.Spawn(protectionOfRationalFxPrefab, position);
        fx.SetBodyYPos(height);

        // Single-player only: on the third activation seen by this peer, and once per save
        // profile, the tutorial opens. The host pauses time until the box is confirmed.
        if (PlayerSpawner.MultiplayerList.Count == 1 && ++protectionOfRationalTutorialCounter > 2 && SaveManager.Current.GetBool("ProtectionOfRationalTutorial", true))
        {
            if (isServer)
            {
                GameTimeManager.Instance.Pause();
            }
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(protectionOfRationalTutorialTitle.ToString(), protectionOfRationalImagePrefab, protectionOfRationalTextPrefab, () =>
            {
                if (isServer)
                {
                    GameTimeManager.Instance.ResetTimeScaleTo1();
                }
            });
            SaveManager.Current.SetBool("ProtectionOfRationalTutorial", false);
            SaveManager.Save(cloudSave: true, cloudSave_Advanced: false);
        }
    }
    [ClientRpc]
    void RpcBreakShieldOfReason(Vector2 position, float height)
    {
        // Same as the shield effect, but the break tutorial shows on the first break rather than
        // the third.
        RuntimeManager.PlayOneShot(breakProtectionSoundEvent, position);
        SpriteFx fx = SpriteFx.Pool.Spawn(breakProtectionFxPrefab, position);
        fx.SetBodyYPos(height);

        if (PlayerSpawner.MultiplayerList.Count == 1 && SaveManager.Current.GetBool("ProtectionOfRationalBrokenTutorial", true))
        {
            if (isServer)
            {
                GameTimeManager.Instance.Pause();
            }
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(protectionOfRationalBrokenTutorialTitle.ToString(), protectionOfRationalBrokenImagePrefab, protectionOfRationalBrokenTextPrefab, () =>
            {
                if (isServer)
                {
                    GameTimeManager.Instance.ResetTimeScaleTo1();
                }
            });
            SaveManager.Current.SetBool("ProtectionOfRationalBrokenTutorial", false);
            SaveManager.Save(cloudSave: true, cloudSave_Advanced: false);
        }
    }

    public void ChoiceLog(string avatarName, string choiceLocKey)
    {
        // Only the server broadcasts. A call on a pure client does nothing.
        if (isServer)
            RpcChoiceLog(avatarName, choiceLocKey);
    }
    [ClientRpc]
    void RpcChoiceLog(string avatarName, string choiceLocKey)
    {
        // Fills the NAME and CHOICE keywords; the choice is localized from its key on each client.
        Loc.KeywordValue[] keywords = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("NAME", avatarName),
            new Loc.KeywordValue("CHOICE", Loc.@_(choiceLocKey))
        };
        GameLogWriter.Instance.WriteLog(Loc.Convert(multiplayerMessage_Choice.ToString(), keywords), Color.white);
    }

    #region Issued Instance ID
    public int GenerateInstanceID(System.Random rand)
    {
        // Draws until it gets a value that is not -1 and was not issued before. HashSet.Add
        // returns false for a repeat. Every draw advances the caller's generator, so a repeat uses
        // up extra values.
        int val;
        do
        {
            val = rand.Next();
        } while (val == -1 || !issuedInstanceID.Add(val));
        return val;
    }
    #endregion

    #region RPCs
    #region Bullet
    [Server]
    public void BroadcastAttackBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string bulletName, Vector3 position, float angle, int bodyMaterial)
    {
        // Server-side entry point that relays a bullet hit's sound and effect to all clients.
        RpcAttackBullet(ownerNetId, canBeTransparentOnMultiplayer, bulletName, position, angle, bodyMaterial);
    }
    [ClientRpc]
    void RpcAttackBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string bulletName, Vector3 position, float angle, int bodyMaterial)
    {
        // Uses the pooled prefab only as a template for its sound and effect settings.
        Bullet bullet = Bullet.Pool.GetPrefab(bulletName);
        if (bullet)
        {
            if (!bullet.attackSucceededSoundEvent.IsNull)
            {
                EventInstance instance = FMODUnity.RuntimeManager.CreateInstance(bullet.attackSucceededSoundEvent);
                // The hit material is passed to the FMOD event's "Material" parameter. The
                // instance is released right after it starts, so it is freed once it finishes
                // playing.
                instance.setParameterByName("Material", bodyMaterial);
                instance.set3DAttributes(position.To3DAttributes());
                instance.start();
                instance.release();
            }
            if (bullet.attackSucceededFxPrefab)
            {
                var fxInstance = SpriteFx.Pool.Spawn(bullet.attackSucceededFxPrefab, position);
                // The effect angle gets a random error of up to half the spread in each direction.
                // For example, a spread of 20 gives ±10 degrees.
                var randomAngleError = bullet.attackSucceededFxAngleError * .5f;
                fxInstance.SetRotation(new Vector3(0f, 0f, angle + bullet.attackSucceededFxAngleOffset + UnityEngine.Random.Range(-randomAngleError, randomAngleError)));
                if (canBeTransparentOnMultiplayer && GameCamera.Instance && GameCamera.Instance.Observer)
                {
                    // Uses index 1 when the viewing player fired the bullet and 0 otherwise.
                    int authIndex = GameCamera.Instance.Observer.netId != ownerNetId ? 0 : 1;
                    fxInstance.SetTransparentOnMultiplayer(true, authIndex);
                }
            }
        }
    }

    [Server]
    public void BroadcastDestroyBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string bulletName, Vector3 position, float height, float angle)
    {
        // Server-side entry point that relays a bullet's destroy visuals to all clients.
        RpcBulletDestroyed(ownerNetId, canBeTransparentOnMultiplayer, bulletName, position, height, angle);
    }
    [ClientRpc]
    void RpcBulletDestroyed(uint ownerNetId, bool canBeTransparentOnMultiplayer, string bulletName, Vector3 position, float height, float angle)
    {
        Bullet bullet = Bullet.Pool.GetPrefab(bulletName);
        // Only bullets that have a destroy module show anything.
        if (bullet && bullet.DestroyModule)
        {
            bullet.DestroyModule.CreateDestroyVisualOnClient(ownerNetId, canBeTransparentOnMultiplayer, position, height, angle);
        }
    }
    #endregion

    #region Flame Ground

    [Server]
    public void CreateFlameGround(UnitAvatar owner, Vector2 position, float radius, int tickDuration)
    {
        // Nothing is created while the game is paused.
        if (Time.timeScale <= float.Epsilon)
        {
            return;
        }
        // Scales by the owner's flame-ground percentages. For example, radius 2 at 150 % gives 3,
        // and 8 ticks at 125 % gives 10.
        if (owner && owner.HasFlameGround())
        {
            radius = radius * owner.GetFlameGround().rangePercent / 100f;
            tickDuration = (int)(tickDuration * owner.GetFlameGround().durationPercent / 100f);
        }
        RpcCreateFlameGround(owner, position, radius, tickDuration);
    }

    [ClientRpc]
    void RpcCreateFlameGround(UnitAvatar owner, Vector2 position, float radius, int tickDuration)
    {
        // Every peer, the host included, keeps its own copy of the area for ticking and drawing.
        var area = new FlameArea(owner, position, radius, tickDuration);
        currentFlameAreas.Add(area);
        DrawFlameGroundFx(area, 1);
    }

    /// <summary>
    /// One burning circle with its owner and the number of 0.25 s ticks it has left.
    /// </summary>
    class FlameArea
    {
        public UnitAvatar owner;
        public Vector2 position;
        public float radius;
        public int TickDuration { get; private set; }
        public FlameArea(UnitAvatar owner, Vector2 position, float radius, int tickDuration)
        {
            this.owner = owner;
            this.position = position;
            this.radius = radius;
            TickDuration = tickDuration;
        }

        /// <summary>
        /// Counts down one tick and reports expiry once the count reaches zero or below.
        /// </summary>
        public bool UseTick()
        {
            TickDuration--;
            return TickDuration <= 0;
        }
    }

    /// <summary>
    /// One unit to damage in the current flame tick, with the area owner credited.
    /// </summary>
    class FlameAreaDamageRequest
    {
        public UnitAvatar owner;
        public CombatBehaviour hitTarget;
    }

    [Client]
    void DrawFlameGroundFx(FlameArea area, int direction)
    {
        // Snaps the center to the 0.5-unit grid and covers a 2r by r box of cells, drawing those
        // that pass the ellipse test. Direction +1 adds the area to each cell and -1 takes it
        // away.
        var pos = area.position;
        var posX = Mathf.RoundToInt(pos.x / 0.5f);
        var posY = Mathf.RoundToInt(pos.y / 0.5f);

        var countX = Mathf.CeilToInt(area.radius * 2f / 0.5f);
        var countY = Mathf.CeilToInt(area.radius / 0.5f);

        // A small area, for example radius 0.25 (countX 1, countY 1), marks only its center cell.
        if(countX <= 1 && countY <= 1)
        {
            CreateFlameGroundFx(posX, posY, direction);
            return;
        }

        var startX = posX;
        var startY = posY;
        if (countX > 1)
        {
            startX -= countX / 2;
        }
        if (countY > 1)
        {
            startY -= countY / 2;
        }

        // The 2 by 1 case, for example radius 0.5, marks both cells without the ellipse test:
        // columns posX-1 and posX on row posY.
        bool isAnimalRange = countX == 2 && countY == 1;

        for (var x = startX; x < startX + countX; x++)
        {
            for (var y = startY; y < startY + countY; y++)
            {
                if (isAnimalRange || IsInsideEllipse(new Vector2((float)posX, (float)posY), area.radius * 2f, area.radius, x, y))
                {
                    CreateFlameGroundFx(x, y, direction);
                }
            }
        }
    }

    [Client]
    void CreateFlameGroundFx(int x, int y, int direction)
    {
        // The jitter step is 0.0625. Integer Random.Range excludes its upper bound, so x moves by
        // -2..1 steps and y by -2..0 steps.
        var halfValue = 0.5f * 0.25f * 0.5f;
        var fx_X = x * 0.5f + 0.25f;
        var fx_Y = y * 0.5f + 0.25f;
        // Cells blocked by a character-blocking collider are skipped, both when adding and when
        // removing.
        if (!Physics2D.OverlapPoint(transform.position + new Vector3(fx_X, fx_Y), CombatManager.BlockCharacterLayerMask)) 
        {
            // 염구 필드 안에 명대 액터나 상세 벽 등이 다른 콜라이더로 안 가림
            flameGroundHash.TryGetValue(new Vector2Int(x, y), out int exist);
            // Adds this area's share to the cell count. A positive count needs a live effect, and
            // a new one is spawned if the cell has none or its effect is inactive.
            var after = exist + direction;
            flameGroundHash[new Vector2Int(x, y)] = after;
            if(after > 0)
            {
                if (!flameFx.ContainsKey(new Vector2Int(x, y))
                    || flameFx[new Vector2Int(x, y)] == null
                    || !flameFx[new Vector2Int(x, y)].gameObject.activeSelf)
                {
                    var newfx = flameGroundFxPool.Spawn(transform.position + new Vector3(fx_X + UnityEngine.Random.Range(-2, 2) * halfValue, fx_Y + UnityEngine.Random.Range(-2, 1) * halfValue));
                    flameFx[new Vector2Int(x, y)] = newfx;
                }
            }
            else if (flameFx.ContainsKey(new Vector2Int(x, y)))
            {
                // When the count drops to zero or below, a fade effect replaces the flame and the
                // cell's entry is removed.
                if (flameFx[new Vector2Int(x, y)] != null)
                {
                    flameGroundFadeFxPool.Spawn(flameFx[new Vector2Int(x, y)].transform.position);
                    var prefab = flameFx[new Vector2Int(x, y)];
                    prefab.Despawn();
                }
                flameFx.Remove(new Vector2Int(x, y));
            }
        }
    }
    #endregion
    #endregion

    public void RequestLeaveOnHost()
    {
        // Picked up by the server part of Update, which waits for every player to be ready.
        requestLeaveOnHost = true;
    }

    #region Save
    void HandleStartFloorAfterSavingServerside(bool allowSave, string floorGuid, bool runStarted)
    {
        // Runs on each arrival in a started run, so the percent grows each time. Deaths mod 5
        // equal to 0 add 5, and equal to 2 add 1, starting from 1 when unset. For example, 10
        // deaths on an unset value gives 6. The traveler index is saved at the same time.
        if (runStarted)
        {
            int deathCount = SaveManager.Current.GetInt("DeathCount", 0) % 5;
            int pocketDimensionfractionCount = dungeonEnvironment.GetValueOrDefault("PocketDimensionPercent", 1);
            switch (deathCount)
            {
                case 0: 
                    dungeonEnvironment["PocketDimensionPercent"] = pocketDimensionfractionCount + 5; break;
                case 2: 
                    dungeonEnvironment["PocketDimensionPercent"] = pocketDimensionfractionCount + 1; break;
            }
            SaveManager.CurrentRun.SetInt("LastMetTravelerIdx", lastMetTravelerIdx);
            Debug.Log("여행자 생성 카운트 저장 : " + lastMetTravelerIdx);
        }
    }

    void SaveCurrentSessionData(string currentFloorGuid)
    {
        // Writes play time, the last floor, issued ids, item stats and environment flags in the
        // indexed key format LoadDungeon reads. Each count key limits what is read back, so
        // leftover keys with higher indices are ignored.
        SaveManager.CurrentRun.SetFloat("PlayTime", playedRealtimeClientside);
        SaveManager.CurrentRun.SetBool("CountPlayTime", countPlayedRealtimeClientside);

        foreach (var kv in eachPlayersPosition)
        {
            SaveManager.CurrentRun.SetString($"LastFloorGuid", currentFloorGuid);
        }

        SaveManager.CurrentRun.SetInt("IssuedItemInstanceIDCount", issuedInstanceID.Count);
        var idx = 0;
        foreach(var kv in issuedInstanceID)
        {
            SaveManager.CurrentRun.SetInt($"IssuedItemInstanceID{idx}", kv);
            idx++;
        }

        SaveManager.CurrentRun.SetInt("GlobalItemStatCount", globalItemStatTable.Count);
        idx = 0;
        foreach (var kv in globalItemStatTable)
        {
            SaveManager.CurrentRun.SetString($"GlobalItemStatCount{idx}_Key", kv.Key);
            SaveManager.CurrentRun.SetString($"GlobalItemStatCount{idx}_Value", kv.Value);
            idx++;
        }
        
        SaveManager.CurrentRun.SetInt("DungeonEnvironmentCount", dungeonEnvironment.Count);
        idx = 0;
        foreach (var kv in dungeonEnvironment)
        {
            SaveManager.CurrentRun.SetString($"DungeonEnvironment{idx}_Key", kv.Key);
            SaveManager.CurrentRun.SetInt($"DungeonEnvironment{idx}_Value", kv.Value);
            idx++;
        }
    }
    #endregion

    #region Multiplayer Buffer
    [Client]
    public void Chat(PlayerAvatar avatar, string name, string message)
    {
        // server
        if (isServer)
        {
            RpcChat(avatar, name, message);
        }
        else
        {
            CmdChat(avatar, name, message);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdChat(PlayerAvatar avatar, string name, string message)
    {
        // Callable without authority. The server relays the text to every client as given.
        RpcChat(avatar, name, message);
    }

    [ClientRpc]
    void RpcChat(PlayerAvatar avatar, string name, string message)
    {
        // Each client logs the line and shows a bubble over the speaker when that avatar exists
        // there.
        string text = name + " : " + message;
        Debug.Log(text);
        GameLogWriter.Instance.WriteLog(text, UnityEngine.Color.cyan);

        if (avatar)
        {
            avatar.CreateChatBubble(message);
        }
    }

    #endregion

    #region Crime
    public void NPCDeadCheckServerside(UnitAI_NewBasic npc, DamageInstance damageInstance)
    {
        // A kill counts as a crime only when a player-faction unit kills an NPC that has a social
        // id and whose faction's relation to the player is above 21.
        if (damageInstance == null)
            return;

        if (npc && npc.Avatar && !string.IsNullOrWhiteSpace(npc.socialID) && damageInstance.origin)
        {
            if (damageInstance.origin is UnitAvatar origin && origin.faction == "Player")
            {
                if (RuntimeFactionManager.Instance.GetRelationValue(npc.Avatar.faction, "Player") > 21)
                {
                    Debug.Log("Crime");
                    foreach (var player in PlayerSpawner.MultiplayerList)
                    {
                        if (player && player.PlayerAvatar)
                        {
                            // Every player gets the crime debuff, even in safe mode, not only the
                            // killer.
                            player.PlayerAvatar.ApplyBuff(crimeDebuff, 1f, null, ignoreSafeMode: true);
                        }
                    }

                    // Killing a merchant makes both sides hostile at -100. It sets the RedMerchant
                    // flag, which is saved and makes LoadDungeon apply the hostility again on
                    // restore.
                    if (npc.Avatar.faction == "Merchant")
                    {
                        RuntimeFactionManager.Instance.SetRelationValue("Merchant", "Player", -100);
                        RuntimeFactionManager.Instance.SetRelationValue("Player", "Merchant", -100);
                        RpcMerchantsHostileChange();
                        dungeonEnvironment["RedMerchant"] = 1;
                    }

                    // Counts crimes for the current run in the run save.
                    var crimeCount = SaveManager.CurrentRun.GetInt("CrimeCount", 0);
                    SaveManager.CurrentRun.SetInt("CrimeCount", crimeCount + 1);
                }
            }
        }
    }
    [ClientRpc]
    void RpcMerchantsHostileChange()
    {
        // Shows the merchant hostility message on every client for 3 seconds.
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(factionHostileChangeMessage_Merchant.ToString(), 3f, false);
    }

    #endregion

    #region Chain Lightning


    public void CreateChainLightning(int count, string damageId, float originDamage, UnitAvatar owner, UnitAvatar hitTarget)
    {
        // Runs the chain as a coroutine on this object, so it stops if this object is destroyed.
        StartCoroutine(CreateChainLightningCoroutine(count, damageId, originDamage, owner, hitTarget));
    }

    private IEnumerator CreateChainLightningCoroutine(int count, string damageId, float originDamage, UnitAvatar owner, UnitAvatar hitTarget)
    {
        List<UnitAvatar> alreadyHitList = new List<UnitAvatar>();
        UnitAvatar lastHitUnit = hitTarget;
        // Makes up to count jumps, 0.05 s apart. It stops early when the owner or the first target
        // is gone or no new target is found. Units already hit and the first target are never
        // chosen again.
        for (int i = 0; i < count; i++)
        {
            if (!owner || !hitTarget)
            {
                yield break;
            }

            // If the last unit hit no longer exists, the jump starts from the first target's
            // center.
            Vector2 lastHitPos = (lastHitUnit ? lastHitUnit.TopdownActor.Position_Center : hitTarget.TopdownActor.Position_Center);
            UnitAvatar destination = SearchTargetForChainLightning(alreadyHitList, owner, lastHitPos, hitTarget);
            if (!destination)
            {
                yield break;
            }

            // Knockback points from the first target toward the new one, not from the previous
            // link.
            Vector3 direction = destination.transform.position - hitTarget.transform.position;
            DamageInstance damageInstance = DamageInstance.GetDamage(owner, damageId, destination.transform.position, owner.GetHostileFactionLayers(),
                originDamage, EDamageType.Projectile, damageFromType: EDamageFromType.None, knockbackDirection: direction.normalized);
            damageInstance.elementalType = EDamageElementalType.Lightning;
            destination.ApplyDamage(damageInstance);

            alreadyHitList.Add(destination);
            RpcCreateChainLightning(owner.netId, lastHitPos, destination.TopdownActor.Position_Center);

            lastHitUnit = destination;
            yield return new WaitForSeconds(.05f);
        }
    }

    [ClientRpc]
    void RpcCreateChainLightning(uint ownerNetId, Vector3 startPos, Vector3 targetPos)
    {
        // Stretches the line effect to the link length and rotates it to face the target.
        Vector3 direction = targetPos - startPos;
        var fx = SpriteFx.Pool.Spawn(chainLightningLineFxPrefab, startPos);
        Vector2 size = fx.animator2D.GetSize();
        size.y = direction.magnitude;
        fx.animator2D.SetSize(size);
        fx.SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(direction)));

        var endpointFx = SpriteFx.Pool.Spawn(chainLightningEndPointFxPrefab, targetPos);
        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            // Uses index 1 when the viewing player owns the chain and 0 otherwise, for both
            // effects.
            int authIndex = GameCamera.Instance.Observer.netId != ownerNetId ? 0 : 1;
            fx.SetTransparentOnMultiplayer(true, authIndex);
            endpointFx.SetTransparentOnMultiplayer(true, authIndex);
        }
        if (!chainLightningSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(chainLightningSoundEvent, targetPos);
        }
    }

    /// <summary>
    /// Shared by every instance and sized for 12 hits per search.
    /// </summary>
    static RaycastHit2D[] chainLightningHits = new RaycastHit2D[12];
    UnitAvatar SearchTargetForChainLightning(List<UnitAvatar> alreadyHitList, UnitAvatar owner, Vector3 fromPosition, UnitAvatar hitTarget)
    {
        // Searches a 6-unit circle around the first target, but picks the candidate nearest to the
        // last hit position. It must be alive, not yet hit, targetable and hostile to the owner's
        // faction.
        int hits = Physics2D.CircleCastNonAlloc(hitTarget.transform.position, 6f, Vector2.zero, chainLightningHits, 0f, CombatManager.Topdown1FLayerMask);
        UnitAvatar destination = null;
        for (int i = 0; i < hits; i++)
        {
            Hitbox hitbox = chainLightningHits[i].transform.GetComponent<Hitbox>();
            if (hitbox)
            {
                CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour();
                if (combatBehaviour)
                {
                    UnitAvatar avatar = combatBehaviour as UnitAvatar;
                    if(avatar && !alreadyHitList.Contains(avatar))
                    {
                        if(!avatar.IsDead && avatar != hitTarget && !avatar.canBeTarget.IsFalse() && CombatManager.ContainsAttackableFaction(avatar.GetHostileFactionLayers(), owner.faction))
                        {
                            if (!destination)
                            {
                                destination = avatar;
                            }
                            else
                            {
                                float prevMagnitude = (destination.transform.position - fromPosition).sqrMagnitude;
                                if ((avatar.transform.position - fromPosition).sqrMagnitude < prevMagnitude)
                                {
                                    destination = avatar;
                                }
                            }
                        }
                    }
                }
            }
        }
        return destination;
    }
    #endregion

    //SKIP/LOBBY
    [ClientRpc]
    public void RpcLobbyCreatedSoJoin(ulong lobbyId)
    {
        // The host already owns the lobby. Only pure clients join the given id.
        if (NetworkServer.active)
        {
            return;
        }
        GameObject go = SingletonObject.Find("SteamManager");
        if (go && API.App.Initialized)
        {
            Debug.Log($"Re-Join to Host's Lobby :{lobbyId}");
            if (go.TryGetComponent<LobbyManager>(out LobbyManager lobbyManager))
            {
                lobbyManager.Join(lobbyId);
            }
        }
    }

    #region FlameGround
    private static bool IsInsideEllipse(Vector2 ellipsePosition, float radiusX, float radiusY, float pointX, float pointY)
    {
        // Inclusive test: normalized squared distances sum to at most 1. For example, with center
        // (0, 0) and radii 4 and 2, the point (2, 1) gives 0.25 + 0.25 = 0.5, so it is inside.
        float normalizedX = (pointX - ellipsePosition.x) / radiusX;
        float normalizedY = (pointY - ellipsePosition.y) / radiusY;
        return (normalizedX * normalizedX + normalizedY * normalizedY) <= 1f;
    }
    #endregion    
    
    #region Item
    [Server]
    public void EnchantOnServer(int instanceId)
    {
        // A missing or non-numeric value counts as 0, so the first enchant stores "1", and "2"
        // becomes "3".
        string key = BuildGlobalItemStatKey(instanceId, "Enchant");
        var enchantCount = 0;
        if (globalItemStatTable.TryGetValue(key, out string str) && int.TryParse(str, out int i))
        {
            enchantCount += i;
        }
        globalItemStatTable[key] = (enchantCount + 1).ToString();
    }

    [Server]
    public void DisenchantOnServer(int instanceId)
    {
        // Lowers the count by one, never below 0. A missing entry is stored as "0".
        string key = BuildGlobalItemStatKey(instanceId, "Enchant");
        var enchantCount = 0;
        if (globalItemStatTable.TryGetValue(key, out string str) && int.TryParse(str, out int i))
        {
            enchantCount = i;
        }
        enchantCount--;
        if (enchantCount < 0)
        {
            enchantCount = 0;
        }
        globalItemStatTable[key] = enchantCount.ToString();
    }

    [Server]
    public void BoundOnServer(int instanceId, int boundedPlayerId)
    {
        // Stores the player id that the item is bound to, replacing any earlier binding.
        string key = BuildGlobalItemStatKey(instanceId, "Bound");
        globalItemStatTable[key] = boundedPlayerId.ToString();
    }

    [Server]
    public void UnboundOnServer(int instanceId)
    {
        // Removing the key is how the item becomes unbound. A missing key is fine.
        string key = BuildGlobalItemStatKey(instanceId, "Bound");
        globalItemStatTable.Remove(key);
    }

    [Server]
    public void OwnRestrictionOnServer(int instanceId, ERestrictedOwnType type)
    {
        // Stores the enum as its integer value.
        string key = BuildGlobalItemStatKey(instanceId, "OwnRestriction");
        globalItemStatTable[key] = ((int)type).ToString();
    }

    public string BuildGlobalItemStatKey(int instanceId, string purpose)
    {
        // For example, instance 42 and purpose "Enchant" give "42/Enchant".
        return instanceId.ToString() + "/" + purpose;
    }

    public string GetGlobalItemStatValue(int instanceId, string purpose)
    {
        // Returns an empty string when no value is stored.
        string key = BuildGlobalItemStatKey(instanceId, purpose);
        if (globalItemStatTable.TryGetValue(key, out string str))
        {
            return str;
        }
        return "";
    }
    #endregion

    [Command(requiresAuthority = false)]
    public void GiveItem(UnitAvatar give, UnitAvatar receive, int entityID, sbyte quantity, NetworkConnectionToClient sender = null)
    {
        // Can be called without authority. When sent by a client, only that client's own avatar
        // may give. A direct call on the server has a null sender and skips the ownership check.
        ItemEntity entity = ItemDatabase.FindItemById(entityID);
        if (!give || !receive || !entity)
            return;
        if (quantity <= 0 || (sender != null && give.connectionToClient != sender))
            return;

        // The amount is capped at what the found stack holds; for example, asking for 5 from a
        // stack of 3 moves 3. The receiver gets the same instance id.
        if (give.Inventory.HasItem(entity, out sbyte x, out sbyte y, out sbyte held))
        {
            quantity = (sbyte)Mathf.Min(quantity, held);
            var item = give.Inventory.FindItem(x, y);
            give.Inventory.DecreaseItemQuantity(x, y, quantity);
            receive.Inventory.AddItem(new ItemMetadata(item.InstanceID, item.EntityID, quantity));
        }
    }
}
