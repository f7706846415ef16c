/*
 * Networked player unit built on UnitAvatar. It reads movement from PlayerLocalDataStorage, passes
 * attack and cast input to the weapon controller, and drives the costume's sprite animator through
 * transition conditions that read flags set by RequestCustomSpriteAnimation. Most requests follow
 * one pattern: a public method runs its server variant directly when on the server, and otherwise
 * sends a [Command]. Results reach clients through SyncVars, synced collections, [ClientRpc]
 * broadcasts or [TargetRpc] replies. The server keeps passive points with their statuses and
 * perks, costume stats and starting items, reroll dice and damage statistics. It also decides
 * whether group stage changes, world-map opening or floor moves may proceed.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// The Unit control system of our players : it makes the link between the inputs sent to the Character, the movements of said Character, and the way it looks (it handles its animation).
/// </summary>
public class PlayerAvatar : UnitAvatar
{
    /// <summary>
    /// Seconds this avatar has spent in a sample build. Update adds Time.deltaTime only on the
    /// host's own avatar, and stops once the end-of-demo box has opened. The flag below records
    /// that, so the box opens a single time.
    /// </summary>
    [Header("Sample Demo Build")]
    public float sampleDemoBuildTimer;
    bool isSampleDemoBuildEndTriggered;

    /// <summary>
    /// Loading state replicated from the server. MoveFloorViaWorldmap rejects requests while
    /// loadingScreenType holds anything other than -1. isInDungeon counts as free to travel in
    /// ServerLoadStage when above 0, and CmdMoveStage runs its quest checks only when it is 0.
    /// </summary>
    [Header("Loading")]
    [SyncVar(hook = nameof(HookLoadingScreenType))]
    public int loadingScreenType;
    [SyncVar(hook = nameof(HookIsInDungeon))]
    public int isInDungeon;
    /// <summary>
    /// Raised by the hooks below with the new value only; subscribers never receive the old value.
    /// </summary>
    public System.Action<int> OnChangedLoadingScreenClientside;
    public System.Action<int> OnChangedIsInDungeonClientside;
    /// <summary>
    /// Setter for places where the hook must run on the side that writes the value. The field is
    /// assigned first, and the hook fires only if the value actually changed, so writing the same
    /// value twice raises OnChangedLoadingScreenClientside once.
    /// </summary>
    public int NetworkloadingScreenType { get => loadingScreenType; set { int old = loadingScreenType; loadingScreenType = value; if (old != value) HookLoadingScreenType(old, value); } }
    /// <summary>
    /// Same write-then-hook pattern as NetworkloadingScreenType, applied to isInDungeon.
    /// </summary>
    public int NetworkisInDungeon { get => isInDungeon; set { int old = isInDungeon; isInDungeon = value; if (old != value) HookIsInDungeon(old, value); } }

    void HookLoadingScreenType(int oldValue, int newValue)
    {
        OnChangedLoadingScreenClientside?.Invoke(newValue);
    }

    void HookIsInDungeon(int oldValue, int newValue)
    {
        OnChangedIsInDungeonClientside?.Invoke(newValue);
    }

    [Header("Item Vault")]
    public int maxItemVaultCount = 0;

    /// <summary>
    /// Dice counters that only the server writes, through LocalAddMaxDice and LocalAddDice.
    /// maxRerollDice is replicated without a hook. Changes to rerollDice raise
    /// OnRerollDiceValueChangedClientside through HookRerollDiceValueChanged.
    /// </summary>
    [Header("Reroll")]
    [SyncVar] public int maxRerollDice;
    [SyncVar(hook = nameof(HookRerollDiceValueChanged))] public int rerollDice;
    public event System.Action<int> OnRerollDiceValueChangedClientside;

    /// <summary>
    /// Animation request flags. RequestCustomSpriteAnimation sets them, and the FSM reads them each
    /// time it evaluates the transitions built in SetAnimationTransition. OnRpcCancelCurrentAction
    /// clears them all, so an interrupted action falls back through the states' false conditions.
    /// </summary>
    [Header("Attack")]
    public bool whirlWindAnimationValue = false;
    bool attackingAnimationRequest = false;
    bool isGreatSwordSwing = false;
    bool isGreatSwordSweep = false;
    /// <summary>
    /// Multiplier applied on top of the attack-speed factor for both GREATSWORDSWING animations.
    /// RequestCustomSpriteAnimation sets 1 for a normal swing and 3 for a fast one.
    /// </summary>
    float greatsworSwingSpeed = 1.0f;
    public bool safeMode = false;
    /// <summary>
    /// Server-only toggle. While safeMode is true, HandleBeforeAttack marks this player's hits on
    /// non-dummy, non-friendly targets as denied. The HUD entry named SafeModeActive is added or
    /// removed alongside it, and setting the current value again does nothing.
    /// </summary>
    [Server]
    public void SetSafeMode(bool value)
    {
        if (safeMode != value)
        {
            safeMode = value;
            if (value)
            {
                CreateEffectHUD("SAFEMODE", "SafeModeActive");
            }
            else
            {
                DestroyEffectHUD("SafeModeActive");
            }
        }
    }

    /// <summary>
    /// Cast mode is client-side presentation only. SetCastMode plays one of these emitters and
    /// keeps at most one pooled ground effect in currentCastGroundFx.
    /// </summary>
    [Header("Magic Cast Mode")]
    public StudioEventEmitter magicCastModeActivatedEvent;
    public StudioEventEmitter magicCastModeDeactivatedEvent;
    public bool activeMagicCastModeClientside = false;
    SpriteFx currentCastGroundFx;
    
    /// <summary>
    /// isFireButtonDown pairs AttackButtonDown with AttackButtonUp, so a release is forwarded only
    /// for a press that got past the CanMove check.
    /// </summary>
    [Header("Input")]
    bool isFireButtonDown;
    /// <summary>
    /// Guid of the floor this player is on; Update and the world-map requests use it as the key
    /// into DungeonManager.generatedFloors. Its hook raises the server event when run on a server
    /// and the client event when run on a client, so on a host both events fire in one call.
    /// </summary>
    [SyncVar(hook = nameof(HookCurrentFloorValue))] public string currentFloorGuid = "";
    public event System.Action<string> OnEnteredFloorServerside;
    public event System.Action<string> OnEnteredFloorClientside;
    /// <summary>
    /// Write-then-hook setter for currentFloorGuid; unlike a plain field write, it raises
    /// OnEnteredFloorServerside on the server immediately.
    /// </summary>
    public string NetworkcurrentFloorGuid { get => currentFloorGuid; set { string old = currentFloorGuid; currentFloorGuid = value; if (old != value) HookCurrentFloorValue(old, value); } }


    void HookCurrentFloorValue(string oldValue, string newValue)
    {
        if (isServer)
        {
            OnEnteredFloorServerside?.Invoke(newValue);
        }

        if (isClient)
        {
            OnEnteredFloorClientside?.Invoke(newValue);
        }
    }

    /// <summary>
    /// Effect spawned by RpcRevived at the patient's position on the reviver's own screen.
    /// curProgressBar holds the single revive bar this avatar shows; each RpcCreateReviveUI
    /// replaces it and RpcRemoveReviveUI despawns it.
    /// </summary>
    [Header("Revive Another Player")]
    public GameObject reviveAnotherPlayerFx;
    UI_UnitReviveProgressBar curProgressBar;

    [Header("Costume")]
    public Material defaultMaterial;

    /// <summary>
    /// Costume and skin ids are two separate SyncVars. LocalEquipCostume writes the costume first,
    /// so when the skin hook falls back to a default skin it reads the already updated
    /// currentCostume.
    /// </summary>
    [SyncVar(hook = nameof(OnCurrentCostumeChanged))] public string currentCostume = "";
    [SyncVar(hook = nameof(OnCurrentCostumeSkinChanged))] public string currentCostumeSkin = "";
    /// <summary>
    /// Write-then-hook setters. LocalEquipCostume uses them so the server runs UpdateCostumeData
    /// and UpdateCostumeOutfit itself, instead of relying only on the SyncVar hooks that clients
    /// receive.
    /// </summary>
    public string NetworkcurrentCostume { get => currentCostume; set { string old = currentCostume; currentCostume = value; if (old != value) OnCurrentCostumeChanged(old, value); } }
    public string NetworkcurrentCostumeSkin { get => currentCostumeSkin; set { string old = currentCostumeSkin; currentCostumeSkin = value; if (old != value) OnCurrentCostumeSkinChanged(old, value); } }

    /// <summary>
    /// currentCostumeObject is the skin prefab instance under the body. costumeStats and
    /// costumeStartingItemInstanceIDs record what the last costume added on the server, so
    /// UpdateCostumeData can remove exactly those before applying the next costume.
    /// </summary>
    PlayerAvatarCostume currentCostumeObject;
    List<StatusInstance> costumeStats = new List<StatusInstance>();
    List<int> costumeStartingItemInstanceIDs = new List<int>();

    /// <summary>
    /// OnStartServer spawns aimPrefab with this player as owner. While the player can move,
    /// CurrentLookingPosition reports the position of its networked transform.
    /// </summary>
    [Header("Aim")]
    public GameObject aimPrefab;
    [SyncVar] public NetworkTransformReliable aimObject;
    public NetworkTransformReliable NetworkaimObject { get => aimObject; set => aimObject = value; }
    /// <summary>
    /// Falls back to the base looking position when the player cannot move or no aim object exists
    /// yet, for example before OnStartServer has spawned it.
    /// </summary>
    public override Vector2 CurrentLookingPosition
    {
        get
        {
            return CanMove ? (aimObject ? (Vector2)aimObject.transform.position : base.CurrentLookingPosition) : base.CurrentLookingPosition;
        }
    }

    /// <summary>
    /// On frames where healWaitTimer.Update reports true, followers are healed at leaderHealPerSec
    /// scaled by Time.deltaTime. Update calls SetTimer(0) on this timer on every frame the leader
    /// is in battle or dead.
    /// </summary>
    [Header("Leader Heal")]
    public float leaderHealPerSec = 120;
    private Timer healWaitTimer = new Timer(2.0f, false, false);

    /// <summary>
    /// healPlaceTickTimer paces the flat 10 HP heal that Update gives on floors whose name appears
    /// in Race.healPlaces.
    /// </summary>
    [Header("Travel")]
    private Timer healPlaceTickTimer = new Timer(0.7f);
    public readonly SyncList<string> floorTravelHistory = new SyncList<string>();

    /// <summary>
    /// MoveFloorViaWorldmap arms moveFloorDelayTimer and Update polls it. When it fires, the group
    /// move is attempted once and the pending flag is cleared. The two strings are the messages
    /// shown when someone is in battle or not everyone is ready.
    /// </summary>
    [Header("Move Flooor")]
    public Timer moveFloorDelayTimer = new Timer(3f);
    public LocalizedString cantMoveMultiPlayString = new LocalizedString("SystemMessage_CantMove_MultiPlay");
    public LocalizedString cantMoveIsInBattleString = new LocalizedString("SystemMessage_CantMove_IsInBattle");

    /// <summary>
    /// Pending worldmap move. MoveFloorViaWorldmap stores the destination floor guid and spawn
    /// point here for Update to hand to DungeonManager.MoveTogether.
    /// </summary>
    bool movingFloorViaWorldmap;
    string movingFloorGuid = "";
    string movingFloorSpawnPoint = "";

    public bool MovingFloorViaWorldmap
    {
        get
        {
            return movingFloorViaWorldmap;
        }
    }

    /// <summary>
    /// moveStageRequested blocks repeated stage, world-map and together-move requests. It is
    /// cleared only on the owning client, in Update, once moveStageRequestTimer.Update returns
    /// true.
    /// </summary>
    [Header("Move Stage Cooldown")]
    public Timer moveStageRequestTimer = new Timer(0.75f);
    bool moveStageRequested;

    /// <summary>
    /// Replicated display name returned by Name. It is written by SetPlayerName on the server, or
    /// through CmdSetPlayerName from a client.
    /// </summary>
    [Header("Name")]
    [SyncVar] public string playerNameSource = "";

    /// <summary>
    /// Damage dealt, keyed by damage id and element. AddDealStat and AddDealStatAsLeader add every
    /// counted hit to both dictionaries, so the _LastLocation copy grows alongside the running
    /// total.
    /// </summary>
    [Header("Statistics")]
    public readonly SyncDictionary<DamageKey, float> dealsStatistics = new SyncDictionary<DamageKey, float>();
    public readonly SyncDictionary<DamageKey, float> dealsStatistics_LastLocation = new SyncDictionary<DamageKey, float>();

    /// <summary>
    /// Localized messages for the system-message box and game log. Several of them take a PLAYER
    /// placeholder that Loc.Convert replaces with a player's name.
    /// </summary>
    [Header("Multiplayer")]
    public LocalizedString multiplayerMessage_someoneWantsToNextStageMessage = new LocalizedString("MultiplayerMessage_SomeoneWantsToNextStage");
    public LocalizedString multiplayerMessage_someoneWantsToNextMessage = new LocalizedString("MultiplayerMessage_SomeoneWantsToNext");
    public LocalizedString multiplayerMessage_NeedTogether = new LocalizedString("MultiplayerMessage_NeedTogether");
    public LocalizedString multiplayerMessage_MainQuestTalkToTree = new LocalizedString("MultiplayerMessage_MainQuestTalkToTree");
    public LocalizedString multiplayerMessage_MainQuestProgressNotMatch = new LocalizedString("MultiplayerMessage_MainQuestProgressNotMatch");
    public LocalizedString multiplayerMessage_QuestBoardEventNotCompleted = new LocalizedString("MultiplayerMessage_QuestBoardEventNotCompleted");
    public LocalizedString multiplayerMessage_MainQuestMustBeCompletedInTown = new LocalizedString("MultiplayerMessage_MainQuestMustBeCompletedInTown");
    public LocalizedString multiplayerMessage_GoTo = new LocalizedString("MultiplayerMessage_GoTo");
    public LocalizedString multiplayerMessage_HostOnly = new LocalizedString("MultiplayerMessage_HostOnly");
    public LocalizedString multiplayerMessage_Joined = new LocalizedString("MultiplayerMessage_Joined");
    public LocalizedString multiplayerMessage_Leave = new LocalizedString("MultiplayerMessage_Leave");
    public LocalizedString multiplayerMessage_EndOfDemo = new LocalizedString("DemoMessage_End");
    public LocalizedString multiplayerMessage_NeedToGoMultiZone = new LocalizedString("UI_SystemMessage_NeedToGoMultiZone");
    public LocalizedString multiplayerMessage_SideStageSelectionPanelBlock = new LocalizedString("MultiplayerMessage_SideStageSelectionPanelBlock");

    /// <summary>
    /// Passive tree state. passiveStats maps each passive id to the points spent on it and is
    /// replicated. The server-only dictionaries hold, per id, the status instances applied for
    /// those points and the perk components spawned at 5, 10 and 20 points.
    /// </summary>
    [Header("Passive")]
    public readonly SyncDictionary<ulong, int> passiveStats = new SyncDictionary<ulong, int>();
    /// <summary>
    /// Total points that AddPassiveStatOnServer allows across all passives;
    /// ServerReceiveHardModeReward raises it.
    /// </summary>
    [SyncVar] public int maxPassivePoint = 5;
    public Dictionary<ulong, List<StatusInstance>> passiveStatInstances = new Dictionary<ulong, List<StatusInstance>>();
    public Dictionary<ulong, List<PassiveObject>> passiveLV5Perk = new Dictionary<ulong, List<PassiveObject>>();
    public Dictionary<ulong, List<PassiveObject>> passiveLV10Perk = new Dictionary<ulong, List<PassiveObject>>();
    public Dictionary<ulong, List<PassiveObject>> passiveLV20Perk = new Dictionary<ulong, List<PassiveObject>>();

    [Header("Savable Parameters")]
    public readonly SyncList<string> savableParameters = new SyncList<string>();
    
    /// <summary>
    /// CreateChatBubble keeps at most one bubble alive: a new message destroys currentChatBubble
    /// before instantiating the next one.
    /// </summary>
    [Header("Chat Bubble")]
    public UI_ChatBubble chatBubblePrefab;
    UI_ChatBubble currentChatBubble;

    #region 필드
    /// <summary>
    /// Az aktuális karakteredhez csatolt <see cref="PlayerSpawner"/> referenciát adja meg.
    /// </summary>
    public PlayerSpawner spawner;
    /// <summary>
    /// Az aktuális karakteredhez csatolt <see cref="PlayerLocalDataStorage"/> referenciát adja meg.
    /// </summary>
    public PlayerLocalDataStorage localDataStorage;
    /// <summary>
    /// Controllers looked up once in Awake from components on the same GameObject.
    /// </summary>
    ConversationListenBehaviour listenBehaviour;

    private WeaponControllerSimple weaponController;
    private ItemController itemController;
    private SkillController skillController;
    private FarmAbilityController farmAbilityController;

    /// <summary>
    /// When dieIsGameOver is false, DieClientside never opens the game-over label, even if every
    /// player is down.
    /// </summary>
    public NestedBoolean dieIsGameOver = NestedBoolean.True;

    public NestedBoolean CanFastMove = NestedBoolean.True;

    /// <summary>
    /// Damage taken, accumulated by AddReceivedDamage and AddReceivedShieldDamage after the base
    /// totals are updated.
    /// </summary>
    [SyncVar] public float receivedDamage_LastLocation = 0;
    [SyncVar] public float receivedShieldDamage_LastLocation = 0;
    public float NetworkreceivedDamage_LastLocation { get => receivedDamage_LastLocation; set => receivedDamage_LastLocation = value; }
    public float NetworkreceivedShieldDamage_LastLocation { get => receivedShieldDamage_LastLocation; set => receivedShieldDamage_LastLocation = value; }

    /// <summary>
    /// The transition table reads this through IsTriggered to enter WEAPONSKILL_WHIRLWINDREADY.
    /// WhirlWind_Start sets it and OnRpcCancelCurrentAction clears it.
    /// </summary>
    public Trigger whirlWindAnimationTrigger = new Trigger();

    [Header("Save")]
    public int savedDarkCloudServerside = 0;

    public override string Name
    {
        get
        {
            return playerNameSource;
        }
    }

    /// <summary>
    /// Uses the equipped costume's face chip when a costume object exists, and the unit's default
    /// sprite otherwise.
    /// </summary>
    public override Sprite MiniFaceChipSprite
    {
        get
        {
            if (!currentCostumeObject)
                return miniFaceChipSprite;
            return currentCostumeObject.miniFaceChip;
        }
    }

    /// <summary>
    /// Movement input comes from PlayerLocalDataStorage; a dead player reports default(Vector2),
    /// that is zero.
    /// </summary>
    public override Vector2 Input
    {
        get
        {
            if (!IsDead)
                return localDataStorage.currentInput;
            return default(Vector2);
        }
    }

    /// <summary>
    /// Input counts as received only when the player is alive, the storage flag is set and
    /// moveSpeedMultiplier is above 0. A multiplier of exactly 0 therefore also blocks the IDLE to
    /// MOVE transitions through IsAvailableMoveByInput.
    /// </summary>
    public override bool IsInputReceived
    {
        get
        {
            return !IsDead && localDataStorage.isInputReceived && moveSpeedMultiplier > 0f;
        }
    }

    /// <summary>
    /// Same as IsInputReceived but ignores moveSpeedMultiplier, so input is still seen while
    /// movement is slowed to zero.
    /// </summary>
    public override bool IsInputReceivedWithoutMoveSpeedMultiplier
    {
        get
        {
            return !IsDead && localDataStorage.isInputReceived;
        }
    }

    /// <summary>
    /// Gate used by the MOVE transitions: input received, CanMove true and blockMoveByInput equal
    /// to 0.
    /// </summary>
    public override bool IsAvailableMoveByInput
    {
        get
        {
            return IsInputReceived && CanMove && blockMoveByInput == 0;
        }
    }

    /// <summary>
    /// Running state and running velocity live in PlayerLocalDataStorage rather than in the base
    /// unit. The base movement code reads and writes them through these overrides.
    /// </summary>
    public override bool IsRunning
    {
        get
        {
            return localDataStorage.isRunning;
        }
    }

    protected override Vector3 GetRunningVelocity()
    {
        return localDataStorage.runningVelocity;
    }

    public override void SetRunningVelocity(Vector3 velocity)
    {
        localDataStorage.runningVelocity = velocity;
    }

    /// <summary>
    /// Server only
    /// </summary>
    /// <param name="data"></param>
    public void LoadPassiveStatOnServer(PassiveStatSaveData[] data)
    {
        // Each save entry whose id matches a passive in the database is applied through
        // AddPassiveStatOnServer with fromSave set. Entries for unknown ids are ignored and a null
        // array does nothing. Points are still capped by maxPassivePoint and by each passive's
        // maxLevel, and statuses and perks are enabled with their runtime flag false.
        if(data != null)
        {
            foreach (var item in PassiveDatabase.GetAll())
            {
                foreach (var save in data)
                {
                    if(save.id == item.id)
                    {
                        AddPassiveStatOnServer(item.id, save.point, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes one PassivePoint_&lt;id&gt; integer per passive, then saves.
    /// </summary>
    public void SavePassiveStat()
    {
        //prevent residue
        foreach (var item in PassiveDatabase.GetAll()) 
        {
            // Every id in the database is zeroed first. Without this, a passive that was reset to
            // nothing would keep its last saved value, because passiveStats no longer holds a key
            // for it.
            SaveManager.Current.SetInt("PassivePoint_" + item.id.ToString(), 0);
        }

        //save current stat
        foreach (var item in passiveStats)
        {
            // For example, with passiveStats {7: 3}, key PassivePoint_7 becomes 3 and every other
            // passive key stays 0.
            SaveManager.Current.SetInt("PassivePoint_" + item.Key.ToString(), item.Value);
        }

        //save
        SaveManager.Save(true, false);
    }
    #endregion

    #region Hard Mode Reward
    /// <summary>
    /// Client entry for ServerReceiveHardModeReward; the command runs on the server for this
    /// avatar.
    /// </summary>
    [Command]
    public void CmdReceiveHardModeReward(string guid)
    {
        ServerReceiveHardModeReward(guid);
    }

    [Server]
    public void ServerReceiveHardModeReward(string guid)
    {
        // An unknown guid yields null and changes nothing. Each successful call adds
        // rewardPassivePoint again, so a maximum of 5 plus a reward of 2 gives 7.
        HardModeRewardEntity reward = HardModeDatebase.FindRewardByGuid(guid);
        if (reward != null)
        {
            maxPassivePoint += reward.rewardPassivePoint;
        }
    }
    #endregion

    #region 유닛 초기화
    protected override void Awake()
    {
        base.Awake();
        // The animator transitions for this unit are built later, in UpdateCostumeOutfit, from the
        // equipped skin's canLookBack and containsAttackAnimation settings.
        initializeTransitionOnStart = false;

        spawner = GetComponent<PlayerSpawner>();
        localDataStorage = GetComponent<PlayerLocalDataStorage>();
        listenBehaviour = GetComponent<ConversationListenBehaviour>();
        
        weaponController = GetComponent<WeaponControllerSimple>();
        skillController = GetComponent<SkillController>();
        // The skill controller plays cast animations through whichever ICastAnimation component
        // sits on this object.
        skillController.castBehaviour = GetComponent<ICastAnimation>();
        itemController = GetComponent<ItemController>();
        farmAbilityController = GetComponent<FarmAbilityController>();

        // OnDestroy removes these subscriptions. The handlers apply the safe-mode and shield
        // checks before hits and record damage statistics after them.
        OnAttackUnitBeforeOperation += HandleBeforeAttack;
        OnAttackUnit += AddDealStat;
        OnAttackUnitAsLeader += AddDealStatAsLeader;

        // Buff HUD entries follow the unit's buff list: each added buff creates its entry and each
        // removed buff removes it.
        OnAddedBuff += AddBuffHUD;
        OnRemovedBuff += RemoveBuffHUD;
    }

    void AddBuffHUD(CharacterBuff buff)
    {
        buff.CreateEffectHUD();
    }
    void RemoveBuffHUD(CharacterBuff buff)
    {
        buff.RemoveEffectHUD();
    }

    protected override void Start()
    {
        base.Start();
        // Players use the Rational selector for attackable targets. HandleBeforeAttack reads the
        // target's own selector when it checks for friendliness.
        ChangeAttackableTargetSelector(EPersonality.Rational);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Mirrors Awake's subscriptions one for one, so no handler of this destroyed avatar is
        // left on the events.
        OnAttackUnitBeforeOperation -= HandleBeforeAttack;
        OnAttackUnit -= AddDealStat;
        OnAttackUnitAsLeader -= AddDealStatAsLeader;

        OnAddedBuff -= AddBuffHUD;
        OnRemovedBuff -= RemoveBuffHUD;
    }

    /// <summary>
    /// Hits on dummy monsters and damage without an id are left out of the statistics. For example,
    /// two fire hits of 30 and 20 with the same id leave 50 under that (id, Fire) key in both
    /// dictionaries.
    /// </summary>
    void AddDealStat(UnitAvatar victim, DamageInstance damage)
    {
        if (victim.monsterType == EMonsterType.Dummy) return;
        if (string.IsNullOrWhiteSpace(damage.id)) return;

        var key = new DamageKey(damage.id, damage.elementalType);

        if (dealsStatistics.ContainsKey(key))
        {
            var value = dealsStatistics[key];
            dealsStatistics[key] = value + damage.damageResult;
        }
        else
            dealsStatistics.Add(key, damage.damageResult);

        // The _LastLocation copy is updated the same way, independently of the running total.
        if (dealsStatistics_LastLocation.ContainsKey(key))
        {
            var value = dealsStatistics_LastLocation[key];
            dealsStatistics_LastLocation[key] = value + damage.damageResult;
        }
        else
            dealsStatistics_LastLocation.Add(key, damage.damageResult);

    }

    /// <summary>
    /// Damage a follower dealt while this player leads it is counted under the follower's
    /// followerDamageId, or under Companion_Unknown when that id is blank. A missing follower
    /// records nothing, and the damage id itself is not checked here.
    /// </summary>
    void AddDealStatAsLeader(UnitAvatar victim, UnitAvatar follower, DamageInstance damage)
    {
        if (victim.monsterType == EMonsterType.Dummy) return;

        if (!follower)
            return;

        string unknownID = "Companion_Unknown";

        if (!string.IsNullOrWhiteSpace(follower.followerDamageId))
            unknownID = follower.followerDamageId;

        var key = new DamageKey(unknownID, damage.elementalType);

        if (dealsStatistics.ContainsKey(key))
        {
            var value = dealsStatistics[key];
            dealsStatistics[key] = value + damage.damageResult;
        }
        else
            dealsStatistics.Add(key, damage.damageResult);

        if (dealsStatistics_LastLocation.ContainsKey(key))
        {
            var value = dealsStatistics_LastLocation[key];
            dealsStatistics_LastLocation[key] = value + damage.damageResult;
        }
        else
            dealsStatistics_LastLocation.Add(key, damage.damageResult);

    }

    #endregion

    #region Update

    /// <summary>
    /// Server work runs first: demo timer, follower healing, heal places and any pending worldmap
    /// move. Then base.Update runs, and then the client copies the aim position and ages the
    /// move-request gate.
    /// </summary>
    protected override void Update()
    {
        // Handles the healing of followers while not in battle (server only)
        if (isServer)
        {
            // Only the host's own avatar runs the sample-build timer, so the box appears on the
            // host once rather than once per connected player.
            if (isOwned)
            {
                if(ScreenFader.Instance)
                if(ScreenFader.Instance.SampleBuild)
                {
                    if(!isSampleDemoBuildEndTriggered)
                    {
                        sampleDemoBuildTimer += Time.deltaTime;
                        // For example, with SampleDemoBuildTime 600 the box opens on the first
                        // frame where the accumulated seconds reach 600; the flag then stops
                        // further counting.
                        if(sampleDemoBuildTimer >= ScreenFader.Instance.SampleDemoBuildTime)
                        {
                            isSampleDemoBuildEndTriggered = true;

                            // Confirming leaves the session. The time scale is restored, the
                            // manager is told the leave is self-requested, and the host or client
                            // is stopped. A lobby owner then kicks every other member, any lobby
                            // is left, and the title scene loads.
                            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes(multiplayerMessage_EndOfDemo.ToString(), () =>
                            {
                                GameTimeManager.Instance.ResetTimeScaleTo1();
                                BratavexNetworkManager manager = NetworkManager.singleton as BratavexNetworkManager;

                                manager.requestSelfLeave = true;

                                // NetworkServer.active is true on the host, which must stop
                                // hosting rather than only its client.
                                if (NetworkServer.active)
                                {
                                    manager.StopHost();
                                }
                                else
                                {
                                    manager.StopClient();
                                }

                                // The Steam lobby steps are skipped when no SteamManager object
                                // exists.
                                GameObject SteamWorksAvailable = SingletonObject.Find("SteamManager");
                                if (SteamWorksAvailable && SteamWorksAvailable.TryGetComponent<LobbyManager>(out var manager2))
                                {
                                    if(manager2.IsPlayerOwner)
                                    {
                                        foreach (var item in manager2.Members)
                                        {
                                            LobbyMemberData mem = item;
                                            if (mem.user.id != UserData.Me.id)
                                            {
                                                Debug.Log("Kick " + mem.user.Nickname);
                                                mem.Kick();
                                            }
                                        }
                                    }

                                    if (manager2.HasLobby)
                                    {
                                        manager2.Leave();
                                    }
                                }

                                manager.GoToTitleScene();
                            });
                        }
                    }
                }
            }

            if (!IsInBattle && !IsDead)
            {
                // healing timer
                if (healWaitTimer.Update(Time.deltaTime))
                {
                    foreach (UnitAvatar follower in Followers)                       // 현재 플레이어가 소유한 Follower를 모두 찾아내 이를 회복시킨다.
                    {
                        // The heal is per frame. For example, 120 per second on a 0.016 s frame
                        // restores about 1.92 HP to each follower.
                        follower.Heal(leaderHealPerSec * Time.deltaTime, false);
                    }
                }

            }
            else
            {
                healWaitTimer.SetTimer(0);
            }
        }

        if (isServer)
        {
            // The heal-place tick needs a race and a generated floor for currentFloorGuid. The
            // floor qualifies when its name is in the race's healPlaces, and each qualifying tick
            // heals 10 HP.
            if (healPlaceTickTimer.Update(Time.deltaTime) && Race && DungeonManager.Instance.generatedFloors.TryGetValue(currentFloorGuid, out FloorData curFloorData))
            {
                if (curFloorData != null && Race.healPlaces.Contains(curFloorData.name))
                    Heal(10, true);
            }

            if (movingFloorViaWorldmap)
            {
                // Runs once per armed move. Whatever the outcome, movingFloorViaWorldmap is
                // cleared at the end of this block, so a refused move has to be requested again.
                if (moveFloorDelayTimer.Update(Time.deltaTime))
                {
                    // playersInOtherStage counts connections whose spawner is not in a screen
                    // fade. The move needs every connection to be counted here and no player in
                    // battle.
                    int playersInOtherStage = NetworkServer.connections.Count(conn => conn.Value != null && conn.Value.identity != null && conn.Value.identity.TryGetComponent<PlayerSpawner>(out var spawner) && !spawner.isActionFadeScreen);
                    int playersInBattle = NetworkServer.connections.Count(conn => conn.Value != null && conn.Value.identity != null && conn.Value.identity.TryGetComponent<PlayerSpawner>(out var spawner) && spawner.PlayerAvatar.IsInBattle == true);

                    // For example, with three connections all out of fade and none fighting,
                    // everyone moves together. If one is in battle, the battle message shows
                    // instead. If one is still fading, the multiplayer message shows.
                    if (NetworkServer.connections.Count == playersInOtherStage && playersInBattle == 0)
                    {
                        DungeonManager.Instance.MoveTogether(movingFloorGuid, movingFloorSpawnPoint, 0, true, true);
                    }
                    else if (playersInBattle > 0)
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantMoveIsInBattleString.ToString(), 2.5f, false);
                    }
                    else
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantMoveMultiPlayString.ToString(), 2.5f, false);
                    }

                    movingFloorViaWorldmap = false;
                }
            }

        }

        // base.Update runs after the server checks and before the client aim copy.
        base.Update();

        // Handles the data of our local player (owner)
        if (isClient)
        {
            // Every client, not only the owner, copies the current looking position into the
            // weapon controller and AimedPosition each frame.
            weaponController.aimedPositionClientside = CurrentLookingPosition;
            AimedPosition = CurrentLookingPosition;

            if (isOwned)
            {
                // Clearing moveStageRequested here is what re-enables RequestMoveStage,
                // RequestWorldMap and the other gated requests, and it happens only on the owning
                // client.
                if (moveStageRequested)
                {
                    if (moveStageRequestTimer.Update(Time.deltaTime))
                    {
                        moveStageRequested = false;
                    }
                }
            }
        }

    }

    #endregion

    /// <summary>
    /// 애니메이션 전이를 설정합니다. 기존에는 CharacterAnimation의 CreateAnimationTransition 메서드에 작성되어 있었지만 옮김
    /// </summary>
    public List<FSMTransitionMetadata> SetAnimationTransition(bool canLookBack, bool containsAttackAnimation)
    {
        // Returns the base transitions plus the player's own. With canLookBack, the IDLE/MOVE pair
        // is mirrored by IDLE_BACK/MOVE_BACK and weaponController.isUpsideAimed picks the side;
        // without it only the front states exist. Attack, greatsword and whirlwind transitions are
        // added only when containsAttackAnimation is true.
        List<FSMTransitionMetadata> transitionMetadataList = base.SetAnimationTransition();

        // Idle <-> Idle Back
        if (canLookBack == true)
        {
            // Flipping isUpsideAimed switches between the front and back variants in place,
            // whether idle or moving.
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "IDLE", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "IDLE_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true; })));

            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "MOVE", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "MOVE_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true; })));

            // Idle -> Move
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => 
            {    
                // Entering MOVE also requires the rigidbody to be grounded, while leaving it only
                // needs the input to stop.
                return weaponController.isUpsideAimed == false 
                && this.TopdownRigidbody.IsGrounded 
                && IsAvailableMoveByInput;
            })));

            // Move -> Idle
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false && !IsAvailableMoveByInput; })));

            // ATTACK and the GREATSWORDSWING states stay active until their request flag is
            // cleared, so Attack_Stop or GreatSwordSwing_Stop must arrive before the state returns
            // to idle.
            if (containsAttackAnimation == true)
            {
                // Idle -> Attack
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false && attackingAnimationRequest == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false && attackingAnimationRequest == true; })));

                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "GREATSWORDSWING_LOWER", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false && isGreatSwordSwing == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "GREATSWORDSWING_LOWER", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == false && isGreatSwordSwing == true; })));

                // Attack -> Idle
                transitionMetadataList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return attackingAnimationRequest == false; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("GREATSWORDSWING_LOWER", "IDLE", new FSMTransitionCriteria(() => { return isGreatSwordSwing == false; })));

                // Idle -> Whirlwind
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
            }

            // Idle_Back -> Move_Back
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "MOVE_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && this.TopdownRigidbody.IsGrounded && IsAvailableMoveByInput; })));

            // Move_Back -> Idle_Back
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && !IsAvailableMoveByInput; })));

            // Back-facing attacks use ATTACK_BACK and GREATSWORDSWING_UPPER, and they return to
            // IDLE_BACK rather than IDLE.
            if (containsAttackAnimation == true)
            {
                // Idle_Back -> Attack_Back
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "ATTACK_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && attackingAnimationRequest == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "ATTACK_BACK", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && attackingAnimationRequest == true; })));

                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "GREATSWORDSWING_UPPER", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && isGreatSwordSwing == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "GREATSWORDSWING_UPPER", new FSMTransitionCriteria(() => { return weaponController.isUpsideAimed == true && isGreatSwordSwing == true; })));
                
                // Attack_Back -> Idle_Back
                transitionMetadataList.Add(new FSMTransitionMetadata("ATTACK_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => { return attackingAnimationRequest == false; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("GREATSWORDSWING_UPPER", "IDLE_BACK", new FSMTransitionCriteria(() => { return isGreatSwordSwing == false; })));

                // Idle_Back, Move_Back -> Whirlwind
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
            }
        }
        else
        {
            // Idle -> Move
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return this.TopdownRigidbody.IsGrounded && IsAvailableMoveByInput; })));

            // Move -> Idle
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; })));

            if (containsAttackAnimation == true)
            {
                // Idle -> Attack
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return attackingAnimationRequest == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return attackingAnimationRequest == true; })));

                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "GREATSWORDSWING_LOWER", new FSMTransitionCriteria(() => { return isGreatSwordSwing == true; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "GREATSWORDSWING_LOWER", new FSMTransitionCriteria(() => { return isGreatSwordSwing == true; })));

                // Attack -> Idle
                transitionMetadataList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return attackingAnimationRequest == false; })));
                transitionMetadataList.Add(new FSMTransitionMetadata("GREATSWORDSWING_LOWER", "IDLE", new FSMTransitionCriteria(() => { return isGreatSwordSwing == false; })));

                // Idle -> Whirlwind
                transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
                transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "WEAPONSKILL_WHIRLWINDREADY", new FSMTransitionCriteria(whirlWindAnimationTrigger.IsTriggered)));
            }
        }

        // Whirlwind goes from READY to WHIRLWIND once whirlWindAnimationValue is true, and back to
        // IDLE when it turns false. The sweep can start from any of the four idle or move states
        // and always ends in front-facing IDLE.
        if (containsAttackAnimation == true)
        {
            // Whirlwind -> Whirlwind
            transitionMetadataList.Add(new FSMTransitionMetadata("WEAPONSKILL_WHIRLWINDREADY", "WEAPONSKILL_WHIRLWIND", new FSMTransitionCriteria(() => { return whirlWindAnimationValue == true; }), true));

            // Whirlwind -> Idle
            transitionMetadataList.Add(new FSMTransitionMetadata("WEAPONSKILL_WHIRLWIND", "IDLE", new FSMTransitionCriteria(() => { return whirlWindAnimationValue == false; })));


            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "GREATSWORDSWING_SWEEP", new FSMTransitionCriteria(() => { return isGreatSwordSweep == true; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("IDLE_BACK", "GREATSWORDSWING_SWEEP", new FSMTransitionCriteria(() => { return isGreatSwordSweep == true; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE", "GREATSWORDSWING_SWEEP", new FSMTransitionCriteria(() => { return isGreatSwordSweep == true; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("MOVE_BACK", "GREATSWORDSWING_SWEEP", new FSMTransitionCriteria(() => { return isGreatSwordSweep == true; })));
            transitionMetadataList.Add(new FSMTransitionMetadata("GREATSWORDSWING_SWEEP", "IDLE", new FSMTransitionCriteria(() => { return isGreatSwordSweep == false; })));
        }
        
        return transitionMetadataList;
    }

    #region Unit

    /// <summary>
    /// Run state lives in PlayerLocalDataStorage, so it is stopped here in addition to whatever
    /// base.CancelCurrentAction cancels.
    /// </summary>
    [Server]
    public override void CancelCurrentAction()
    {
        localDataStorage.StopRun(false);
        localDataStorage.StopRunningCountdown();

        base.CancelCurrentAction();
    }

    /// <summary>The player falls for a reason other than a blow (giving up the run): killed whatever protects it.</summary>
    public void Die(FallenReason reason)
    {
        // The reason is not used; every reason ends in ForceDie.
        ForceDie();
    }

    /// <summary>
    /// Once every player is down while dying is game over, the run is over: the game-over label
    /// opens, and the host waits for everyone to leave (DungeonManager.RequestLeaveOnHost).
    /// </summary>
    protected override void DieClientside()
    {
        // Each client decides game over for itself. It returns early when dieIsGameOver is false
        // or any player in PlayerSpawner.MultiplayerList is still alive, so only the last death
        // opens the label.
        base.DieClientside();
        if (dieIsGameOver.IsFalse() || PlayerSpawner.MultiplayerList.Exists(player => !player.PlayerAvatar.IsDead)) return;
        // Only the server instance asks DungeonManager to start the leave; other clients just show
        // the label.
        if (isServer) DungeonManager.Instance.RequestLeaveOnHost();
        UIManager.Instance.GetElement<UI_GameOverLabel>().Open();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clearing every animation flag lets the FSM leave the ATTACK, GREATSWORDSWING, sweep and
        // whirlwind states through their false conditions.
        whirlWindAnimationTrigger.SetValue(false);
        attackingAnimationRequest = false;
        whirlWindAnimationValue = false;
        isGreatSwordSwing = false;
        isGreatSwordSweep = false;
    }
    #endregion

    #region sephirite
    /// <summary>
    /// Opens the reward panel locally with this sephirite, this player and the optional level
    /// controller.
    /// </summary>
    public void AcquireSephiriteReward(Sephirite sephiriteInstance, LevelController controller = null)
    {
        var holder = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
        holder.SetSephirite(sephiriteInstance, this, controller);
        holder.Open();
    }
    #endregion

    #region Damage
    /// <summary>
    /// 피해를 입을 수 있는 타겟 팩션 레이어 플래그를 반환합니다. 
    /// </summary>
    /// <param name="faction"></param>
    public override long CalculateHostileFactionLayers(string faction, EDamageFromType fromType)
    {
        // Self-inflicted damage uses the base layers, and so does the case where
        // protectionOfRationalTable is empty and the player is in battle. In every other case, all
        // layers except the given faction's own are hostile.
        if (fromType == EDamageFromType.Self)
        {
            return base.CalculateHostileFactionLayers(faction, fromType);
        }

        if (DungeonManager.Instance.protectionOfRationalTable.Count == 0 && IsInBattle)
        {
            return base.CalculateHostileFactionLayers(faction, fromType);
        }

        // For example, if FindFactionLayer returns 4, XOR with uint.MaxValue gives 0xFFFFFFFB:
        // every one of the 32 low bits except bit 2. The upper 32 bits of the returned long stay
        // 0.
        return uint.MaxValue ^ RuntimeFactionManager.Instance.FindFactionLayer(faction);
    }
    #endregion

    #region Network

    /// <summary>
    /// The aim object is spawned with this player's GameObject as owner. The stored reference is a
    /// SyncVar, so clients can resolve it.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        GameObject aimInstance = Instantiate(aimPrefab, transform.position, Quaternion.identity);
        NetworkServer.Spawn(aimInstance, gameObject);
        aimObject = aimInstance.GetComponent<NetworkTransformReliable>();
        
        // Starting custom stats every player gets on the server: 20 for each damage type and a
        // dash count of 2.
        AddCustomStat(ECustomStat.PhysicalDamage, 20);
        AddCustomStat(ECustomStat.FireDamage, 20);
        AddCustomStat(ECustomStat.IceDamage, 20);
        AddCustomStat(ECustomStat.LightningDamage, 20);
        AddCustomStat(ECustomStat.DashCount, 2);
    }

    /// <summary>
    /// Destroys the aim object, then announces the departure to all clients with this player's name
    /// and netId.
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();

        if (aimObject)
        {
            NetworkServer.Destroy(aimObject.gameObject);
            aimObject = null;
        }

        DungeonManager.Instance.RpcBroadcastPlayerLeave(Name, netId);
    }


    /// <summary>
    /// Race is set only through SetRace and is not synced. Update's heal-place check skips itself
    /// while Race is null.
    /// </summary>
    public RaceEntity Race { get; private set; }

    public void SetRace(RaceEntity race)
    {
        Race = race;
    }
    #endregion

    /// <summary>
    /// Copies the looking position again right after the forced aim, so the weapon controller does
    /// not wait for the next Update to see it.
    /// </summary>
    public override void ForceAimToPosition(Vector2 position)
    {
        base.ForceAimToPosition(position);
        weaponController.aimedPositionClientside = CurrentLookingPosition;
    }

    #region Dice Reroll
    /// <summary>
    /// 플레이어의 최대 리롤 가능한 주사위 갯수를 추가시킵니다
    /// </summary>
    /// <param name="dice"></param>
    public void AddMaxDice(int dice)
    {
        // Server calls change the count directly, while clients go through CmdAddMaxDice. AddDice,
        // RequestCreateDice, EquipCostume, SetPlayerName, SelectSephiriteReward and the revive
        // helpers use the same split.
        if (isServer)
        {
            LocalAddMaxDice(dice);
            return;
        }
        CmdAddMaxDice(dice);
    }

    [Command]
    void CmdAddMaxDice(int dice)
    {
        LocalAddMaxDice(dice);
    }

    [Server]
    void LocalAddMaxDice(int dice)
    {
        // There is no lower bound here, unlike rerollDice, so a negative argument lowers the
        // maximum.
        maxRerollDice += dice;
    }


    /// <summary>
    /// 플레이어에게 주사위를 추가시키며, 이는 RerollBehaviour에 활용됩니다.
    /// </summary>
    /// <param name="dice"></param>
    public void AddDice(int dice)
    {
        if (isServer)
        {
            LocalAddDice(dice);
            return;
        }
        CmdAddDice(dice);
    }

    [Command]
    void CmdAddDice(int dice)
    {
        LocalAddDice(dice);
    }

    [Server]
    void LocalAddDice(int dice)
    {
        // Negative amounts spend dice, and the result is floored at 0; for example, 2 dice and
        // AddDice(-5) give 0. The RPC then tells clients the current count.
        rerollDice += dice;

        if (rerollDice < 0) rerollDice = 0;

        RpcDiceAdded();
    }

    /// <summary>
    /// Raises the change event with the value this client currently holds.
    /// </summary>
    [ClientRpc]
    void RpcDiceAdded()
    {
        OnRerollDiceValueChangedClientside?.Invoke(rerollDice);
    }

    /// <summary>
    /// The SyncVar hook reports each replicated change with the new value.
    /// </summary>
    void HookRerollDiceValueChanged(int oldValue, int newValue)
    {
        OnRerollDiceValueChangedClientside?.Invoke(newValue);
    }
    #endregion

    #region Dice Creation
    /// <summary>
    /// 주사위를 생성합니다.
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="forceMultiplier"></param>
    public void RequestCreateDice(int amount, float forceMultiplier)
    {
        if (isServer)
        {
            LocalRequestCreateDice(amount, forceMultiplier);
            return;
        }
        CmdRequestCreateDice(amount, forceMultiplier);
    }

    [Command]
    void CmdRequestCreateDice(int amount, float forceMultiplier)
    {
        LocalRequestCreateDice(amount, forceMultiplier);
    }


    [Server]
    void LocalRequestCreateDice(int amount, float forceMultiplier)
    {
        // The Dice prefab is loaded from Resources by name on every request.
        GameObject diceInstance = Resources.Load<GameObject>("Dice");
        
        for (int i = 0; i < 1; i++)
        {
            // Each die starts 0.125 units above the player, with this player as target and the
            // requested amount. It gets a random planar force of up to 5.4 and a vertical force
            // between 6 and 11, both scaled by forceMultiplier; a multiplier of 2 gives up to 10.8
            // and between 12 and 22.
            GameObject dice = Instantiate(diceInstance, transform.position + new Vector3(0, 0.125f), Quaternion.identity);
            Dice diceHandle = dice.GetComponent<Dice>();
            diceHandle.target = this;
            diceHandle.amount = amount;
            diceHandle.AddPhysicalForce(UnityEngine.Random.insideUnitCircle * 5.4f * forceMultiplier, UnityEngine.Random.Range(6, 11f) * forceMultiplier);
            // Spawned for clients with this player's object as owner.
            NetworkServer.Spawn(dice, base.gameObject);
        }
    }
    #endregion





    #region Costume
    /// <summary>
    /// 플레이어 코스튬을 변경시킵니다.
    /// </summary>
    /// <param name="costumeID"></param>
    public void EquipCostume(string costumeID, string skinID)
    {
        if (isServer)
        {
            LocalEquipCostume(costumeID, skinID);
            return;
        }
        CmdEquipCostume(costumeID, skinID);
    }

    [Command]
    void CmdEquipCostume(string costumeID, string skinID)
    {
        LocalEquipCostume(costumeID, skinID);
    }

    [Server]
    void LocalEquipCostume(string costumeID, string skinID)
    {
        // Both ids must resolve, and the skin must belong to the costume. Otherwise the player
        // gets PinkRabbit with its default skin; for example, a valid skin of another costume is
        // replaced, not kept.
        CostumeEntity costume = CostumeDatabase.FindCostumeByID(costumeID);
        CostumeSkinEntity costumeSkin = CostumeDatabase.GetCostumeSkinByID(skinID);
        bool failed = false;

        if(!costume || !costumeSkin)
        {
            Debug.LogWarning($"해당 코스튬 혹은 스킨은 존재하지 않음 : {costume}, {costumeSkin}");
            failed = true;
        }
        else if(costumeSkin.relatedCostumeID != costumeID)
        {
            Debug.LogWarning($"해당 스킨은 해당 코스튬과 관련이 없음 : {costumeSkin.relatedCostumeID}, {costumeID}");
            failed = true;
        }
        
        if(failed)
        {
            costumeID = "PinkRabbit";
            skinID = CostumeDatabase.FindDefaultCostumeSkin("PinkRabbit").skinID;
        }

        // Costume first, then skin. The costume hook rebuilds stats and items, and then the skin
        // hook builds the visuals and may read currentCostume for its own fallback.
        NetworkcurrentCostume = costumeID;
        NetworkcurrentCostumeSkin = skinID;
    }

    /// <summary>
    /// 플레이어에게 코스튬으로 부여된 능력치를 갱신시킵니다.
    /// </summary>
    /// <param name="costumeID"></param>
    public void UpdateCostumeData(string costumeID, bool fromRuntime)
    {
        // The costume hook runs this on every side, but only the server removes and applies stats
        // and starting items. Every side sets the weapon restriction.
        if (isServer)
        {
            // 원래의 코스튬 확인 및 착용중이던 STAT 삭태이상 제거
            foreach (var stat in costumeStats)
            {
                stat.RemoveStatus();
                stat.ClearTarget();
            }
            // Cleared before the new costume's entries are added, so the lists always describe the
            // costume currently applied.
            costumeStats.Clear();

            // Starting items are removed inside a GridInventory.Permission scope for the
            // inventory, and the recorded ids are dropped afterwards.
            using (var per = new GridInventory.Permission(Inventory))
            {
                foreach (var id in costumeStartingItemInstanceIDs)
                {
                    Inventory.RemoveStartingItem(id);
                }
                costumeStartingItemInstanceIDs.Clear();
            }
        }

        // 변경할 코스튬의 능력치 설정
        CostumeEntity costume = CostumeDatabase.FindCostumeByID(costumeID);

        // 무기 컨트롤러 설정
        weaponController.onlyCanUseDefaultWeapon = costume.onlyCanUseDefaultWeapon;

        if (isServer)
        {
            // Status ids that StatusDatabase cannot create are skipped. The rest target this
            // player, are applied with fromRuntime and are recorded for later removal.
            foreach (string statId in costume.stats)
            {
                StatusInstance status = StatusDatabase.CreateStatusEntity(statId);
                if (status != null)
                {
                    status.SetTarget(this);
                    status.ApplyStatus(fromRuntime);

                    costumeStats.Add(status);
                }
            }

            // Each non-null starting item is added as a single unit with instance id -1 for the
            // current player index. The id the inventory returns is kept so the next costume
            // change can remove that item.
            foreach (var itemEntity in costume.startingItems)
            {
                if(!itemEntity) { continue; }

                var itemMetadata = new ItemMetadata(-1, itemEntity.id, 1);
                int id = Inventory.AddStartingItem(itemMetadata, spawner.currentPlayerIdx);
                    
                costumeStartingItemInstanceIDs.Add(id);
            }
        }
    }


    /// <summary>
    /// Rebuilds the visuals for a skin id. It removes the old costume's animation-speed callbacks,
    /// resolves a skin and instantiates its prefab under the body. It then points the renderer,
    /// animator, hitbox, move effect, stencil and collider radius at the new object.
    /// </summary>
    void UpdateCostumeOutfit(string skinID)
    {
        // 기존에 착용중이던 코스튬 프리팹 정리(Destroy)
        if (!(bool)TopdownActor.body)
        {
            // Nothing changes when the actor has no body to attach to.
            Debug.LogError("EquipCostume Error : Body 감지 불가");
            return;
        }


        // 착용중이던 코스튬 착용 해제
        if (currentCostumeObject)
        {
            // The old costume gets Unequip, and its animator loses the speed callbacks that
            // capture this avatar.
            currentCostumeObject.Unequip(isServer);
            var animator2d = currentCostumeObject.GetComponent<Animator2D_Basic>();
            if(animator2d)
            {
                animator2d.SetAnimationSpeed("MOVE", null);
                animator2d.SetAnimationSpeed("MOVE_BACK", null);

                // Greatsword Swing Animation Speed Fluctuate by AttackSpeed Stat. Clear this references.
                animator2d.SetAnimationSpeed("GREATSWORDSWING_LOWER", null);
                animator2d.SetAnimationSpeed("GREATSWORDSWING_UPPER", null);
            }
        }

        // 착용할 코스튬 스킨 설정
        CostumeSkinEntity costumeSkin = CostumeDatabase.GetCostumeSkinByID(skinID);

        // ID에 해당하는 값이 없는 경우 기본 스킨 사용
        if (!costumeSkin)
        {
            // Skin fallback order: the default skin of currentCostume, then the default skin of
            // PinkRabbit. If neither resolves, no new costume object is created.
            CostumeEntity costume = CostumeDatabase.FindCostumeByID(currentCostume);
            if (!costume)
            {
                costume = CostumeDatabase.FindCostumeByID("PinkRabbit");
            }

            if(costume)
            {
                costumeSkin = CostumeDatabase.FindDefaultCostumeSkin(costume.id);
                if (costumeSkin)
                {
                    skinID = costumeSkin.skinID;
                }
            }
        }

        if (costumeSkin)
        {
            // 착용할 코스튬 스킨의 프리팹 인스턴스화
            PlayerAvatarCostume costumePrefab = costumeSkin.skinPrefab.GetComponent<PlayerAvatarCostume>();
            // Placed at the body's local origin with zero rotation.
            currentCostumeObject = Instantiate(costumePrefab, TopdownActor.body);
            currentCostumeObject.transform.localPosition = Vector3.zero;
            currentCostumeObject.transform.localEulerAngles = Vector3.zero;

            // 물 효과들이 다 분리되어 있어서 자체적으로 알아서 광원의 부모 위치를 변경해서 맞춰줘야함
            if (currentCostumeObject.waterReflectionObject)
            {
                // The water reflection is moved out of the costume to the body wrapper's parent,
                // and follows the body through SyncLocalPosition.
                currentCostumeObject.waterReflectionObject.SetParent(TopdownActor.bodyWrapper.transform.parent);
                currentCostumeObject.waterReflectionObject.GetComponent<SyncLocalPosition>().syncTarget = TopdownActor.body.transform;
            }

            // 인스턴스화된 코스튬 프리팹의 스크립트를 호출해 이름 설정
            currentCostumeObject.Equip(this, isServer);

            moveFxPrefab = currentCostumeObject.moveFxPrefab;
            currentCostumeObject.hitbox.combatBehaviour = this;
            weaponController.SetShoulderPositionScale(currentCostumeObject.bodyScale);
            stencilSolidColor = currentCostumeObject.stencilSolid;

            // SpriteRenderer 및 AnimatorBasic 설정
            TopdownActor.bodyRenderer = currentCostumeObject.GetComponent<SpriteRenderer>();
            // The actor's renderer and animator are replaced with the costume's. When the costume
            // has no animator, no transitions or speeds are set.
            TopdownActor.animator = currentCostumeObject.GetComponent<Animator2D_Basic>();
            
            if (TopdownActor.animator)
            {
                // Transitions come from the skin: canLookBack and containsAttackAnimation select
                // which states SetAnimationTransition wires.
                TopdownActor.animator.SetTransition(SetAnimationTransition(costumeSkin.canLookBack, costumeSkin.containsAttackAnimation));

                // Animate the moving animation (retype with PlayerAvatar.moveSpeed)
                TopdownActor.animator.SetAnimationSpeed("MOVE", () => { return ((IsRunning ? runSpeedMultiplier : 1) * (moveSpeed * moveSpeedMultiplier) ); } ); 
                // Move animation speed follows movement. For example, moveSpeed 4 with multiplier
                // 0.5 gives 2 while walking, and 3 while running with runSpeedMultiplier 1.5.
                TopdownActor.animator.SetAnimationSpeed("MOVE_BACK", () => { return ((IsRunning ? runSpeedMultiplier : 1) * (moveSpeed * moveSpeedMultiplier) ); });

                // Swing speed treats the ATTACKSPEED stat as a percentage bonus. With ATTACKSPEED
                // 20 a normal swing plays at 1.2, and a fast swing (factor 3) at 3.6.
                TopdownActor.animator.SetAnimationSpeed("GREATSWORDSWING_LOWER", () => { return ((100.0f + GetCustomStatUnsafe("ATTACKSPEED")) * 0.01f) * greatsworSwingSpeed; });
                TopdownActor.animator.SetAnimationSpeed("GREATSWORDSWING_UPPER", () => { return ((100.0f + GetCustomStatUnsafe("ATTACKSPEED")) * 0.01f) * greatsworSwingSpeed; });
            }

            // The movement collider radius follows the costume.
            TopdownRigidbody.MovementCollider.radius = currentCostumeObject.movementColliderRadius;
        }
    }

    /// <summary>
    /// Costume hook: rebuilds costume data with fromRuntime true; the skin hook handles the visuals
    /// separately.
    /// </summary>
    void OnCurrentCostumeChanged(string oldValue, string newValue)
    {
        UpdateCostumeData(newValue, true);
    }

    void OnCurrentCostumeSkinChanged(string oldValue, string newValue)
    {
        UpdateCostumeOutfit(newValue);
    }
    #endregion

    #region Input
    /// <summary>
    /// Ignored when CanMove is false. The current dash module's dash-attack trigger is passed
    /// along, or 0 when there is no dash module.
    /// </summary>
    public void AttackButtonDown(Vector2 attackDirection)
    {
        if (CanMove)
        {
            isFireButtonDown = true;

            int dashAttackTrigger = CurrentDashModule ? CurrentDashModule.DashAttackTriggerClientside : 0;
            weaponController.AttackButtonDown(attackDirection, dashAttackTrigger);
        }
    }

    /// <summary>
    /// A release is forwarded only when a press was accepted, so a press made while unable to move
    /// never produces an AttackButtonUp.
    /// </summary>
    public void AttackButtonUp()
    {
        if (CanMove && isFireButtonDown)
        {
            weaponController.AttackButtonUp();
            isFireButtonDown = false;
        }
    }

    /// <summary>
    /// Sub-attack down and up are each gated only by CanMove, with no press bookkeeping.
    /// </summary>
    public void SubAttackButtonDown(Vector2 attackDirection)
    {
        if (CanMove)
        {
            weaponController.SubAttackButtonDown(attackDirection);
        }
    }

    public void SubAttackButtonUp()
    {
        if (CanMove)
        {
            weaponController.SubAttackButtonUp();
        }
    }

    /// <summary>
    /// Client-only presentation toggle, and repeating the current state does nothing. Toggling
    /// either way despawns the existing ground effect. Activating spawns a new pooled one just
    /// below the player's position and parents it to the player.
    /// </summary>
    [Client]
    public void SetCastMode(bool active)
    {
        if (activeMagicCastModeClientside == active) return;

        activeMagicCastModeClientside = active;
        if(active)
        {
            if(magicCastModeActivatedEvent)
                magicCastModeActivatedEvent.Play();
        }
        else
        {
            if(magicCastModeDeactivatedEvent)
                magicCastModeDeactivatedEvent.Play();
        }

        if (currentCastGroundFx)
            currentCastGroundFx.Despawn();
        currentCastGroundFx = null;

        if (active)
        {
            currentCastGroundFx = SpriteFx.Pool.Spawn("CastGroundFx-Water", transform.position + new Vector3(0, -0.001f));
            currentCastGroundFx.SetParent(transform);
        }
    }
    #endregion

    #region Movement

    /// <summary>
    /// Starts a move to floorGuid on the server. Update performs it when moveFloorDelayTimer fires
    /// and every player is ready.
    /// </summary>
    [Server]
    public void MoveFloorViaWorldmap(string floorGuid, bool delayOnMultiplayer, string spawnPoint)
    {
        // Any loadingScreenType other than -1 rejects the request and logs an exception.
        if(loadingScreenType != -1)
        {
            Debug.LogError("로딩중이므로 무시됨");
            Debug.LogException(new System.Exception("이미 로딩중인데 월드맵에서 이동을 요청했음"));
            return;
        }

        movingFloorViaWorldmap = true;

        movingFloorGuid = floorGuid;
        movingFloorSpawnPoint = spawnPoint;
        bool delayed = true;
        // With one connection, the timer is armed with 99 and delayed is true. With more
        // connections, it is armed with 0 when delayOnMultiplayer is true and 99 otherwise, and
        // delayed is false. The flag reaches clients as the RPC's solo argument.
        if (NetworkServer.active && NetworkServer.connections.Count == 1)
        {
            moveFloorDelayTimer.SetTimer(99);
        }
        else
        {
            delayed = false;
            moveFloorDelayTimer.SetTimer(delayOnMultiplayer ? 0 : 99);
        }

        RpcBroadcastMovingFloor(floorGuid, delayed);
    }

    [ClientRpc]
    void RpcBroadcastMovingFloor(string floorGuid, bool solo)
    {
        // Every client shows the go-to message for 3 seconds, with the third argument set to
        // !solo, and pings the destination on the world map.
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_GoTo.ToString(), 3, !solo);
        UIManager.Instance.GetElement<UI_NewWorldMapPanel>().MovementPing(floorGuid);
    }

    /// <summary>
    /// An appeal only marks the floor on every client's world map; it starts no move.
    /// </summary>
    public void MoveToFloorAppeal(string floorGuid)
    {
        CmdRequestMovingFloorAppeal(floorGuid);
    }

    [Command]
    void CmdRequestMovingFloorAppeal(string floorGuid)
    {
        RpcBroadcastMovingFloorAppeal(floorGuid);
    }

    [ClientRpc]
    void RpcBroadcastMovingFloorAppeal(string floorGuid)
    {
        UIManager.Instance.GetElement<UI_NewWorldMapPanel>().MovementAppeal(floorGuid);
    }

    /// <summary>
    /// Quest 밖에서 시작할 경우 이동해야하는 'Dungeon Indicator'를 대신하기 위해 임시 추가된 메서드입니다.
    /// </summary>
    public void RequestDemoCheckMoveFloor(string floorName, string spawnPointId)
    {
        // In a demo build outside test mode, the owner gets the end-of-demo box, and confirming it
        // kills every connected player's avatar; a non-owner only broadcasts the wants-to-next
        // log. In any other build the floor is looked up by name, and this player moves to its
        // spawn point.
        if(!ScreenFader.Instance.IsTestMode && ScreenFader.Instance.DemoBuild)
        {
            if(isClient)
            {
                if (isOwned)
                {
                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes(multiplayerMessage_EndOfDemo.ToString(), () =>
                    {
                        foreach (var conn in NetworkServer.connections)
                        {
                            if (conn.Value.identity)
                            {
                                var target = conn.Value.identity.GetComponent<PlayerAvatar>();
                                if (target)
                                {
                                    target.ForceDie();
                                }
                            }
                        }
                    }
                    );
                }
                else
                {
                    RpcWriteWantsToNextLog();
                }
            }
        }
        else
        {
            var floor = DungeonManager.Instance.FindFloorByName(floorName);
            if (floor != null)
            {
                DungeonManager.Instance.MoveFloor(this, floor.guid, spawnPointId, 0, true, true, false, false);
            }
            else
            {
                Debug.LogError(floorName + " : 장소 찾을 수 없음");
            }
        }
    }

    /// <summary>
    /// 대화에서 스테이지 이동을 요청합니다.
    /// </summary>
    public void RequestMoveStageOnConversation(string stageName)
    {
        // Conversation moves are refused with more than one player, where host and clients get
        // different messages, or while a Steam lobby exists. Only after those checks is the
        // move-request gate taken.
        if (PlayerSpawner.MultiplayerList.Count > 1)
        {
            if (isServer)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_NeedToGoMultiZone.ToString());
            }
            else
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_HostOnly.ToString());
            }
            return;
        }

        LobbyManager manager = null;
        GameObject SteamWorksAvailable = SingletonObject.Find("SteamManager");
        if (SteamWorksAvailable)
            SteamWorksAvailable.TryGetComponent(out manager);
        
        if(manager)
        {
            if(manager.HasLobby)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_NeedToGoMultiZone.ToString());
                return;
            }
        }
        

        // The gate flag is set before the command is sent, so it stays set until the owner's timer
        // clears it, whatever the server decides.
        if (moveStageRequested) return;
        moveStageRequested = true;
        // checkSideQuestList is false here, so CmdMoveStage goes straight to ServerLoadStage
        // without the side-story check.
        if(isClient)
            CmdMoveStage(false, this, transform.position, stageName);
    }

    /// <summary>
    /// 스테이지 경계를 지나갈 경우 스테이지간 이동을 시켜줍니다.
    /// </summary>
    /// <param name="stageName"></param>
    public void RequestMoveStage(string stageName)
    {
        // Boundary crossings pass checkSideQuestList true, which turns on the side-story and
        // quest-order checks in CmdMoveStage.
        if (moveStageRequested) return;
        moveStageRequested = true;
        if (isClient)
            CmdMoveStage(true, this, transform.position, stageName);
    }

    [Command]
    void CmdMoveStage(bool checkSideQuestList, PlayerAvatar requested, Vector3 requestPosition, string stageName)
    {
        // Every decision happens in the CanEnterDungeon callback, which supplies whether the group
        // may enter and each client's current main quest node ids.
        DungeonManager.Instance.CanEnterDungeon((canEnterDungeon, allClientsQuestNodeID) =>
        {
            // The quest checks apply only outside a dungeon (isInDungeon 0) and only for boundary
            // requests; everything else goes straight to ServerLoadStage.
            if (isInDungeon == 0 && checkSideQuestList)
            {
                List<QuestClearData> subQuestDataList = new List<QuestClearData>();
                HashSet<MainQuestNodeEntity> sideStoryQuests = new HashSet<MainQuestNodeEntity>();
                // 999999 marks "no value found". If the observer's progress is below 11, all four
                // stay 999999, so myQuestSubChapter >= minimumSubChapter_min holds and only
                // canEnterDungeon decides.
                int minimumQuestOrder = 999999;
                int myQuestSubChapter = 999999;
                int minimumQuestOrder_min = 999999;
                int minimumSubChapter_min = 999999;

                // Progress is read from GameCamera.Instance.Observer's data storage, and the
                // lowest questOrder and subChapterNum are taken over its current main quest nodes.
                if (GameCamera.Instance.Observer.localDataStorage.mainQuestProgress >= 11)
                {
                    var myProgress = GameCamera.Instance.Observer.localDataStorage.GetCurrentMainQuestNode();
                    if (myProgress.Count > 0)
                    {
                        foreach (var quest in myProgress)
                        {
                            minimumQuestOrder = Mathf.Min(minimumQuestOrder, quest.questOrder);
                            myQuestSubChapter = Mathf.Min(myQuestSubChapter, quest.subChapterNum);
                        }
                    }

                    // Lowest questOrder and subChapterNum across every client's current nodes;
                    // node ids the quest database does not know are skipped.
                    foreach (var item in allClientsQuestNodeID)
                    {
                        foreach (var nodeID in item.Value)
                        {
                            MainQuestNodeEntity quest = QuestDatabase.FindMainQuestNodeByID(nodeID);

                            if (quest)
                            {
                                minimumQuestOrder_min = Mathf.Min(minimumQuestOrder_min, quest.questOrder);
                                minimumSubChapter_min = Mathf.Min(minimumSubChapter_min, quest.subChapterNum);
                            }
                        }
                    }
                    

                    // Side-story candidates are main quest nodes whose questOrder equals the
                    // group's lowest and that list at least one related side-story stage.
                    var allquests = QuestDatabase.GetAllMainQuestNodes();
                    foreach (var quest in allquests)
                    {
                        if (quest.questOrder == minimumQuestOrder_min)
                        {
                            if (quest.relatedSideStoryStages.Length > 0)
                            {
                                sideStoryQuests.Add(quest);
                            }
                        }
                    }
                }

                // Each candidate records how many clients currently hold it among their node ids;
                // for example, 2 of 3 clients on that node gives clearedUserCount 2.
                foreach (var quest in sideStoryQuests)
                {
                    QuestClearData data = new QuestClearData();
                    data.quest = quest;
                    data.clearedUserCount = 0;

                    foreach (var item in allClientsQuestNodeID)
                    {
                        if (item.Value.Contains(quest.nodeID))
                        {
                            data.clearedUserCount++;
                        }
                    }

                    subQuestDataList.Add(data);
                }
                Debug.Log($"myQuestOrder: {minimumQuestOrder}, minimumQuestOrder: {minimumQuestOrder_min}");

                // With candidates, the selection panel opens on the host only when the requester
                // is its local player. Any other requester gets the block message on its own
                // connection, and no stage loads.
                if (sideStoryQuests.Count > 0)
                {
                    if (requested && requested.isLocalPlayer)
                    {
                        UIManager.Instance.GetElement<UI_SideStageSelectionPanel>().Open(subQuestDataList, requested, requestPosition);
                    }
                    else
                    {
                        TargetBlockSideStageSelectionPanel(requested.connectionToClient);
                    }
                }
                else
                {
                    // Without candidates, the stage loads only if entry is allowed and the
                    // observer's sub-chapter is not behind the group's lowest. Otherwise every
                    // client sees message type 100.
                    if (canEnterDungeon && myQuestSubChapter >= minimumSubChapter_min)
                    {
                        ServerLoadStage(requestPosition, stageName);
                    }
                    else
                    {
                        RpcBroadcastFailedFromMainQuest(100);
                    }
                }
            }
            
            else
            {
                ServerLoadStage(requestPosition, stageName);
            }
        });
    }

    /// <summary>
    /// Sent to the requester's connection only.
    /// </summary>
    [TargetRpc]
    void TargetBlockSideStageSelectionPanel(NetworkConnectionToClient conn)
    {
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_SideStageSelectionPanelBlock.ToString());
    }
    
    /// <summary>
    /// Server side logic (always from the server)
    /// </summary>
    public void ServerLoadStage(Vector3 requestPosition, string stageName)
    {
        // Counts every connected player: alive, within 3.6 units of the request position, free to
        // travel, and meeting race and stage quest requirements. The first failing rule decides
        // the outcome, and every path still ends with RpcBroadcastStageMovePing.
        var race = DungeonManager.Instance.Race;
        var stage = DungeonManager.Instance.FindStage(stageName);

        bool mySuccess = true;

        int playersGot = 0;
        int playerAlive = 0;
        int playerSameStage = 0;
        int playerGoodToGo = 0;
        int playerNoBattle = 0;

        foreach (var conn in NetworkServer.connections)
        {
            if (conn.Value == null || conn.Value.identity == null)
                continue;
            playersGot++;
            PlayerAvatar player = conn.Value.identity.GetComponent<PlayerAvatar>();

            if (!player.IsDead)
                playerAlive++;

            // Distance is measured from the position sent with the request, so dead players near
            // it also count toward playerSameStage.
            var diff = requestPosition - player.transform.position;

            if (diff.magnitude <= 3.6f)
            {
                playerSameStage++;
            }

            PlayerLocalDataStorage storage = player.GetComponent<PlayerLocalDataStorage>();

            // A player counts as free when in a dungeon, or when mainQuestProgress is none of 2,
            // 4, 6, 8 and 10.
            if(player.isInDungeon > 0)
            {
                playerNoBattle++;
            }
            else if (storage.mainQuestProgress != 2 && storage.mainQuestProgress != 4 &&
                storage.mainQuestProgress != 6 && storage.mainQuestProgress != 8 && storage.mainQuestProgress != 10)
            {
                playerNoBattle++;
            }

            // The race's requirement and then the stage's requirement must both be met, with 0
            // meaning none for either. A missing stage logs an error, and that player is not
            // counted.
            if (race.mainQuestProgressRequired == 0 || storage.mainQuestProgress >= race.mainQuestProgressRequired)
            {
                if (stage != null)
                {
                    if (stage.requireQuestProgress == 0 || storage.mainQuestProgress >= stage.requireQuestProgress)
                    {
                        playerGoodToGo++;
                    }
                }
                else
                {
                    Debug.LogError($"Stage {stageName} not found");
                }
            }
        }
        // Example with 3 players, one dead and far away: playersGot is 3 and playerAlive is 2. If
        // all 3 are free and meet the requirements and both living players stand in range,
        // playerSameStage 2 >= 2 and the stage loads.
        if (playerNoBattle < playersGot) // 멀티 플레이에서 트리에 대화하지 않고 여행 시도시 실패했다고 전하기
        {
            RpcBroadcastFailedFromMainQuest(0);
        }
        else if (playerGoodToGo < playersGot)
        {
            RpcBroadcastFailedFromMainQuest(1);
        }
        else if (playerSameStage >= playerAlive)
        {
            bool endOfDemo;
            // In a demo build, a move to Library ends the demo. Nothing loads, and the owned
            // avatar shows the end box.
            if (ScreenFader.Instance.DemoBuild)
            {
                endOfDemo = stageName == "Library";
            }else
            {
                endOfDemo = false;
            }

            if (!endOfDemo)
            {
                DungeonManager.Instance.LoadStageAndMove(stageName);
            }
            else
            {
                // Only an avatar owned on this instance shows the box; for other players' avatars
                // nothing is shown here.
                if (isOwned)
                {
                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes(multiplayerMessage_EndOfDemo.ToString(), () =>
                    {
                        foreach (var conn in NetworkServer.connections)
                        {
                            if (conn.Value.identity)
                            {
                                var target = conn.Value.identity.GetComponent<PlayerAvatar>();
                                if (target)
                                {
                                    target.ForceDie();
                                }
                            }
                        }
                    }
                    );
                }
            }
        }
        else
        {
            // Players are not gathered, so mySuccess false makes the owner see the need-together
            // message.
            mySuccess = false;
        }

        RpcBroadcastStageMovePing(mySuccess);
    }

    [ClientRpc]
    void RpcBroadcastFailedFromMainQuest(int type)
    {
        // Message codes: 0 shows MainQuestTalkToTree, 1 shows MainQuestProgressNotMatch and 100
        // shows MainQuestMustBeCompletedInTown; any other code shows nothing.
        if(type == 0)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_MainQuestTalkToTree.ToString());
        }
        else if(type == 1)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_MainQuestProgressNotMatch.ToString());
        }
        else if(type == 100)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_MainQuestMustBeCompletedInTown.ToString());
        }
    }

    [ClientRpc]
    void RpcBroadcastStageMovePing(bool success)
    {
        // Other players see a log line and a ping at this player's position. The owner instead
        // sees the need-together message when the move failed.
        if (!isOwned)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(multiplayerMessage_someoneWantsToNextStageMessage.ToString(), "PLAYER", Name, true), Color.white);
            spawner.ClientCreateMultiplayPing(transform.position);
        }

        if (!success)
        {
            if (isOwned)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_NeedTogether.ToString());
            }
        }
    }

    /// <summary>
    /// 월드 맵을 엽니다.
    /// </summary>
    public void RequestWorldMap(Vector3 requestPosition, int moveSoundIdx, bool isQuestBoard)
    {
        // Shares the move-request gate, so a world-map request right after a stage request is
        // ignored until the owner's timer clears it.
        if (moveStageRequested) return;
        moveStageRequested = true;

        if (isServer)
        {
            RpcWriteWantsToNextLog();

            // Players must gather within 10 units, or within 3 when the request comes from a quest
            // board.
            float distance = 10;

            if(isQuestBoard)
            {
                distance = 3;
            }

            int playersGot = 0;
            int playerSameStage = 0;

            int playersInBattle = 0;

            foreach (var conn in NetworkServer.connections)
            {
                if (conn.Value == null || conn.Value.identity == null)
                    continue;
                PlayerAvatar player = conn.Value.identity.GetComponent<PlayerAvatar>();

                // playersGot counts only living players, while playerSameStage counts any player
                // in range. For example, 2 living and 1 dead player all within 10 units give 2 <=
                // 3, which passes.
                if (!player.IsDead)
                    playersGot++;

                var diff = requestPosition - player.transform.position;

                if (diff.magnitude <= distance)
                {
                    playerSameStage++;
                }
                if (player.IsInBattle)
                    playersInBattle++;
            }

            bool completeEvent = false;
            string nextFloor = "";

            bool isFlowerField = false;
            string connectionToFlowerField = "";
            // The floor lookup is wrapped in try/catch. An exception is logged, and the defaults
            // are kept: no quest event, not the town, event not completed.
            if(DungeonManager.Instance)
                try
                {
                    if (DungeonManager.Instance.generatedFloors.TryGetValue(currentFloorGuid, out FloorData curFloor))
                    {
                        nextFloor = curFloor.questBoardEventId;
                        // A floor whose stage is StageEntity_GrasslandTown takes its first
                        // connection, when it has one, as the direct destination.
                        if (DungeonManager.Instance.FindStage(curFloor.stageName) is StageEntity_GrasslandTown)
                        {
                            if (curFloor.connectionToOtherFloors.Length > 0)
                                connectionToFlowerField = curFloor.connectionToOtherFloors[0];
                            isFlowerField = true;
                        }

                        // The floor's generator is found by guid, and the last match wins. Without
                        // a generator, the quest event counts as not completed.
                        FloorGenerator gen = null;
                        foreach (FloorGenerator q in FloorGenerator.FloorGenerators)
                        {
                            if (q && q.guid == curFloor.guid)
                                gen = q;
                        }

                        if (gen)
                            completeEvent = gen.isQuestObjectiveCompleted;
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }

            //퀘스트 완료 전 열면 막아줌
            if (!string.IsNullOrEmpty(nextFloor) && !completeEvent)
            {
                // A floor with a quest board event id blocks the map until its generator reports
                // the objective complete. On this server path, error 2 is shown only when the
                // server is also a client.
                if(isClient)
                    OpenWorldMapErrorMessage(2);
            }
            else
            {
                // In the town, a quest board opens the world map, while other entry points move
                // everyone to the connected floor's FLOORSTARTING spawn. Anywhere else, the map
                // opens for all clients.
                if (playersGot <= playerSameStage && playersInBattle == 0)
                {
                    if (isFlowerField)
                    {
                        if (isQuestBoard)
                        {
                            RpcOpenWorldMap(moveSoundIdx);
                        }else
                        {
                            if (!string.IsNullOrEmpty(connectionToFlowerField))
                            {
                                MoveFloorViaWorldmap(connectionToFlowerField, false, "FLOORSTARTING");
                            }
                            else
                            {
                                Debug.LogError("Quest Board Reward Floor Guid is null or empty");
                                RpcOpenWorldMap(moveSoundIdx);
                            }
                        }
                    }
                    else
                    {
                        RpcOpenWorldMap(moveSoundIdx);
                    }
                }
                else
                {
                    // Errors on this path are shown locally, and only when the server is also a
                    // client.
                    if (isClient)
                    {
                        if (playersInBattle <= 0)
                        {
                            OpenWorldMapErrorMessage(0);
                        }
                        else
                        {
                            OpenWorldMapErrorMessage(1);
                        }
                    }
                }
            }
        }
        else
        {
            // Clients send the request to CmdRequestWorldMap, which repeats the same checks on the
            // server.
            CmdRequestWorldMap(requestPosition, moveSoundIdx, isQuestBoard);
        }
    }

    /// <summary>
    /// Server copy of the host path in RequestWorldMap. Errors go to the requesting connection
    /// through TargeWorldMapErrorMessage instead of being shown locally.
    /// </summary>
    [Command]
    void CmdRequestWorldMap(Vector3 requestPosition, int moveSoundIdx, bool isQuestBoard)
    {
        RpcWriteWantsToNextLog();

        int playersGot = 0;
        int playerSameStage = 0;

        int playersInBattle = 0;

        foreach (var conn in NetworkServer.connections)
        {
            if (conn.Value == null || conn.Value.identity == null)
                continue;
            PlayerAvatar player = conn.Value.identity.GetComponent<PlayerAvatar>();

            if (!player.IsDead)
                playersGot++;

            var diff = requestPosition - player.transform.position;

            // Same radius rule: 3 units for a quest board, otherwise 10.
            if (diff.magnitude <= (isQuestBoard ? 3 : 10))
            {
                playerSameStage++;
            }
            if (player.IsInBattle)
                playersInBattle++;
        }

        bool completeEvent = false;
        string nextFloor = "";

        // 퀘스트 보드
        bool isFlowerField = false;
        string connectionToFlowerField = "";
        if (DungeonManager.Instance)
            try
            {
                if (DungeonManager.Instance.generatedFloors.TryGetValue(currentFloorGuid, out FloorData curFloor))
                {
                    nextFloor = curFloor.questBoardEventId;
                    if (DungeonManager.Instance.FindStage(curFloor.stageName) is StageEntity_GrasslandTown)
                    {
                        if (curFloor.connectionToOtherFloors.Length > 0)
                            connectionToFlowerField = curFloor.connectionToOtherFloors[0];
                        isFlowerField = true;
                    }

                    FloorGenerator gen = null;
                    foreach (FloorGenerator q in FloorGenerator.FloorGenerators)
                    {
                        if (q && q.guid == curFloor.guid)
                            gen = q;
                    }
                    if (gen)
                        completeEvent = gen.isQuestObjectiveCompleted;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

        //퀘스트 완료 전 열면 막아줌
        if (!string.IsNullOrEmpty(nextFloor) && !completeEvent)
        {
            TargeWorldMapErrorMessage(connectionToClient, 2);
        }
        else
        {
            if (playersGot <= playerSameStage && playersInBattle == 0)
            {
                if (isFlowerField)
                {
                    if (isQuestBoard)
                    {
                        RpcOpenWorldMap(moveSoundIdx);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(connectionToFlowerField))
                        {
                            MoveFloorViaWorldmap(connectionToFlowerField, false, "FLOORSTARTING");
                        }
                        else
                        {
                            Debug.LogError("Quest Board Reward Floor Guid is null or empty");
                            RpcOpenWorldMap(moveSoundIdx);
                        }
                    }
                }
                else
                {
                    RpcOpenWorldMap(moveSoundIdx);
                }
            }
            else
            {
                if (playersInBattle <= 0)
                {
                    TargeWorldMapErrorMessage(connectionToClient, 0);
                }
                else
                {
                    TargeWorldMapErrorMessage(connectionToClient, 1);
                }
            }
        }
    }

    /// <summary>
    /// Non-owners log that this player wants to move on and see a ping at its position; the owner
    /// sees nothing.
    /// </summary>
    [ClientRpc]
    void RpcWriteWantsToNextLog()
    {
        if (!isOwned)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(multiplayerMessage_someoneWantsToNextMessage.ToString(), "PLAYER", Name, true), Color.white);
            spawner.ClientCreateMultiplayPing(transform.position);
        }
    }

    [ClientRpc]
    void RpcOpenWorldMap(int moveSoundIdx)
    {
        // The map opens only on clients whose UI has no control stack open; other clients skip it.
        if (UIManager.Instance.CurrentControlStack == null)
        {
            UIManager.Instance.GetElement<UI_NewWorldMapPanel>().SetMoveSound(moveSoundIdx);
            UIManager.Instance.GetElement<UI_NewWorldMapPanel>().Open();
        }
    }

    [Command]
    void CmdRequestTogetherMoveAppeal()
    {
        RpcWriteWantsToNextLog();
    }

    /// <summary>
    /// Takes the move-request gate too, so it cannot be repeated until the owner's timer clears it.
    /// </summary>
    public void RequestTogetherMoveAppeal()
    {
        if (moveStageRequested) return;
        moveStageRequested = true;
        if (isServer)
        {
            RpcWriteWantsToNextLog();
        }
        else
        {
            CmdRequestTogetherMoveAppeal();
        }
    }

    [TargetRpc]
    void TargeWorldMapErrorMessage(NetworkConnectionToClient conn, sbyte errType)
    {
        OpenWorldMapErrorMessage(errType);
    }

    /// <summary>
    /// Error codes: 0 means not together, 1 means someone is in battle and 2 means the quest board
    /// event is not completed. Any other code shows a fallback text containing the number.
    /// </summary>
    [Client]
    void OpenWorldMapErrorMessage(sbyte errType)
    {
        if (errType == 0)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_NeedTogether.ToString());
        }
        else if (errType == 1)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantMoveIsInBattleString.ToString());
        }
        else if (errType == 2)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(multiplayerMessage_QuestBoardEventNotCompleted.ToString());
        }
        else
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open($"WORLD_MAP_OPEN_FAILED_UNKNOWN_ERRCODE_{errType.ToString()}");
        }
    }

    #region Request World Map Mouse Cursor Broadcast

    public void RequestWorldMapMouseClick()
    {
        if (isServer)
        {
            RpcSendWorldMapMouseClick(netId);
        }
        else
        {
            CmdRequestWorldMapMouseClick(netId);
        }
    }

    [Command]
    private void CmdRequestWorldMapMouseClick(uint netId)
    {
        RpcSendWorldMapMouseClick(netId);
    }

    [ClientRpc]
    void RpcSendWorldMapMouseClick(uint netId)
    {
    }
    #endregion

    #endregion

    /// <summary>
    /// On the server, isClient is true only when this instance is also a client (host mode). Only
    /// then does TargetPrepareTravel go to this avatar's owning connection.
    /// </summary>
    [Server]
    public void ServerPrepareTravel()
    {
        if(isClient)TargetPrepareTravel(this.connectionToClient);
    }

    public event System.Action OnTravelPreparedClientside;
    [TargetRpc]
    void TargetPrepareTravel(NetworkConnectionToClient conn)
    {
        OnTravelPreparedClientside?.Invoke();
    }

    #region 동료 회복

    /// <summary>
    /// Other clients log the joined player's name in yellow; the owner's own screen skips it.
    /// </summary>
    [ClientRpc]
    public void RpcJoinLog(string name)
    {
        if (!isOwned)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(multiplayerMessage_Joined.ToString(), "PLAYER", name, true), Color.yellow);
        }
    }

    /// <summary>
    /// The reviver gives the patient half its HP rounded up and keeps half, never below 1. For
    /// example, hp 15 revives the patient at 8 and leaves the reviver at 7.5; hp 1 gives the
    /// patient 1 and leaves the reviver at 1.
    /// </summary>
    public void ReviveAnotherPlayer(PlayerAvatar patient)
    {
        if (isServer)
        {
            int reviveHp = Mathf.CeilToInt(hp * 0.5f);
            patient.Revive(reviveHp);

            float restHp = hp * 0.5f;
            if (restHp < 1) restHp = 1;
            SetHp(restHp);

            // Every client raises OnReviveFromOtherPlayerClientside, and the reviver's own screen
            // also shakes and shows the revive effect.
            RpcRevived(patient.transform.position, this, patient);

            // On the host path the hit warning opens locally; the command path sends it through
            // TargetGiveHp instead.
            UIManager.Instance.GetElement<UI_HitWarning>().Open();
        }
        else
        {
            CmdReviveAnotherPlayer(patient);
        }
    }

    /// <summary>
    /// Lets a client revive its own avatar on the server with a chosen HP.
    /// </summary>
    [Command]
    public void CmdRevive(float reviveHp)
    {
        Revive(reviveHp);
    }

    /// <summary>
    /// Server copy of ReviveAnotherPlayer for clients. The hit warning goes to the reviver's
    /// connection instead of opening locally.
    /// </summary>
    [Command]
    void CmdReviveAnotherPlayer(PlayerAvatar patient)
    {
        int reviveHp = Mathf.CeilToInt(hp * 0.5f);
        patient.Revive(reviveHp);

        float restHp = hp * 0.5f;
        if (restHp < 1) restHp = 1;
        SetHp(restHp);

        RpcRevived(patient.transform.position, this, patient);

        TargetGiveHp(connectionToClient);
    }

    public event System.Action<PlayerAvatar, PlayerAvatar> OnReviveFromOtherPlayerClientside;
    [ClientRpc]
    void RpcRevived(Vector3 position, PlayerAvatar doctor, PlayerAvatar patient)
    {
        // This RPC runs on the reviver's avatar, so isLocalPlayer is true only on the reviver's
        // own screen.
        if (isLocalPlayer)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(position, EShakeCameraType.Continous, new Vector2(0.0625f, 0.0625f), 0.15f, 1f);
            SpriteFx.Pool.Spawn(reviveAnotherPlayerFx, position);
        }

        OnReviveFromOtherPlayerClientside?.Invoke(doctor, patient);
    }

    [TargetRpc]
    void TargetGiveHp(NetworkConnectionToClient conn)
    {
        UIManager.Instance.GetElement<UI_HitWarning>().Open();
    }
    #endregion

    #region Revive Progress bar

    [Command]
    void CmdStartRevive(PlayerAvatar reviveTarget, float time)
    {
        RpcCreateReviveUI(reviveTarget, time);
    }

    /// <summary>
    /// Each client spawns a pooled revive bar at this player's position. The last one is kept in
    /// curProgressBar so StopRevive can despawn it; a second start replaces the reference.
    /// </summary>
    [ClientRpc]
    void RpcCreateReviveUI(PlayerAvatar reviveTarget, float time)
    {
        curProgressBar = UIManager.Pool.Spawn<UI_UnitReviveProgressBar>(transform.position);
        curProgressBar.SetInitialize(reviveTarget, this, time);
    }

    public void StartRevive(PlayerAvatar reviveTarget, float time)
    {
        if (isServer)
        {
            RpcCreateReviveUI(reviveTarget, time);
        }
        else
        {
            CmdStartRevive(reviveTarget, time);
        }
    }

    [Command]
    void CmdStopRevive()
    {
        RpcRemoveReviveUI();
    }

    [ClientRpc]
    void RpcRemoveReviveUI()
    {
        // Despawns only if the bar is still spawned; the reference is cleared either way.
        if (curProgressBar && curProgressBar.IsSpawned)
            curProgressBar.Despawn();
        curProgressBar = null;
    }

    public void StopRevive()
    {
        if (isServer)
        {
            RpcRemoveReviveUI();
        }
        else
        {
            CmdStopRevive();
        }
    }
    #endregion

    #region SpriteFx Trigger

    /// <summary>
    /// Despawns the pooled cast ground effect if present, then forgets it.
    /// </summary>
    void DespawnCastGroundFx()
    {
        if (currentCastGroundFx)
            currentCastGroundFx.Despawn();
        currentCastGroundFx = null;
    }
    #endregion

    #region Server Event Callback
    /// <summary>
    /// Runs before each attack this player makes, and friendly targets are left as they are. For a
    /// non-dummy target, safe mode denies the hit; otherwise the hit is blocked when
    /// DungeonManager.BreakShieldOfReason returns false. Dummies bypass both checks.
    /// </summary>
    private void HandleBeforeAttack(UnitAvatar target, DamageInstance damage)
    {
        if (RuntimeFactionManager.Instance.GetRelationBehaviour(target.faction, faction, target.attackableTargetSelector) ==
            ERelationBehaviour.Friendly)
        {
            return;
        }

        if (target.monsterType != EMonsterType.Dummy)
        {
            if (safeMode == true)
            {
                damage.failed = EDamageFailType.Deny;
            }
            else if (DungeonManager.Instance.BreakShieldOfReason(target) == false)
            {
                damage.failed = EDamageFailType.Block;
            }
        }
    }
    #endregion

    /// <summary>
    /// 인게임에서 사용하는 플레이어 이름을 재설정합니다. PlayerLocalDataStorage의 경우, SavableParams의 싱크를 사용해야하기 때문에 존재합니다.
    /// </summary>
    /// <param name="name"></param>
    public void SetPlayerName(string name)
    {
        // The server writes the SyncVar directly, clients ask the server, and Name reads the
        // replicated value.
        if (isServer)
            playerNameSource = name;
        else
            CmdSetPlayerName(name);
    }

    [Command]
    void CmdSetPlayerName(string name)
    {
        playerNameSource = name;
    }

    #region Custom Sprite Animation
    /// <summary>
    /// Maps animation request strings to the flags the transition table reads. Starts and stops
    /// come in pairs, and an unknown string only logs a warning.
    /// </summary>
    public override void RequestCustomSpriteAnimation(string request)
    {
        switch (request)
        {
            case "GreatSwordSwing_Start":
                isGreatSwordSwing = true;
                greatsworSwingSpeed = 1.0f;
                break;

            // A fast swing sets the speed factor to 3, tripling the rate UpdateCostumeOutfit
            // computes for the swing states.
            case "GreatSwordSwing_StartFast":
                isGreatSwordSwing = true;
                greatsworSwingSpeed = 3.0f;
                break;

            case "GreatSwordSwing_Stop":
                isGreatSwordSwing = false;
                break;

            case "GreatSwordSweep_Start":
                isGreatSwordSweep = true;
                break;

            case "GreatSwordSweep_Stop":
                isGreatSwordSweep = false;
                break;

            // Whirlwind start sets both the trigger, which enters READY, and the value, which
            // moves READY to WHIRLWIND. Stop clears only the value, which moves WHIRLWIND back to
            // IDLE.
            case "WhirlWind_Start":
                whirlWindAnimationTrigger.SetValue(true);
                whirlWindAnimationValue = true;
                break;

            case "WhirlWind_Stop":
                whirlWindAnimationValue = false;
                break;
            case "Attack_Start":
                attackingAnimationRequest = true;
                break;
            case "Attack_Stop":
                attackingAnimationRequest = false;
                break;
            default:
                Debug.LogWarning($"커스텀 스프라이트 애니메이션 지정되지 않음 : {request}");
                break;
        }
    }
    #endregion

    #region Passive Stat
    /// <summary>
    /// Saved points for one passive, consumed by LoadPassiveStatOnServer.
    /// </summary>
    public struct PassiveStatSaveData
    {
        public ulong id;
        public int point;
    }

    /// <summary>
    /// Returns 0 for passives without an entry.
    /// </summary>
    public int GetPassiveStat(ulong id)
    {
        int point;
        if(passiveStats.TryGetValue(id, out point))
        {
            return point;
        }
        return 0;
    }
   
    /// <summary>
    /// Full reset on the server. It removes every passive status, disables and network-destroys
    /// every perk object, then empties all passive dictionaries, which makes all maxPassivePoint
    /// points available again.
    /// </summary>
    [Command]
    public void CmdResetPassiveStat()
    {
        //clear status
        foreach (var item in passiveStatInstances)
        {
            foreach (var status in item.Value)
            {
                status.RemoveStatus();
                status.ClearTarget();
            }
        }

        // Null lists and already destroyed perks are skipped.
        foreach (var item in passiveLV5Perk)
        {
            if(item.Value != null)
            {
                foreach (var perk in item.Value)
                {
                    if (perk != null)
                    {
                        perk.Disable();
                        NetworkServer.Destroy(perk.gameObject);
                    }
                }
            }
        }

        foreach (var item in passiveLV10Perk)
        {
            if (item.Value != null)
            {
                foreach (var perk in item.Value)
                {
                    if (perk != null)
                    {
                        perk.Disable();
                        NetworkServer.Destroy(perk.gameObject);
                    }
                }
            }
        }

        foreach (var item in passiveLV20Perk)
        {
            if (item.Value != null)
            {
                foreach (var perk in item.Value)
                {
                    if (perk != null)
                    {
                        perk.Disable();
                        NetworkServer.Destroy(perk.gameObject);
                    }
                }
            }
        }

        //clear
        passiveStats.Clear();
        passiveStatInstances.Clear();
        passiveLV5Perk.Clear();
        passiveLV10Perk.Clear();
        passiveLV20Perk.Clear();
    }

    [Command]
    public void CmdAddPassiveStat(ulong id, int amount, bool fromSave)
    {
        AddPassiveStatOnServer(id, amount, fromSave);
    }

    /// <summary>
    /// Applies a change of amount points to one passive and rebuilds its effects. Statuses are
    /// recreated for the new level. Perks at 5, 10 and 20 points spawn when the level reaches the
    /// threshold and are destroyed when it drops below.
    /// </summary>
    void AddPassiveStatOnServer(ulong id, int amount, bool fromSave)
    {
        int total = 0;
        foreach (var item in passiveStats.Values)
            total += item;
        // Positive amounts are capped by the points left; negative amounts pass through unchanged.
        // For example, maxPassivePoint 5 with 3 already spent turns an amount of 4 into 2.
        amount = Mathf.Min(maxPassivePoint - total, amount);


        // A missing id is created with 0 points before the checks, so the key exists even when the
        // call returns early.
        if (!passiveStats.ContainsKey(id))
            passiveStats[id] = 0;

        // Removing points from a passive already at 0 returns without changes.
        if (passiveStats[id] <= 0 && amount < 0)
            return;

        PassiveEntity entity = PassiveDatabase.Find(id);
        if (!entity)
            return;

        // For example, level 4 plus 2 with maxLevel 5 gives 5, and level 1 minus 3 gives 0.
        int pNext = passiveStats[id] + amount;
        pNext = Mathf.Min(pNext, entity.maxLevel);
        pNext = Mathf.Max(pNext, 0);
        passiveStats[id] = pNext;

        //reset status
        List<StatusInstance> exist;
        // The old statuses for this id are removed and the entry dropped, so repeated calls never
        // stack statuses.
        if (passiveStatInstances.TryGetValue(id, out exist))
        {
            if (exist != null)
            {
                foreach (var status in exist)
                {
                    status.RemoveStatus();
                    status.ClearTarget();
                }
                exist.Clear();
            }
            
            passiveStatInstances.Remove(id);
        }

        if (!entity)
            return;
        //stats
        if (passiveStats[id] > 0)
        {
            // Each stat in entity.addStats is scaled by the level; for example, a status value of
            // 2 at level 3 becomes 6. When loading from a save, they are applied with
            // ApplyStatus(false).
            passiveStatInstances[id] = new List<StatusInstance>();
            foreach (var stat in entity.addStats)
            {
                StatusInstance status = StatusDatabase.CreateStatusEntity(stat);
                status.SetTarget(this);
                status.SetValue(status.Value * passiveStats[id]);
                status.ApplyStatus(!fromSave);

                passiveStatInstances[id].Add(status);
            }
        }

        // The level-5 perk is spawned once with this player as owner. Each PassiveObject component
        // on it is enabled and recorded, and clients are notified once per component.
        if (passiveStats[id] >= 5)
        {
            if (!passiveLV5Perk.ContainsKey(id))
            {
                if (entity.lv5PerkPrefab)
                {
                    GameObject perkInstance = Instantiate(entity.lv5PerkPrefab);
                    NetworkServer.Spawn(perkInstance, gameObject);

                    foreach (PassiveObject p in perkInstance.GetComponents<PassiveObject>())
                    {
                        p.Enable(this, !fromSave);

                        if (!passiveLV5Perk.ContainsKey(id))
                            passiveLV5Perk[id] = new List<PassiveObject>();
                        passiveLV5Perk[id].Add(p);

                        RpcPassivePerkActivate();
                    }
                    
                }
            }
        }
        else
        {
            // Below 5 points, any level-5 perk objects are disabled and destroyed and the id is
            // removed, so raising the level again spawns a fresh perk.
            if (passiveLV5Perk.ContainsKey(id))
            {
                if(passiveLV5Perk[id] != null)
                {
                    foreach (var p in passiveLV5Perk[id])
                    {
                        if (p != null)
                        {
                            p.Disable();
                            NetworkServer.Destroy(p.gameObject);
                        }
                    }
                    passiveLV5Perk[id].Clear();
                }
                passiveLV5Perk.Remove(id);
            }
        }
        
        // Level-10 and level-20 perks follow the same spawn and removal rules at their own
        // thresholds.
        if (passiveStats[id] >= 10)
        {
            if (!passiveLV10Perk.ContainsKey(id))
            {
                if (entity.lv10PerkPrefab)
                {
                    GameObject perkInstance = Instantiate(entity.lv10PerkPrefab);
                    NetworkServer.Spawn(perkInstance, gameObject);

                    foreach (PassiveObject p in perkInstance.GetComponents<PassiveObject>())
                    {
                        p.Enable(this, !fromSave);

                        if (!passiveLV10Perk.ContainsKey(id))
                            passiveLV10Perk[id] = new List<PassiveObject>();
                        passiveLV10Perk[id].Add(p);

                        RpcPassivePerkActivate();
                    }
                    
                }
            }
        }
        else
        {
            if (passiveLV10Perk.ContainsKey(id))
            {
                if (passiveLV10Perk[id] != null)
                {
                    foreach (var p in passiveLV10Perk[id])
                    {
                        if (p != null)
                        {
                            p.Disable();
                            NetworkServer.Destroy(p.gameObject);
                        }
                    }
                    passiveLV10Perk[id].Clear();
                }
                passiveLV10Perk.Remove(id);
            }
        }

        if (passiveStats[id] >= 20)
        {
            if (!passiveLV20Perk.ContainsKey(id))
            {
                if (entity.lv20PerkPrefab)
                {
                    GameObject perkInstance = Instantiate(entity.lv20PerkPrefab);
                    NetworkServer.Spawn(perkInstance, gameObject);

                    foreach (PassiveObject p in perkInstance.GetComponents<PassiveObject>())
                    {
                        p.Enable(this, !fromSave);

                        if (!passiveLV20Perk.ContainsKey(id))
                            passiveLV20Perk[id] = new List<PassiveObject>();
                        passiveLV20Perk[id].Add(p);

                        RpcPassivePerkActivate();
                    }
                    
                }
            }
        }
        else
        {
            if (passiveLV20Perk.ContainsKey(id))
            {
                if (passiveLV20Perk[id] != null)
                {
                    foreach (var p in passiveLV20Perk[id])
                    {
                        if (p != null)
                        {
                            p.Disable();
                            NetworkServer.Destroy(p.gameObject);
                        }
                    }
                    passiveLV20Perk[id].Clear();
                }
                passiveLV20Perk.Remove(id);
            }
        }
    }

    /// <summary>
    /// Raised on every client once for each perk component the server enables.
    /// </summary>
    public System.Action OnPassivePerkActivatedClientside;
    [ClientRpc]
    void RpcPassivePerkActivate()
    {
        OnPassivePerkActivatedClientside?.Invoke();
    }
    #endregion

    #region Sephirite Reward
    /// <summary>
    /// The server takes the pick directly; clients go through CmdSelectSephiriteReward.
    /// </summary>
    public void SelectSephiriteReward(Sephirite sephirite, int idx, ItemPosition inventory)
    {
        if (isServer)
            LocalSelectSephiriteReward(sephirite, idx, inventory);
        else
            CmdSelectSephiriteReward(sephirite, idx, inventory);
    }

    [Command]
    void CmdSelectSephiriteReward(Sephirite sephirite, int idx, ItemPosition inventory)
    {
        LocalSelectSephiriteReward(sephirite, idx, inventory);
    }

    /// <summary>
    /// Places reward idx of the sephirite into the inventory, consumes the sephirite and advances
    /// the level-up queue. A negative idx takes no item but still consumes the sephirite. The early
    /// returns (unknown item, wrong row, no slot) happen before the sephirite is consumed.
    /// </summary>
    [Server]
    void LocalSelectSephiriteReward(Sephirite sephirite, int idx, ItemPosition inventory)
    {
        Debug.Log("LocalSelectSephiriteReward : " + sephirite.name + " " + idx + " " + inventory.ToString());
        if (idx >= 0)
        {
            int rewardItemId = sephirite.Rewards[idx].entityID;

            var outItemEntity = ItemDatabase.FindItemById(rewardItemId);
            if (!outItemEntity)
            {
                Debug.LogError("ItemEntity not found : " + rewardItemId);
                return;
            }


            // Rows from 100 up accept only potions; any other item returns here.
            if(inventory.y >= 100 && outItemEntity.type != EItemType.Potion)
            {
                return;
            }

            //Check has Valid Grid Slot
            bool getSuccessed = false;
            // Slot check per item type. The chosen cell is used only when it is empty; when it is
            // occupied, x and y are set to -1 so the item is placed automatically.
            if(outItemEntity.type == EItemType.Charm)
            {
                // With uniquePairCount above 0, a charm that is already held succeeds at once;
                // otherwise an empty charm slot is needed.
                if(Inventory.uniquePairCount > 0)
                {
                    sbyte itemposx, itemPosY, order;
                    if (Inventory.HasItem(outItemEntity, out itemposx, out itemPosY, out order))
                    {
                        getSuccessed = true;
                    }
                    else
                    {
                        if (Inventory.GetEmptySlotCount(outItemEntity.type) > 0)
                        {
                            if (Inventory.FindItem(inventory) != null)
                            {
                                inventory.x = -1;
                                inventory.y = -1;
                            }
                            getSuccessed = true;
                        }
                    }
                }
                else
                {
                    // Without unique pairs, only charms whose resource prefab has Charm_Basic are
                    // accepted. A unique-effect charm that is already held fails, and any other
                    // charm needs an empty slot.
                    if (outItemEntity.resourcePrefab && outItemEntity.resourcePrefab.TryGetComponent<Charm_Basic>(out var resource))
                    {
                        if (!resource.isUniqueEffect || !Inventory.HasItem(outItemEntity, out sbyte posX, out sbyte posY, out sbyte itemCount))
                        {
                            if (Inventory.GetEmptySlotCount(outItemEntity.type) > 0)
                            {
                                if (Inventory.FindItem(inventory) != null)
                                {
                                    inventory.x = -1;
                                    inventory.y = -1;
                                }
                                getSuccessed = true;
                            }
                        }
                    }
                }
            }
            else if (ItemDatabase.MaxStackCount(outItemEntity.type) > 1)
            {
                // A stackable item that is already held goes to automatic placement while its
                // stack is below the limit, for example 3 of 5, and fails when the stack is full.
                // A new stackable needs an empty slot.
                if (Inventory.HasItem(outItemEntity, out sbyte posX, out sbyte posY, out sbyte currentItemCount))
                {
                    if (currentItemCount < ItemDatabase.MaxStackCount(outItemEntity.type))
                    {
                        inventory.x = -1;
                        inventory.y = -1;
                        getSuccessed = true;
                    }
                }
                else
                {
                    if (Inventory.GetEmptySlotCount(outItemEntity.type) > 0)
                    {
                        if (Inventory.FindItem(inventory) != null)
                        {
                            inventory.x = -1;
                            inventory.y = -1;
                        }
                        getSuccessed = true;
                    }
                }
            }
            else
            {
                // Non-stackable items need an empty slot of their type.
                if (Inventory.GetEmptySlotCount(outItemEntity.type) > 0)
                {
                    if (Inventory.FindItem(inventory) != null)
                    {
                        inventory.x = -1;
                        inventory.y = -1;
                    }
                    getSuccessed = true;
                }
            }

            if(!getSuccessed)
            {
                Debug.Log("Sephirite Failed : No Slot");
                return;
            }

            //Try Add
            if (inventory.x < 0 || inventory.y < 0)
            {
                // An x or y of -1 means automatic placement; otherwise the item goes to the chosen
                // cell. Both keep the reward's instance id and the sephirite's rotation.
                ItemMetadata meta = new ItemMetadata(sephirite.Rewards[idx].instanceID, sephirite.Rewards[idx].entityID, 1);
                Inventory.AddItem(meta, sephirite.rotation, true, true);
            }
            else
            {
                ItemMetadata meta = new ItemMetadata(sephirite.Rewards[idx].instanceID, sephirite.Rewards[idx].entityID, 1);
                Inventory.AddItemAtPosition(meta, inventory, sephirite.rotation, true, true);
            }
        }

        //Destroy
        sephirite.AcquireAndDestroy();

        // The consumed sephirite is removed from the level-up queue if it is there. If another one
        // waits at the front, its items are generated and clients reopen the UI with it; otherwise
        // clients get null, which closes the UI. Errors in this step are logged.
        if(TryGetComponent<LevelController>(out var controller))
        {
            Debug.Log("Level Controller Sephirite Reward Request");
            try
            {
                if (controller.levelUpQueue.Contains(sephirite))
                {
                    Debug.Log("Level Controller Sephirite Reward Request : Sephirite found in level up queue. Removing it from queue.");
                    controller.levelUpQueue.Remove(sephirite);
                }
                else
                {
                    Debug.Log("Level Controller Sephirite Reward Request : This Sephirite is not element of level up queue");
                }

                if (controller.levelUpQueue.Count > 0 && controller.levelUpQueue[0])
                {
                    controller.levelUpQueue[0].GenerateItems(gameObject);
                    RpcOpenSephiriteUI(controller.levelUpQueue[0]);
                }
                else
                {
                    RpcOpenSephiriteUI_Null();
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError("Error in LocalSelectSephiriteReward : " + e.Message + " ///// " + e.StackTrace);
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Receives the next queued sephirite, or null when the queue is empty.
    /// </summary>
    public event System.Action<Sephirite> OnSephiriteUIReopenlientside;
    [ClientRpc]
    void RpcOpenSephiriteUI(Sephirite sephirite)
    {
        Debug.Log("RpcOpenSephiriteUI : " + sephirite);
        OnSephiriteUIReopenlientside?.Invoke(sephirite);
    }

    [ClientRpc]
    void RpcOpenSephiriteUI_Null()
    {
        Debug.Log("RpcOpenSephiriteUI (Null, Close Requested)");
        OnSephiriteUIReopenlientside?.Invoke(null);
    }
    #endregion

    #region Chat Bubble

    /// <summary>
    /// Local only. The bubble is parented under the AppWorldUI object when that exists, and placed
    /// above this player at its height plus 0.25.
    /// </summary>
    public void CreateChatBubble(string message)
    {
        if(currentChatBubble)
        {
            Destroy(currentChatBubble.gameObject);
            currentChatBubble = null;
        }

        GameObject obj = SingletonObject.Find("AppWorldUI");
        if(obj)
        {
            currentChatBubble = Instantiate(chatBubblePrefab, obj.transform);
            currentChatBubble.SetText(transform, TopdownActor.size.y + 0.25f, message);
        }
    }

    #endregion

    /// <summary>
    /// Both overrides also add to the per-location SyncVars, in addition to whatever the base
    /// records.
    /// </summary>
    public override void AddReceivedDamage(float damage)
    {
        base.AddReceivedDamage(damage);
        receivedDamage_LastLocation = receivedDamage_LastLocation + damage;
    }

    public override void AddReceivedShieldDamage(float damage)
    {
        base.AddReceivedShieldDamage(damage);
        receivedShieldDamage_LastLocation = receivedShieldDamage_LastLocation + damage;
    }

    /// <summary>
    /// A side-story quest with the number of clients whose current node list includes it;
    /// CmdMoveStage fills these for the selection panel.
    /// </summary>
    public class QuestClearData
    {
        public MainQuestNodeEntity quest;
        public int clearedUserCount;
    }
}
