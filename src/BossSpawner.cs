/*
 * Runs a networked boss encounter from spawn to reward. On the server, OnStartServer scales the
 * boss's HP, damage and defense from stage data, player count and hard-mode settings. It then
 * spawns the boss invulnerable and untargetable, with its AI disabled, and hooks the AI's death
 * and phase-change callbacks. Update waits for a player to enter the detect area or for a switch,
 * pins challengers and their followers inside the prevent area, and counts skip votes. StartBattle
 * runs the entry cutscene coroutine, and ServerEndBossDramaticDie hands out rewards, reopens doors
 * and revives the dead. Client RPCs drive the camera, letterbox, HP bar, save counters and
 * achievements.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using Newtonsoft.Json;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Implements IXml through Import and Export of a "bossSpawner" element. Implements IRandomID
/// through SetRandomID, whose seed is passed to the boss and mixed into the seeds of the sephirite
/// rewards.
/// </summary>
public class BossSpawner : NetworkAreaProp, IXml, IRandomID
{
    /// <summary>
    /// Stays -1 until SetRandomID runs. OnStartServer draws a random value only when SetRandomID
    /// was not called first.
    /// </summary>
    public int RandomID { get; private set; } = -1;
    public EventReference bossBgmEvent;
    public SocialIDEntity bossSocialID;
    /// <summary>
    /// ServerEndBossDramaticDie loads this name from the "Sephirite/" resources folder. If the load
    /// fails, no sephirite is given and its slot is dropped from the reward ring count.
    /// </summary>
    public string sephiritePrefabResource = "Sephirite_Huge";
    public string tabletSephiritePrefabResource = "Sephirite_Tablet";
    /// <summary>
    /// At battle start each point is circle-cast with radius 1: GoatGates found there are closed
    /// and other IPower objects are switched off. The same points are reopened or re-powered when
    /// the death cutscene ends.
    /// </summary>
    public Transform[] doorPowerPoints = new Transform[0];
    /// <summary>
    /// Offset for the camera while it is held on the boss during the entry cutscene in
    /// RpcHelloBegin.
    /// </summary>
    public Vector2 bossHelloCameraOffset = Vector2.up * 1;

    [Header("Boss Battle Start Detect Type")]
    public EBossBattleStartDetectType bossBattleStartDetectType = EBossBattleStartDetectType.Collide;
    /// <summary>
    /// Read only when bossBattleStartDetectType is Switch; a blank name never starts the battle.
    /// </summary>
    public string detectSwitchName = "";
    [Header("능력치 추가")]
    public float hpBonusPercent = 0; //얘는 100% + @로 사용
    public float damageBonusPercent = 0;
    public int additionalDefense = 0;

    [Header("아바타")]
    [SyncVar] public UnitAvatar bossObject;
    [SyncVar] public UnitAI_BossBasic bossAI;
    /// <summary>
    /// These Network-prefixed properties read and write the SyncVar fields directly. The server
    /// sets them at the end of OnStartServer, and clients use them to find the boss for the camera
    /// and the HP bar.
    /// </summary>
    public UnitAvatar NetworkbossObject { get => bossObject; set => bossObject = value; }
    public UnitAI_BossBasic NetworkbossAI { get => bossAI; set => bossAI = value; }

    [Header("ACHIEVEMENT")]
    public string achievementID = "DEFEAT_BOSS_MOLE";
    public int defaultDirection = 1;

    [Header("Skip")]
    public List<int> checkPlayerItemId = new List<int>();

    private bool isRandomIDInitialized = false;
    /// <summary>
    /// Server-side state machine that moves None, then BeginBattle, then EndBattle. Nothing here
    /// sets it back to None, so StartBattle can act at most once per spawner.
    /// </summary>
    private EBattlePhase battlePhase = EBattlePhase.None;
    /// <summary>
    /// Kept so that a completed skip vote in Update can stop the entry cutscene. Cleared when the
    /// coroutine finishes or is stopped.
    /// </summary>
    private Coroutine currentEnterCoroutine;
    /// <summary>
    /// Set by RpcHelloBegin and read by RpcHelloEnd, so the per-variant "met" flag is saved for the
    /// variant the server chose.
    /// </summary>
    private int currentBossTypeClientside = 0;
    /// <summary>
    /// skippable is true only while ai.EnterAction is running. skipped tells the coroutine's
    /// finishing block not to repeat steps that Update already took when the skip vote completed.
    /// </summary>
    private bool skippable = false;
    private bool skipped = false;
    
    [Header("Detect Area")]
    public Vector2 detectArea_lb = new Vector2(-10, -10);
    public Vector2 detectArea_rt = new Vector2(10, 10);
    [Header("Prevent Area")]
    public bool bossPreventAreaEnabled = true;
    public Vector2 playerPreventArea_lb = new Vector2(-10, -10);
    public Vector2 playerPreventArea_rt = new Vector2(10, 10);
    /// <summary>
    /// Synced to clients. While it is true, each client clamps its own observer once the observer
    /// stands inside the prevent area. The clamp box is inset by 1.125 on every side: lb (-10,-10)
    /// and rt (10,10) give (-8.875,-8.875) to (8.875,8.875).
    /// </summary>
    [SyncVar] public bool playerPrevent = false;
    public bool NetworkplayerPrevent { get => playerPrevent; set => playerPrevent = value; }
    /// <summary>
    /// Client-local record that the observer's clamp on slot 1 is active, so the clamp is applied
    /// once, released once, and also released in OnDestroy.
    /// </summary>
    private bool hasPlayerPrevented;

    [Header("Hp Bar")]
    public UI_BossHPBar bossHpBarPrefab;
    UI_BossHPBar bossHPBar;

    public Vector2 spawnOffset = new Vector2(0, 0);
    public Vector2 bossRewardPosition = new Vector2(0, 0);

    ContactFilter2D filter;

    [Header("Server Challengers")]
    List<PlayerAvatar> challengers = new List<PlayerAvatar>();

    [Header("Reward")]
    public bool enableReward = true;
    public int sapphireRewardAmount = 1;
    public int tabletSephiriteRewardCount = 2;
    /// <summary>
    /// Placed on the same dice-aligned ring as the sephirite rewards, in the slots that follow
    /// them.
    /// </summary>
    public GameObject[] rewardPrefabs = new GameObject[0];
    public Color unlockPanelColor = new Color(0, 0, 0, 0.529f);
    
    [Header("Costume Clear Reward Type (0 = None, 1 = Gold, 2 = Platinum)")]
    [Message("최종보스에서만 바꿀 것. 현재는 아스카드 챕터2에서만 1로 변경")]
    public int gameClearType = 0;

    [Header("TreeShop Reward")]
    public TreeShopItemEntity treeShopReward;

    [Header("Lore")]
    public LoreEntity lore;

    [Header("Invulnerable Buff Prefab")]
    public CharacterBuff buffPrefab;

    [Header("Parent")]
    public FloorGenerator parent;
    public BossHardEntity parentBossHard;
    List<StatusInstance> parentBossHardStatusInstances = new List<StatusInstance>();

    [Header("Clear Switch")]
    [SyncVar] public string clearSwitchName = "";
    public string NetworkclearSwitchName { get => clearSwitchName; set => clearSwitchName = value; }

    public BossEnvironment BossEnvironment { get; private set; }
    public bool IsCleared { get; private set; } = false;

    /// <summary>
    /// Shared scratch buffer for the NonAlloc casts used when placing followers. Only a hit count
    /// of zero is tested, so any buffer size of at least one gives the same result.
    /// </summary>
    private RaycastHit2D[] raycastHits = new RaycastHit2D[10];

    /// <summary>
    /// Editor gizmos. The white sphere is the reward point, the red sphere is the spawn point, and
    /// the two yellow boxes are the detect and prevent areas. Each box is centred at position plus
    /// (lb+rt)/2 and sized rt-lb, so (-10,-10) and (10,10) draw a 20 by 20 box on the spawner.
    /// </summary>
    private void OnDrawGizmos()
    {
        // 돈 나오는 좌표
        Gizmos.DrawWireSphere(transform.position + (Vector3)bossRewardPosition, 0.15f);

        // 보스 생성 좌표
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + (Vector3)spawnOffset, 0.15f);

        // 보스 등장 연출 범위
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (detectArea_lb + detectArea_rt) / 2f, detectArea_rt - detectArea_lb);

        // 플레이어 막는 범위
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2f, playerPreventArea_rt - playerPreventArea_lb);
    }

    private void Awake()
    {
        // Cached so OnStartServer can hand it to the AI through ActivateDramaticDie.
        BossEnvironment = GetComponent<BossEnvironment>();
        filter.useLayerMask = true;
        filter.layerMask = CombatManager.Topdown1FLayerMask;
        filter.useTriggers = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Releases the local observer's clamp if it was still held when the spawner is destroyed,
        // so the player is not left boxed in.
        if (hasPlayerPrevented && GameCamera.Instance)
        {
            var observer = GameCamera.Instance.Observer;
            if (observer)
                observer.TopdownRigidbody.ResetPreventPosition(1);
        }
    }

    /// <summary>
    /// The server part pins or releases players, detects the battle start and polls the skip votes.
    /// The client part applies or releases the local observer's clamp. A host runs both parts in
    /// the same frame.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            // 서버의 개입으로 치료, 무덤을 강제로 이곳으로 보내기도 한다
            if (battlePhase == EBattlePhase.BeginBattle)
            {
                // While the loading screen is showing, this return leaves Update entirely. That
                // frame skips pinning, the skip votes, the all-dead check and the client clamp.
                if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                   return;
                
                // 서버에서 공간을 판단하여 클라이언트에도 전송해준다
                foreach (var con in NetworkServer.connections.Values)
                {
                    if (con.identity)
                    {
                        var p = con.identity.GetComponent<PlayerAvatar>();
                        // is in list
                        if (challengers.Contains(p))
                        {
                            // A challenger who dies is released right away. Because the player is
                            // removed from the list, a revived player who is still inside the area
                            // is pinned again by the else branch on a later frame.
                            if (p.IsDead)
                            {
                                // 싸우다 죽은 놈은 싹 제거 시킨다
                                Debug.Log($"{p} 전투 에어리어에 정착 해제");
                                p.StopBattle();

                                foreach (var target in p.followers)
                                    if (target)
                                        target.TopdownRigidbody.ResetPreventPosition(1);

                                challengers.Remove(p);
                            }
                        }
                        else
                        {
                            // 새로 발을 들인 사람이 있다면 정착시킨다
                            if (p && !p.IsDead)
                            {
                                // Pinning uses the prevent area, not the detect area, so players
                                // who triggered the fight from the wider detect box are pinned
                                // only once they step inside it.
                                var pos_lb = (Vector2)transform.position + playerPreventArea_lb;
                                var pos_rt = (Vector2)transform.position + playerPreventArea_rt;
                                var pos = p.transform.position;

                                // if player is in boss battle area
                                if (pos.x >= pos_lb.x && pos.y >= pos_lb.y && pos.x <= pos_rt.x && pos.y <= pos_rt.y)
                                {
                                    Debug.Log($"{p} 전투 에어리어에 정착");
                                    p.StartBattle();

                                    foreach (var target in p.followers)
                                    {
                                        if (target)
                                        {
                                            var radius = 0f;
                                            if (target.TopdownActor)
                                                radius = target.TopdownActor.size.x;

                                            // Tries up to 100 random spots at a distance of the
                                            // follower's radius plus 0.25 to 0.5 from the player.
                                            // A spot is accepted only if a ray from the player,
                                            // extended by 0.75 radius, and a 0.75-radius circle at
                                            // the spot both miss BlockCharacterLayerMask. With
                                            // radius 0.5, spots lie 0.75 to 1.0 away and are
                                            // tested with a 0.375 circle.
                                            Vector3 findPlace;
                                            int limit = 100;
                                            do
                                            {
                                                var randomOffset = (Vector3)Random.insideUnitCircle;
                                                findPlace = p.transform.position + (randomOffset.normalized * (radius + Random.Range(0.25f, 0.5f)));                                        
                                                var dif = (Vector2)findPlace - (Vector2)p.transform.position;
                                                // 추종자의 보스 시작 지점을 찾는다
                                                if (0== Physics2D.RaycastNonAlloc((Vector2)p.transform.position, dif.normalized, raycastHits, dif.magnitude + radius * 0.75f, CombatManager.BlockCharacterLayerMask)
                                                    && 0 == Physics2D.CircleCastNonAlloc((Vector2)findPlace, radius * 0.75f, Vector2.zero, raycastHits, float.PositiveInfinity, CombatManager.BlockCharacterLayerMask))
                                                break;
                                                limit--;
                                            }
                                            while (limit > 0);

                                            // After 100 failed tries the follower is placed on the
                                            // player's own position.
                                            if(limit <= 0)
                                            {
                                                findPlace = p.transform.position;
                                            }
                                            target.ReqSetPosition(findPlace, true);
                                            // Followers get the same 1.125-inset clamp that
                                            // clients apply to their observers.
                                            target.TopdownRigidbody.PreventPosition(1, pos_lb + new Vector2(1.125f, 1.125f), pos_rt - new Vector2(1.125f, 1.125f));
                                        }
                                    }

                                    challengers.Add(p);
                                }
                            }
                        }
                        
                    }
                }

                if (skippable)
                {
                    // The vote completes when there are at least as many votes as
                    // PlayerSpawner.MultiplayerList entries. It acts only while the entry
                    // coroutine is still running.
                    if (DungeonManager.Instance.bossSkipVoteList.Count >= PlayerSpawner.MultiplayerList.Count)
                    {
                        if (!skipped && currentEnterCoroutine != null)
                        {
                            StopCoroutine(currentEnterCoroutine);
                            currentEnterCoroutine = null;

                            skipped = true;
                            // The steps below copy the coroutine's finishing block. skipped is set
                            // first so the coroutine cannot repeat them, and the first challenger,
                            // or null if none has been pinned yet, is passed to SkipEnterAction.
                            UnitAvatar challenger = null;
                            if (challengers.Count > 0)
                            {
                                challenger = challengers[0];
                            }

                            var ai = NetworkbossAI;
                            ai.DestroyCurrentSpeechBubble();
                            ai.SkipEnterAction(challenger);

                            var bossUnit = NetworkbossObject;
                            // Undoes the decrement made in OnStartServer so the boss can be
                            // targeted again.
                            bossUnit.NetworkcanBeTarget++;
                            RpcHelloEnd(true, bossSocialID.name);
                            ai.enabled = true;
                            NetworkbossObject.StopInvulnerable();
                            RpcStartBattle();
                            Debug.Log("보스 연출 스킵");
                        }
                    }
                }
            }
            else
            {
                // 전투 끝났으면 하나씩 정착 해제. per-frame으로 해제해준다
                for (int i = challengers.Count - 1; i >= 0; --i)
                {
                    var p = challengers[i];
                    Debug.Log($"{p} 전투 에어리어에 정착 해제");
                    p.StopBattle();
                    p.OnEndSpawnerBattle?.Invoke();
                    foreach (var target in p.followers)
                        if (target)
                            target.TopdownRigidbody.ResetPreventPosition(1);

                    challengers.RemoveAt(i);
                }
            }

            // 보스 배틀 중일 경우에만
            if (battlePhase == EBattlePhase.BeginBattle)
            {
                // 죽었으면 싹 다 해제시킨다
                int deadCount = 0;
                // Counts connections whose player is dead. The battle ends only when this equals
                // the total connection count, so a connection without a player identity keeps it
                // running. With two connections and both players dead, 2 == 2 ends it and
                // RpcStopBattle closes the HP bars.
                foreach(var con in NetworkServer.connections)
                    if (con.Value.identity && con.Value.identity.GetComponent<PlayerAvatar>().IsDead)
                        deadCount++;
                
                if(NetworkServer.connections.Count == deadCount)
                {
                    Debug.Log("GameOver");
                    battlePhase = EBattlePhase.EndBattle;
                    RpcStopBattle();
                }
            }

            if (battlePhase == EBattlePhase.None)
            {
                // The first connected player found inside the detect area becomes the challenger,
                // and the loop stops there.
                if (bossBattleStartDetectType == EBossBattleStartDetectType.Collide)
                {
                    // 보스 배틀을 판단하여 진행시킨다
                    foreach (var con in NetworkServer.connections.Values)
                    {
                        if (con.identity && con.identity.TryGetComponent<PlayerAvatar>(out PlayerAvatar p))
                        {
                            var pos_lb = (Vector2)transform.position + detectArea_lb;
                            var pos_rt = (Vector2)transform.position + detectArea_rt;
                            var pos = con.identity.transform.position;

                            // if player is in boss battle area
                            if (pos.x >= pos_lb.x && pos.y >= pos_lb.y && pos.x <= pos_rt.x && pos.y <= pos_rt.y)
                            {
                                StartBattle(p, p.transform.position, bossSocialID.name);
                                break;
                            }
                        }
                    }
                }
                else if (bossBattleStartDetectType == EBossBattleStartDetectType.Switch)
                {
                    if(!string.IsNullOrWhiteSpace(detectSwitchName) && SwitchManager.GetSwitch(detectSwitchName))
                    {
                        // A switch-started battle picks a random entry from MultiplayerList as the
                        // challenger and uses that player's position for the entry teleport.
                        var rndSpawner = PlayerSpawner.MultiplayerList.GetRandom();
                        var rndPlayer = rndSpawner.PlayerAvatar;
                        StartBattle(rndPlayer, rndPlayer.transform.position, bossSocialID.name);
                    }
                }
            }


            // Set by ServerBeginBossDramaticDie only when the server's save shows an earlier
            // clear, so a first-time death cutscene cannot be skipped.
            if (isCheckingSkipOnBossDie)
            {
                if (DungeonManager.Instance.bossSkipVoteList.Count >= PlayerSpawner.MultiplayerList.Count)
                {
                    isCheckingSkipOnBossDie = false;
                    Debug.Log("보스 죽음 연출 스킵");
                    NetworkbossAI.SkipDramaticDie();
                    RpcByeEnd();
                }
            }

            // Unlike the death cutscene, the phase-change cutscene can always be skipped by a full
            // vote.
            if (isCheckingSkipOnBossPhaseChange)
            {
                if (DungeonManager.Instance.bossSkipVoteList.Count >= PlayerSpawner.MultiplayerList.Count)
                {
                    isCheckingSkipOnBossPhaseChange = false;
                    Debug.Log("보스 페이즈 변경 연출 스킵");
                    NetworkbossAI.SkipPhaseChange();
                    RpcPhaseChangeEnd();
                }
            }
        }

        if (isClient)
        {
            if(GameCamera.Instance)
            {
                var observer = GameCamera.Instance.Observer;
                if(observer)
                {
                    // The clamp is applied only after the living observer is inside the prevent
                    // area. It is released when playerPrevent turns false or the observer dies,
                    // which lets a dead player's view move freely.
                    if(playerPrevent && !observer.IsDead)
                    {
                        var pos_lb = (Vector2)transform.position + playerPreventArea_lb;
                        var pos_rt = (Vector2)transform.position + playerPreventArea_rt;
                        var pos = observer.transform.position;

                        // if player is in boss battle area
                        if (pos.x >= pos_lb.x && pos.y >= pos_lb.y && pos.x <= pos_rt.x && pos.y <= pos_rt.y)
                        {
                            if(!hasPlayerPrevented)
                            {
                                observer.TopdownRigidbody.PreventPosition(1, pos_lb + new Vector2(1.125f, 1.125f), pos_rt - new Vector2(1.125f, 1.125f));
                                hasPlayerPrevented = true;
                            }
                        }
                    }
                    else
                    {
                        if(hasPlayerPrevented)
                        {
                            observer.TopdownRigidbody.ResetPreventPosition(1);
                            hasPlayerPrevented = false;
                        }
                    }
                }
            }
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.Log($"Boss Spawner StartServer");

        // When the parent floor has stage data, the stage's HP, ATK and DEF bonuses replace the
        // inspector values, and a matching BossHardEntity is picked up. Errors are logged and the
        // inspector values are kept.
        if (parent)
        {
            try
            {
                Debug.Log("Try to Sync Boss Spawner's stats");
                Debug.Log(parent);
                if (parent.DataOnServer != null)
                {
                    Debug.Log(parent.DataOnServer);
                    var SD = DungeonManager.Instance.FindStage(parent.DataOnServer.stageName);
                    if (SD)
                    {
                        Debug.Log($"<color=green>Stage Found. Sync Boss Spawner's statswith {SD.name}, (HPAdd:{SD.additionalHP}%, ATKAdd:{SD.additionalATK}%, DEFAdd:{SD.additionalDEF})</color>");
                        this.hpBonusPercent = SD.additionalHP;
                        this.damageBonusPercent = SD.additionalATK;
                        this.additionalDefense = SD.additionalDEF + DungeonManager.Instance.GetHardModeDefense(SD.name);
                    }

                    var BE = UnitDatabase.GetBossHardEntityByKey(parent.DataOnServer.bossHard);
                    if(BE)
                    {
                        Debug.Log($"<color=green>Boss Hard Found. Sync Boss Spawner's statswith {BE.name}</color>");
                        parentBossHard = BE;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error Sync Boss Spawner's stats: {e}");
            }
        }
        else
        {
            Debug.LogError("<color=red>Stage could not be found.</color>");
        }

        if (!isRandomIDInitialized)
        {
            Debug.LogWarning($"Boss Random ID doesn't initialized");
            // Unity's integer Random.Range excludes its upper bound, so int.MaxValue itself is
            // never drawn.
            RandomID = Random.Range(int.MinValue, int.MaxValue);
        }

        // Derived spawners can skip the boss. The phase jumps straight to EndBattle, no boss is
        // spawned, no battle ever starts, and the boss references stay null.
        if (IsSkippableBossSpawn())
        {
            battlePhase = EBattlePhase.EndBattle;
            return;
        }

        // 보스 스폰
        var bossSpawnPoint = transform.position + (Vector3)spawnOffset;
        var bossSpawned = GameObject.Instantiate(bossSocialID.avatarPrefab, bossSpawnPoint, Quaternion.identity);
        NetworkServer.Spawn(bossSpawned);
        var bossUnit = bossSpawned.GetComponent<UnitAvatar>();
        bossUnit.showHPBarWhenDamaged = false;
        // Decremented so the boss cannot be targeted during the entry cutscene. It is restored by
        // the increment in the coroutine or in the skip path.
        bossUnit.NetworkcanBeTarget--;
        // Aims toward the side given by the sign of defaultDirection. Unity's Mathf.Sign returns 1
        // for 0, so 0 faces right.
        bossUnit.Aim(bossSpawnPoint + Vector3.right * Mathf.Sign(defaultDirection));

        // SetRandomID In Server
        bossUnit.SetRandomID(RandomID);

        hpBonusPercent += 100;

        // Each extra connection beyond the first adds the keyword constant as a percentage,
        // applied multiplicatively. With a stage bonus of 20 and three connections, 120 becomes
        // 120 + 120 × (2 × c / 100). A TENACIOUSBODY value of 10 then multiplies the result by
        // 1.1.
        int playerNumber = NetworkServer.connections.Count - 1;
        var addHp = playerNumber * KeywordDatabase.GetConstValue("bossBonusHpByPlayerNumber");
        hpBonusPercent += hpBonusPercent * (addHp / 100.0f);

        if(DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out var hpBonusPoint))
        {
            hpBonusPercent += hpBonusPercent * (hpBonusPoint / 100.0f);
        }

        // Damage scales additively instead: playerNumber times the damage constant, plus
        // FEROCIOUSCLAWS if present. The value is truncated to an int when it is applied.
        damageBonusPercent += playerNumber * KeywordDatabase.GetConstValue("bossBonusDamageByPlayerNumber");
        if(DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out var damageBonusPoint))
        {
            damageBonusPercent += damageBonusPoint;
        }

        // 체력증강
        bossUnit.NetworkmaxHp = bossUnit.maxHp * (hpBonusPercent / 100.0f);
        bossUnit.Networkhp = 0;

        // 공격력 증강
        bossUnit.AddCustomStat(ECustomStat.DamageReduction, additionalDefense);
        bossUnit.AddCustomStat(ECustomStat.AllDamageBonus, (int)damageBonusPercent);

        if(parentBossHard)
        {
            foreach(var x in parentBossHard.effects)
            {
                // Each hard-mode effect is applied in its own try block, so one failing effect is
                // logged and the rest are still applied.
                try
                {
                    var instance = StatusDatabase.CreateStatusEntity(x);
                    instance.SetTarget(bossUnit);
                    instance.ApplyStatus(true);
                    parentBossHardStatusInstances.Add(instance);
                    Debug.Log($"Applied Boss's Hard Mode stats: {x}");
                }
                catch(System.Exception e)
                {
                    Debug.LogError($"Error Apply Boss's Hard Mode stats: {e.Message}");
                }
            }
        }

        bossUnit.HealPercent(GetStartingBossHPPercent());

        var pos_lb = (Vector2)transform.position + playerPreventArea_lb;
        var pos_rt = (Vector2)transform.position + playerPreventArea_rt;

        // The boss is clamped to the raw prevent area, without the 1.125 inset used for players.
        if(bossPreventAreaEnabled)
            bossUnit.TopdownRigidbody.PreventPosition(1, pos_lb, pos_rt);

        // AI 스폰
        var ai = bossUnit.GetComponent<UnitAI_BossBasic>();
        // A BOSSPATTERN value above 0 turns on the hard pattern on the AI and on any
        // IHardPatternUnit component. A missing entry turns it off.
        if(DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("BOSSPATTERN", out var bossPatternValue))
        {
            ai.NetworkhardPatternActivated = bossPatternValue > 0;

            if(bossUnit.TryGetComponent<IHardPatternUnit>(out var hardPattern))
            {
                hardPattern.HardPatternActivated = bossPatternValue > 0;
            }
        }
        else
        {
            ai.NetworkhardPatternActivated = false;
        }
        

        // 사회성 주입
        if (bossSocialID.npcRole)
        {
            ai.SetSocialID(
                this.bossSocialID.name,
                bossSocialID.aName.key,
                this.bossSocialID.personality,
                bossSocialID.alignment,
                bossSocialID.npcRole.name,
                bossSocialID.proceduralMerchantType,
                bossSocialID.startingMoney,
                bossSocialID.startingItems);
        }
        else
        {
            ai.SetSocialID(
                this.bossSocialID.name,
                bossSocialID.aName.key,
                this.bossSocialID.personality,
                bossSocialID.alignment, "",
                bossSocialID.proceduralMerchantType,
                bossSocialID.startingMoney,
                bossSocialID.startingItems);
        }
        // The AI calls these server methods at the start and end of its death and phase-change
        // cutscenes. The AI stays disabled until the entry cutscene ends or is skipped.
        ai.ActivateDramaticDie(this.BossEnvironment, this.ServerBeginBossDramaticDie, this.ServerEndBossDramaticDie);
        ai.ActivatePhaseChange(this.ServerBeginPhaseChange, this.ServerEndPhaseChange);
        ai.enabled = false;
        ai.ignoreDifferentRoom = false;

        ai.onFinalDeath += this.OnFinalDeath;

        // 유닛 무적 여부
        NetworkbossObject = bossSpawned.GetComponent<UnitAvatar>();
        bossUnit.StartInvulnerable();

        NetworkbossAI = ai;
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        // Hides this client's HP bar when the client stops, the same way ClientCloseBossHPBar
        // does.
        if (bossHPBar != null)
        {
            bossHPBar.Hide();
            bossHPBar = null;
        }
    }

    void StartBattle(PlayerAvatar player, Vector3 position, string name)
    {
        // Clears old skip votes so that votes cast before the battle do not count. It then enters
        // BeginBattle and turns on client clamping before closing the doors.
        if (battlePhase == EBattlePhase.None)
        {
            DungeonManager.Instance.ClearBossSkipVote();

            battlePhase = EBattlePhase.BeginBattle;
            NetworkplayerPrevent = true;

            // 보스 연출 중에만 열쇠가 닫힙니다.
            foreach (var pos in doorPowerPoints)
            {
                // A cast with a zero direction acts as a radius-1 overlap test at the point, with
                // no layer mask, so every collider near the point is checked.
                var results = Physics2D.CircleCastAll(pos.transform.position, 1.0f, Vector2.zero);
                foreach (var result in results)
                {
                    var gate = result.transform.GetComponent<GoatGate>();
                    if (gate)
                    {
                        gate.Close();
                    }
                    else
                    {
                        var power = result.transform.GetComponent<IPower>();
                        if (power != null)
                        {
                            power.SetPowerByLever(false);
                        }
                    }
                }
            }

            // Each player counts at most once, because of the break. With three players of whom
            // two hold a listed item, available is 2 and bossType is 2; any count above 1 also
            // gives 2. If an exception occurs, bossType stays 0.
            int bossType = 0;
            if (checkPlayerItemId.Count > 0)
            {
                try
                {
                    int available = 0;
                    foreach (var spawner in PlayerSpawner.MultiplayerList)
                    {
                        if (spawner && spawner.PlayerAvatar.Inventory)
                        {
                            foreach (var itemId in checkPlayerItemId)
                            {
                                var itemHas = ItemDatabase.FindItemById(itemId);
                                if (itemHas && spawner.PlayerAvatar.Inventory.HasItem(itemHas, out _, out _, out _))
                                {
                                    available++;
                                    break;
                                }
                            }
                        }
                    }

                    if (available > 1)
                    {
                        bossType = 2;
                    }
                    else if(available == 1)
                    {
                        bossType = 1;
                    }
                    else
                    {
                        bossType = 0;
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogError("BossSpawner: CheckPlayerItemId: " + e.Message);
                }
            }

            // The cutscene coroutine starts on the server before the RPC tells clients to open
            // their intro UI at the challenger's position.
            currentEnterCoroutine = StartCoroutine(EnterEventCoroutineServerside(player, true, bossType));

            RpcHelloBegin(position, bossType, name);
        }
    }

    /// <summary>
    /// Derived spawners override this to skip spawning the boss; the base never skips.
    /// </summary>
    protected virtual bool IsSkippableBossSpawn()
    {
        return false;
    }

    /// <summary>
    /// Derived spawners override this to start the boss below full HP; the base heals to 100
    /// percent after the HP reset.
    /// </summary>
    protected virtual float GetStartingBossHPPercent()
    {
        return 100f;
    }

    /// <summary>
    /// When the boss finally dies, every connected player gets buffPrefab for 1.0, if one is set.
    /// </summary>
    private void OnFinalDeath()
    {
        if (buffPrefab != null)
        {
            foreach (var con in NetworkServer.connections.Values)
            {
                if (con.identity && con.identity.TryGetComponent<PlayerAvatar>(out PlayerAvatar p))
                {
                    p.ApplyBuff<CharacterBuff>(buffPrefab, 1.0f);
                }
            }
        }
    }

    IEnumerator EnterEventCoroutineServerside(UnitAvatar challenger, bool isSkippable, int bossType)
    {
        // The 0.5 second wait gives clients time to open the intro UI before the AI's entry action
        // starts.
        yield return new WaitForSeconds(0.5f);

        var bossUnit = NetworkbossObject;
        var ai = NetworkbossAI;

        // Votes count only while EnterAction runs. Once it returns, skippable is cleared, so a
        // vote completed after that does nothing.
        if (isSkippable)
        {
            skippable = true;
        }

        skipped = false;
        yield return ai.EnterAction(challenger, bossType);

        skippable = false;

        yield return new WaitForSeconds(0.15f);

        // If a skip happened, Update has already made the boss targetable, ended the hello,
        // enabled the AI and opened the HP bar.
        if (!skipped)
        {
            bossUnit.NetworkcanBeTarget++;
            RpcHelloEnd(false, bossSocialID.name);
            ai.enabled = true;
            NetworkbossObject.StopInvulnerable();
            RpcStartBattle();
        }

        currentEnterCoroutine = null;
    }

    // 보스 체력바 보이기
    [ClientRpc]
    void RpcStartBattle()
    {
        ClientOpenBossHPBar();
    }

    [ClientRpc]
    void RpcStopBattle()
    {
        ClientCloseBossHPBar();
    }

    [Server]
    void ServerBeginBossDramaticDie()
    {
        DungeonManager.Instance.ClearBossSkipVote();

        // Reads the clear count from the server's save, so whether the death cutscene can be
        // skipped depends on the host's history.
        var clearCount = SaveManager.Current.GetInt("BossCleared_" + bossSocialID.name, 0);
        isCheckingSkipOnBossDie = clearCount > 0;

        RpcByeBegin();
    }

    [Server]
    void ServerEndBossDramaticDie()
    {
        isCheckingSkipOnBossDie = false;
        // Moving to EndBattle makes the next server Update release every challenger. Clearing
        // playerPrevent releases each client's clamp.
        battlePhase = EBattlePhase.EndBattle;

        NetworkplayerPrevent = false;
        var sephirite = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabResource);
        var tabletSephirite = Resources.Load<GameObject>("Sephirite/" + tabletSephiritePrefabResource);
        var dice = Resources.Load<GameObject>("Dice");
        var sapphire = Resources.Load<GameObject>("Sapphire");

        // Counts ring slots: one for a sephirite plus tabletSephiriteRewardCount when the tablet
        // prefab loads. With a sephirite, 2 tablets and 2 reward prefabs the ring has 5 slots:
        // sephirite 0, tablets 1 and 2, prefabs 3 and 4.
        int sephiriteRewardCount = 0;
        if(sephirite)
        {
            sephiriteRewardCount++;
        }
        if(tabletSephirite)
        {
            sephiriteRewardCount += tabletSephiriteRewardCount;
        }

        if (enableReward)
        {
            foreach (var con in NetworkServer.connections)
            {
                GameObject playerObject = null;
                if (con.Value != null && con.Value.identity)
                {
                    playerObject = con.Value.identity.gameObject;
                }

                int playerSephiriteSpawnerOffset = 0;
                PlayerAvatar player = null;
                if(playerObject)
                {
                    player = playerObject.GetComponent<PlayerAvatar>();
                    playerSephiriteSpawnerOffset = player.RandomID;
                }

                if(sephirite)
                {
                    // 시크릿 무기 지급
                    var sephiriteClone = GameObject.Instantiate(sephirite, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(rewardPrefabs.Length + sephiriteRewardCount, 0) * 2.5f, Quaternion.identity);
                    // Each player gets a copy in the same slot, seeded with the spawner's RandomID
                    // plus that player's RandomID, and spawned with the player's object as owner.
                    sephiriteClone.GetComponent<Sephirite>().Initialize(RandomID + playerSephiriteSpawnerOffset);
                    NetworkServer.Spawn(sephiriteClone, playerObject);
                }

                // Tablets go only to players whose TABLET stat is above 0, each seeded with an
                // extra k so the copies differ.
                if(tabletSephirite && player && player.GetCustomStat(ECustomStat.TABLET) > 0)
                {
                    for(int k=0;k<tabletSephiriteRewardCount;k++)
                    {
                        var cloneTabletSephirite = GameObject.Instantiate(tabletSephirite, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(rewardPrefabs.Length + sephiriteRewardCount, (sephirite ? 1 : 0) + k) * 2.5f, Quaternion.identity);
                        cloneTabletSephirite.GetComponent<Sephirite>().Initialize(RandomID + k + playerSephiriteSpawnerOffset);
                        NetworkServer.Spawn(cloneTabletSephirite, playerObject);
                    }
                }
                
                {
                    // Players get one dice per point of BOSSREWARDDICE, each aimed at that player
                    // with amount 1, dropped within 2 units of the reward point and pushed with a
                    // random force.
                    var diceCount = player ? player.GetCustomStatUnsafe("BOSSREWARDDICE") : 0;
                    for (int i = 0; i < diceCount; i++)
                    {
                        var clone = GameObject.Instantiate(dice, this.transform.position + (Vector3)this.bossRewardPosition + (Vector3)UnityEngine.Random.insideUnitCircle * 2f + new Vector3(0, 0.125f), Quaternion.identity);
                        var diceComp = clone.GetComponent<Dice>();
                        diceComp.target = player;
                        diceComp.amount = 1;
                        diceComp.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
                        NetworkServer.Spawn(clone, playerObject);
                    }
                }
            }
        }

        // 사파이어 리워드 지급
        if (sapphireRewardAmount > 0)
        {
            foreach (var con in NetworkServer.connections)
            {
                GameObject playerObject = null;
                if (con.Value != null && con.Value.identity)
                {
                    playerObject = con.Value.identity.gameObject;
                }

                PlayerAvatar player = null;
                if(playerObject)
                {
                    player = playerObject.GetComponent<PlayerAvatar>();
                }

                // Sapphires go only to players that carry a PlayerSpawner component. One pickup is
                // spawned per unit, and sapphireInRun is raised by the full amount at once.
                if (sapphire != null && sapphireRewardAmount > 0 && player && player.TryGetComponent<PlayerSpawner>(out PlayerSpawner playerSpawner))
                {
                    for (int i = 0; i < sapphireRewardAmount; i++)
                    {
                        var clone = GameObject.Instantiate(sapphire, this.transform.position + (Vector3)this.bossRewardPosition + (Vector3)UnityEngine.Random.insideUnitCircle * 2f + new Vector3(0, 0.125f), Quaternion.identity);
                        var diceComp = clone.GetComponent<Dice>();
                        diceComp.target = player;
                        diceComp.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
                        NetworkServer.Spawn(clone, playerObject);
                    }
                    playerSpawner.NetworksapphireInRun += sapphireRewardAmount;
                }
            }
        }

        for (int i = 0; i < rewardPrefabs.Length; ++i)
        {
            // Prefab i takes ring slot i + sephiriteRewardCount, after the sephirite and tablet
            // slots, and is parented under the spawner's parent.
            var pos = transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(rewardPrefabs.Length + sephiriteRewardCount, i + sephiriteRewardCount) * 2.5f;
            GameObject.Instantiate(rewardPrefabs[i], pos, Quaternion.identity, transform.parent);
        }

        // Switcher 나 낚시 레일 재생
        foreach (var pos in doorPowerPoints)
        {
            var results = Physics2D.CircleCastAll(pos.transform.position, 1.0f, Vector2.zero);
            foreach (var result in results)
            {
                var gate = result.transform.GetComponent<GoatGate>();
                if (gate)
                {
                    gate.Open();
                }
                else
                {
                    var power = result.transform.GetComponent<IPower>();
                    if (power != null)
                    {
                        power.SetPowerByLever(true);
                    }
                }
            }
        }

        // 다인 플레이 시 죽은자 부활
        if (PlayerSpawner.MultiplayerList.Count > 1)
        {
            // 살아남은 자가 있으면 죽은 자를 부활
            List<PlayerAvatar> deadPlayers = new List<PlayerAvatar>();
            bool allDead = true;
            foreach (var con in NetworkServer.connections)
            {
                GameObject playerObject = null;
                if (con.Value != null && con.Value.identity)
                {
                    playerObject = con.Value.identity.gameObject;
                }

                var playerAvatar = playerObject ? playerObject.GetComponent<PlayerAvatar>() : null;
                if (playerAvatar)
                {
                    if (!playerAvatar.IsDead)
                    {
                        allDead = false;
                    }
                    else
                    {
                        deadPlayers.Add(playerAvatar);
                    }
                }
            }

            if (!allDead && deadPlayers.Count > 0)
            {
                foreach (var deadPlayer in deadPlayers)
                {
                    deadPlayer.Revive(1.0f);
                }
            }
        }

        RpcByeEnd();

        if (bossSocialID)
        {
            // 보스 클리어 및 도전 횟수 달성 업적
            RpcClearAchievement(bossSocialID.name, achievementID);
        }
    }

    /// <summary>
    /// Runs on each client for its own CurrentPlayer: a tree-shop purchase if affordable, lore
    /// unlock, the local clear count, achievements, hard-mode rewards and the clear switch.
    /// </summary>
    [ClientRpc]
    void RpcClearAchievement(string bossName, string achievementID)
    {
        if (treeShopReward)
        {
            var tree = CombatManager.Instance.CurrentPlayer.GetComponent<TreeShopItemStorage>();
            if(tree && tree.CanBuyItem(treeShopReward))
            {
                tree.BuyItem(treeShopReward.id);
                UIManager.Instance.GetElement<UI_TreeShopPurchasePanel>().Open(treeShopReward);
            }
        }

        if(lore && CombatManager.Instance.CurrentPlayer.TryGetComponent<LoreController>(out var loreController))
        {
            loreController.ActivateLore(lore);
        }

        // 클리어 횟수 기록
        var clearCount = SaveManager.Current.GetInt("BossCleared_" + bossName, 0);
        clearCount += 1;
        SaveManager.Current.SetInt("BossCleared_" + bossName, clearCount);

        // 클리어한 보스 업적 달성
        AchievementManager.UnlockAchievement(achievementID);

        int hardModePoint = DungeonManager.Instance.CalculateCurrentHardModePoints();
        // Runs only on a clear-type boss with hard-mode points above 0. The tiers accumulate: 20
        // points unlock HARD_MODE_1 and HARD_MODE_15 but not HARD_MODE_30.
        if (gameClearType > 0 && hardModePoint > 0)
        {
            if(hardModePoint >= 1)
            {
                AchievementManager.UnlockAchievement("HARD_MODE_1");
            }

            if(hardModePoint >= 15)
            {
                AchievementManager.UnlockAchievement("HARD_MODE_15");
            }

            if(hardModePoint >= 30)
            {
                AchievementManager.UnlockAchievement("HARD_MODE_30");
            }

            // 해당 난이도로 클리어 성공
            Debug.Log($"Hard Mode Cleared. (point {hardModePoint}), (clearType {gameClearType})");
            // 클리어 보상 기록
            int highestReceived = SaveManager.Current.GetInt("HardModeClearedHighestPoint", 0);
            if (hardModePoint > highestReceived)
            {
                SaveManager.Current.SetInt("HardModeClearedHighestPoint", hardModePoint);
            }

            // Reward GUIDs already received are saved as one comma-joined string. An empty save
            // starts a new list.
            var fullOfReceived = SaveManager.Current.GetString("HardModeReceivedReward", "");
            List<string> receivedItems = null;
            if(string.IsNullOrEmpty(fullOfReceived))
            {
                receivedItems = new List<string>();
            }
            else
            {
                receivedItems = fullOfReceived.Split(',').ToList();
            }
            // At most one new reward is claimed per clear: the first one in the list that the
            // clear type allows and that has not been received. It is marked received locally and
            // then requested from the server.
            var list = HardModeDatebase.FindRewardUntilStage(hardModePoint);
            if (list.Count > 0)
            {
                foreach (var reward in list)
                {
                    if (reward.clearTargetType <= gameClearType)
                    {
                        if (!receivedItems.Contains(reward.guid))
                        {
                            receivedItems.Add(reward.guid);
                            CombatManager.Instance.CurrentPlayer.CmdReceiveHardModeReward(reward.guid);
                            Debug.Log($"Reward Received. (reward {reward.guid})");
                            break;
                        }
                    }
                }
            }

            // Writes the list back with commas only between entries, matching the Split above.
            var builder = new System.Text.StringBuilder();
            var isFirst = true;
            foreach (var itemID in receivedItems)
            {
                if (!isFirst)
                    builder.Append(",");
                builder.Append(itemID);
                isFirst = false;
            }
            SaveManager.Current.SetString("HardModeReceivedReward", builder.ToString());

            // Also keeps the best hard-mode points reached with the costume currently worn.
            var highestHardModeClearedOnCurrentCostume = SaveManager.Current.GetInt("HardModeClearedHighestPoint_Costume_" + CombatManager.Instance.CurrentPlayer.currentCostume, 0);
            if (hardModePoint > highestHardModeClearedOnCurrentCostume)
            {
                SaveManager.Current.SetInt("HardModeClearedHighestPoint_Costume_" + CombatManager.Instance.CurrentPlayer.currentCostume, hardModePoint);
            }
        }

        // clearSwitchName is a SyncVar, so every client sets the same switch locally.
        if (!string.IsNullOrEmpty(clearSwitchName))
        {
            SwitchManager.SetSwitch(clearSwitchName, true);
        }

        if(gameClearType > 0)
        {
            try
            {
                if(GameCamera.Instance && GameCamera.Instance.Observer)
                {
                    // Sets the destiny switches only when the run used no fruit-skewer bonus and
                    // no adaptive drop bonus, or had no dimension-pocket items while tree-shop
                    // item 14 had been bought. Any error is logged without stopping the Invoke
                    // below.
                    if ((GameCamera.Instance.Observer.spawner.consumeFruitSkewerBonus.Count == 0) && // 과일 꼬치 총합
                        (GameCamera.Instance.Observer.localDataStorage.adaptiveItemDropBonus == 0)) // 적응형 보석
                    {
                        Debug.Log("Achievement Cleared: No Fruit Skewer");
                        SwitchManager.SetDestinySwitch("AchievementCleared_NoFruitSkewer", true);
                    }

                    // 차원 주머니
                    if((GameCamera.Instance.Observer.localDataStorage.dimensionPocketItem.Count == 0) &&
                        (SaveManager.Current.GetInt("TreeShopItem_14_PurchasedCount", 0) > 0))
                    {
                        Debug.Log("Achievement Cleared: No Dimension Pocket");
                        SwitchManager.SetDestinySwitch("AchievementCleared_NoDimensionPocket", true);
                    }
                }

                if(CombatManager.Instance)
                    CombatManager.Instance.RefreshAllUnlockables(true);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        // The 1.4 second delay lets the death cutscene close before the unlock panel opens. Invoke
        // looks the method up by its name string.
        Invoke("ShowCostumeUnlockPanel", 1.4f);
    }

    /// <summary>
    /// Opens the unlock panel for the worn costume's clearUnlocks, saves the best clear type for
    /// that costume, and asks the server to unlock those item IDs.
    /// </summary>
    void ShowCostumeUnlockPanel()
    {
        if(gameClearType > 0)
        {
            var p = GameCamera.Instance.Observer;
            if(p)
            {
                var costume = CostumeDatabase.FindCostumeByID(p.currentCostume);
                if(costume)
                {
                    UIManager.Instance.GetElement<UI_UnlockItemPanel>().Open(costume.clearUnlocks);

                    // 현재 장착한 코스튬에 해금한 등급 저장
                    var alreadyClearType = SaveManager.Current.GetInt("CostumeCleared_" + p.currentCostume, 0);
                    if(gameClearType > alreadyClearType)
                    {
                        SaveManager.Current.SetInt("CostumeCleared_" + p.currentCostume, gameClearType);
                    }

                    List<int> ids = new List<int>();
                    foreach(var x in costume.clearUnlocks)
                    {
                        ids.Add(x.id);
                    }

                    p.spawner.CmdUnlockNewItems(ids.ToArray());
                }
            }
        }
    }

    [ClientRpc]
    void RpcHelloBegin(Vector3 position, int bossType, string bossName)
    {
        currentBossTypeClientside = bossType;

        // The first cutscene plays when the boss was never met and never cleared, or when a
        // non-zero variant was never met. A boss cleared before but met for the first time in
        // variant 1 still plays it.
        bool isFirstMeetGame = (!SaveManager.Current.GetBool("BossMet_" + bossName, false)); // 최초 게임 진행 조우 여부
        int clearCount = SaveManager.Current.GetInt("BossCleared_" + bossName, 0); // 보스 클리어 횟수
        bool isFirstCutScene = isFirstMeetGame && clearCount <= 0;

        if (currentBossTypeClientside != 0)
        {
            bool isFirstMeetBossType = !SaveManager.Current.GetBool(string.Format("BossMet_{0}_T{1}", bossName, currentBossTypeClientside), false);
            isFirstCutScene = (isFirstCutScene || isFirstMeetBossType);
        }
        Debug.Log($"isFirstCutScene: {isFirstCutScene}");

        SoundManager.Instance.StopBGM();
        CombatManager.Instance.PeaceMode = true;
        // Every client moves its own observer to the challenger's position, so the whole party
        // gathers for the intro.
        GameCamera.Instance.Observer.GetComponent<UnitAvatar>().ReqSetPosition(position,true);

        if(NetworkbossObject)
        {
            // The long duration holds the camera on the boss until RpcHelloEnd resets the
            // temporary target.
            GameCamera.Instance.targetTracker.SetTempTarget(NetworkbossObject.transform, bossHelloCameraOffset, 9999f, false);
        }
        UIManager.Instance.GetElement<UI_BossPanel>().Open(true, isFirstCutScene);
        ClientOpenLetterbox();
    }

    [ClientRpc]
    void RpcHelloEnd(bool skipped, string bossName)
    {
        CombatManager.Instance.PeaceMode = false;
        GameCamera.Instance.targetTracker.ResetTempTarget();
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        ClientCloseLetterBox();
        SoundManager.Instance.PlayBGM(bossBgmEvent);

        // The met flags are saved only once the intro ends or is skipped.
        SaveManager.Current.SetBool("BossMet_" + bossName, true); // 최초 게임 진행 기록
        if (currentBossTypeClientside != 0)
        {
            SaveManager.Current.SetBool(string.Format("BossMet_{0}_T{1}", bossName, currentBossTypeClientside), true);
        }
    }

    [ClientRpc]
    void RpcByeBegin()
    {
        Debug.Log("보스 사망 연출 시작");

        GameCamera.Instance.targetTracker.ResetBoundaryRestriction(3);
        // Uses the boss reference without a null check, so the boss must exist when the death
        // cutscene starts.
        GameCamera.Instance.targetTracker.SetTempTarget(NetworkbossObject.transform, Vector2.up * 1, 999f, false);
        if (UIManager.Instance.GetElement<UI_PausePanel>().IsOpened)
        {
            UIManager.Instance.GetElement<UI_PausePanel>().Close();
        }
        UIManager.Instance.GetElement<UI_BossPanel>().Open(true, false);
        ClientOpenLetterbox();
    }

    [ClientRpc]
    void RpcByeEnd()
    {
        Debug.Log("보스 사망 연출 종료");
        GameCamera.Instance.targetTracker.ResetTempTarget();
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        // Also closes the HP bar, since the fight is over once the death cutscene ends or is
        // skipped.
        ClientCloseLetterBox();
        ClientCloseBossHPBar();
    }


    /// <summary>
    /// Set by the server's begin callbacks and polled each frame by Update to detect a completed
    /// skip vote.
    /// </summary>
    bool isCheckingSkipOnBossDie = false;
    bool isCheckingSkipOnBossPhaseChange = false;

    [ClientRpc]
    void RpcPhaseChangeBegin()
    {
        Debug.Log("보스 페이즈 연출 시작");
        GameCamera.Instance.targetTracker.ResetBoundaryRestriction(3);
        GameCamera.Instance.targetTracker.SetTempTarget(NetworkbossObject.transform, Vector2.up * 1, 999f, false);
        UIManager.Instance.GetElement<UI_BossPanel>().Open();
        this.ClientOpenLetterbox();
        // Unlike the entry and death cutscenes, the phase change also blocks avatar input until
        // RpcPhaseChangeEnd.
        PlayerInputController.Instance.BlockAvatarInput = true;
    }

    [ClientRpc]
    void RpcPhaseChangeEnd()
    {
        Debug.Log("보스 페이즈 연출 종료");
        GameCamera.Instance.targetTracker.ResetTempTarget();
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        this.ClientCloseLetterBox();
        PlayerInputController.Instance.BlockAvatarInput = false;
    }

    [Server]
    void ServerBeginPhaseChange()
    {
        DungeonManager.Instance.ClearBossSkipVote();

        // Votes are cleared first so that votes from earlier cutscenes cannot end this one at
        // once.
        isCheckingSkipOnBossPhaseChange = true;
        RpcPhaseChangeBegin();
    }

    [Server]
    void ServerEndPhaseChange()
    {
        isCheckingSkipOnBossPhaseChange = false;
        RpcPhaseChangeEnd();
    }

    [Client]
    protected virtual void ClientOpenBossHPBar()
    {
        if (!bossHpBarPrefab)
            return;

        // Created under the HUD root at sibling index 0, which places it behind its sibling HUD
        // elements. It is linked both ways with the AI so the bar can follow the boss's HP.
        bossHPBar = Instantiate(bossHpBarPrefab, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).transform);
        if (bossHPBar != null)
        {
            bossHPBar.transform.SetSiblingIndex(0);
            bossHPBar.SetBossAI(NetworkbossAI);
            bossHPBar.Open();
            NetworkbossAI.SetHpBar(bossHPBar);
        }
    }

    [Client]
    protected virtual void ClientCloseBossHPBar()
    {
        if (bossHPBar != null)
        {
            bossHPBar.Hide();
            bossHPBar = null;
        }
    }

    [Client]
    void ClientOpenLetterbox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Open();
        UIManager.Instance.SetAllowPausePanelOpening(false);
    }

    [Client]
    void ClientCloseLetterBox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
        UIManager.Instance.SetAllowPausePanelOpening(true);
    }

    public enum EBattlePhase
    {
        /// <summary>
        /// No battle yet; the only phase from which StartBattle acts.
        /// </summary>
        None, // 공장 초기상태
        BeginBattle,
        EndBattle
    }

    public enum EBossBattleStartDetectType
    {
        None,
        Collide,
        Switch
    }

    /// <summary>
    /// Reads an optional "bossSpawner" child. A missing element or value leaves the current field
    /// unchanged, and clearSwitchName is set through its synced property.
    /// </summary>
    public virtual void Import(System.Xml.Linq.XElement element)
    {
        if (element == null)
            return;

        var bossSpawnerElement = element.Element("bossSpawner");
        if (bossSpawnerElement == null)
            return;

        var spawnOffset_element = bossSpawnerElement.Element("spawnOffset");
        if (spawnOffset_element != null)
        {
            spawnOffset = BratavexUtility.ParseToVector2(spawnOffset_element.Value);
        }

        var rewardPosition_element = bossSpawnerElement.Element("rewardPosition");
        if (rewardPosition_element != null)
        {
            bossRewardPosition = BratavexUtility.ParseToVector2(rewardPosition_element.Value);
        }

        var clearSwitch_element = bossSpawnerElement.Element("clearSwitchName");
        if (clearSwitch_element != null)
        {
            NetworkclearSwitchName = clearSwitch_element.Value;
        }
    }

    /// <summary>
    /// Always writes all three elements, with the same names Import reads, so an export can be
    /// imported back unchanged.
    /// </summary>
    public virtual System.Xml.Linq.XElement Export()
    {
        var bossSpawnerElement = new System.Xml.Linq.XElement("bossSpawner");

        var spawnOffset_element = new System.Xml.Linq.XElement("spawnOffset");
        spawnOffset_element.Value = BratavexUtility.Vector2ToString(spawnOffset);
        bossSpawnerElement.Add(spawnOffset_element);

        var rewardPosition_element = new System.Xml.Linq.XElement("rewardPosition");
        rewardPosition_element.Value = BratavexUtility.Vector2ToString(bossRewardPosition);
        bossSpawnerElement.Add(rewardPosition_element);

        var clearSwitchName_element = new System.Xml.Linq.XElement("clearSwitchName");
        clearSwitchName_element.Value = clearSwitchName;
        bossSpawnerElement.Add(clearSwitchName_element);

        return bossSpawnerElement;
    }

    public void SetRandomID(int id)
    {
        // Must run before OnStartServer; otherwise the server replaces the ID with a random one.
        isRandomIDInitialized = true;
        this.RandomID = id;
    }
}
