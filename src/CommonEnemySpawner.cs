/*
 * Runs one enemy encounter as a server-side state machine driven from Update: a player inside the
 * detect area, or a direct ServerBattleBegin call, moves it from None through FirstSpawn, Spawn
 * and InBattle, once per phase, and finally to End. Each phase's SpawnCoroutine spawns and scales
 * its enemies, and the InBattle check either starts the next phase or clears the battle. Starting
 * switches off every IPower found at the power points, and clearing switches them back on. During
 * a battle the server pins living players' followers, while the synced playerPrevent flag makes
 * each client clamp its own observer. Import and Export carry the layout as an enemySpawner XML
 * element, and RandomID seeds the spawn picks so they repeat for the same ID.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FMODUnity;
using UnityEngine;
using Mirror;
using Threenine;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// All areas and points are offsets from transform.position; lb is the lower-left corner and rt the
/// upper-right, and every containment test includes the edges.
/// </summary>
public class CommonEnemySpawner : NetworkAreaProp, IXml, IRandomID
{
    [HeaderAttribute("Detect Area")]
    public bool useDetectArea = false;

    /// <summary>
    /// The detect area also decides whether the client clamps the observer, and it bounds where
    /// followers are pinned.
    /// </summary>
    public Vector2 detectArea_lb = Vector2.zero;

    public Vector2 detectArea_rt = Vector2.zero;
    
    /// <summary>
    /// Synced because each client clamps its own observer to this rectangle, shrunk by 1.125 on
    /// every side.
    /// </summary>
    [SyncVar] [HeaderAttribute("Prevent Area")]
    public Vector2 playerPreventArea_lb = Vector2.zero;
    
    [SyncVar] public Vector2 playerPreventArea_rt = Vector2.zero;
    
    /// <summary>
    /// ServerBeginSpawn sets this true and ServerBattleCleared sets it false; clients read it to
    /// decide whether to clamp the observer.
    /// </summary>
    [SyncVar] public bool playerPrevent = false;
    /// <summary>
    /// Client-local record that the observer clamp is applied, so it is set once and reset once,
    /// including in OnDestroy.
    /// </summary>
    private bool hasPlayerPrevented = false;

    [HeaderAttribute("Phase")]
    private EBattlePhase battlePhase;
    
    /// <summary>
    /// Condition for leaving InBattle; it comes from the current phase, except that the last phase
    /// always uses CLEAR.
    /// </summary>
    private SpawnPhaseClearType clearType;

    [HeaderAttribute("Sound")]
    public StudioEventEmitter beginSpawnSoundEvent;
    public StudioEventEmitter spawnSoundEvent;

    /// <summary>
    /// Index into spawnDatasByPhase of the phase being spawned or fought.
    /// </summary>
    private int currentSpawnPhase;

    [HeaderAttribute("Spawn")]
    public List<MonsterSpawnPhase> spawnDatasByPhase = new List<MonsterSpawnPhase>();

    /// <summary>
    /// Holds every avatar from every phase until the final clear, so survivors of earlier phases
    /// still count against the clear condition.
    /// </summary>
    private List<UnitAvatar> spawned = new List<UnitAvatar>();

    [HeaderAttribute("Spawn Bonus")]
    public bool dropExp = false;
    /// <summary>
    /// The stage values below are set by SetStage and applied to each enemy in SpawnCoroutine; the
    /// percents are added on top of base HP and attack.
    /// </summary>
    private int stageExpBonus = 0;
    private float stageHPPercent = 0.0f;
    private float stageAtkPercent = 0.0f;
    private int stageDefense = 0;

    /// <summary>
    /// Created from RandomID when phase 0 begins and reused by later phases, so its sequence
    /// continues instead of restarting.
    /// </summary>
    private System.Random spawnSeed;

    [HeaderAttribute("Server Challengers")]
    private List<PlayerAvatar> challengers = new List<PlayerAvatar>();

    /// <summary>
    /// Wait before SpawnCoroutine starts; ServerBeginSpawn sets it to 0.5 for the first phase and
    /// 1.5 for later ones.
    /// </summary>
    private Timer spawnWaitTimer = new Timer(1.5f);

    /// <summary>
    /// Stays -1 until SetRandomID and seeds spawnSeed at phase 0.
    /// </summary>
    public int RandomID { get; private set; } = -1;
    
    [HeaderAttribute("Close Door Points")]
    public List<Vector2> powerPoints = new List<Vector2>();
    
    public event System.Action OnStart;
    public event System.Action OnClear;
    public event System.Action OnNextPhase;
    
    /// <summary>
    /// Shared result buffer for the casts in Update; only the hit counts are read.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[20];

    #region Unity Messages

    /// <summary>
    /// Lifts the observer clamp if this client applied it, so destroying the spawner mid-battle
    /// does not leave the local player walled in.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (hasPlayerPrevented)
        {
            if (GameCamera.Instance)
            {
                var observer = GameCamera.Instance.Observer;
                if (observer)
                    observer.TopdownRigidbody.ResetPreventPosition(1);
            }
        }
    }


    /// <summary>
    /// Editor drawing: power points as small spheres, each phase's spawn points or random
    /// rectangles in its own colour, and both areas as yellow boxes.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach (Vector2 v in powerPoints)
        {
            Gizmos.DrawWireSphere(transform.position + (Vector3) v, 0.25f);
        }
        
        Color[] colors = new Color[]
        {
            Color.red,
            new Color(1, 0.5f, 0),
            Color.yellow,
            Color.grey,
            Color.cyan,
            Color.blue,
            Color.magenta,
        };

        Gizmos.DrawWireSphere(transform.position, 0.1f);

        for (int t = 0; t < spawnDatasByPhase.Count; t++)
        {
            Gizmos.color = colors[t];
            var i = spawnDatasByPhase[t];
            foreach (var j in i.spawnDatas)
            {
                if (j.isRandomPosition)
                {
                    // The two corners may be given in any order, so the size is taken as absolute;
                    // e.g. (2,1) and (-2,3) give size (4,2) centred on (0,2).
                    var size = j.position - j.position2;
                    size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));
                    var center = (j.position + j.position2) / 2;
                    Gizmos.DrawWireCube(transform.position + (Vector3)center, size);
                }
                else
                {
                    Gizmos.DrawWireSphere(transform.position + (Vector3)j.position, 1);
                }
            }
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (detectArea_lb + detectArea_rt) / 2,
            detectArea_rt - detectArea_lb);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2,
            playerPreventArea_rt - playerPreventArea_lb);
    }

    /// <summary>
    /// The server half runs first and the client half second, so a host runs both in the same
    /// frame.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            // While spawning or fighting, each frame admits living players who stand in the
            // prevent area and releases challengers who have died.
            if (battlePhase == EBattlePhase.FirstSpawn || battlePhase == EBattlePhase.Spawn || battlePhase == EBattlePhase.InBattle)
            {
                foreach (var i in NetworkServer.connections.Values)
                {
                    if (i.identity)
                    {
                        var player = i.identity.GetComponent<PlayerAvatar>();
                        // A connection without a PlayerAvatar gives null, which is never in the
                        // list and is stopped by the player check below.
                        if (challengers.Contains(player))
                        {
                            if (player.IsDead)
                            {
                                Debug.Log($"{player} 전투 에어리어에 정착 해제");
                                player.StopBattle();
                                foreach (var follower in player.followers)
                                {
                                    if (follower)
                                    {
                                        follower.TopdownRigidbody.ResetPreventPosition(1);
                                    }
                                }
                                // Removing the dead player means that, if revived inside the
                                // prevent area, they are admitted again on a later frame.
                                challengers.Remove(player);
                            }
                        }
                        else if (player && !player.IsDead)
                        {
                            // 들어갈 수 있는지 체크
                            Vector2 playerPreventArea_lb = (Vector2) transform.position + this.playerPreventArea_lb;
                            Vector2 playerPreventArea_rt = (Vector2) transform.position + this.playerPreventArea_rt;

                            // Admission tests the prevent area, but followers are then clamped to
                            // the detect area.
                            var pos = player.transform.position;
                            if (pos.x >= playerPreventArea_lb.x && pos.y >= playerPreventArea_lb.y &&
                                pos.x <= playerPreventArea_rt.x && pos.y <= playerPreventArea_rt.y)
                            {
                                Debug.Log($"{player} 전투 에어리어에 정착");
                                player.StartBattle();
                                foreach (var follower in player.followers)
                                {
                                    if (follower)
                                    {
                                        // Each follower is placed on a random ring around the
                                        // player with radius width plus 0.25 to 0.5; e.g. width 1
                                        // gives 1.25 to 1.5, with a ray of that length plus 0.75
                                        // and a 0.75 circle that must both miss blocking
                                        // colliders.
                                        float size = 0f;
                                        if (follower.TopdownActor)
                                        {
                                            size = follower.TopdownActor.size.x;
                                        }

                                        Vector3 pos2;
                                        int loopCount = 100;
                                        do
                                        {
                                            pos2 = player.transform.position +
                                                   ((Vector3) Random.insideUnitCircle).normalized * (size + Random.Range(0.25f, 0.5f));
                                            Vector2 dir = pos2 - player.transform.position;
                                            if (Physics2D.RaycastNonAlloc(player.transform.position, dir.normalized,
                                                    hits, dir.magnitude + size * 0.75f, CombatManager.BlockCharacterLayerMask) == 0 &&
                                                Physics2D.CircleCastNonAlloc((Vector2) pos2, size * 0.75f, Vector2.zero,
                                                    hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask) == 0)
                                                break;
                                            loopCount--;
                                        } while (loopCount > 0);

                                        // After 100 failed tries the follower is placed on the
                                        // player.
                                        if (loopCount == 0)
                                            pos2 = player.transform.position;
                                            
                                        follower.ReqSetPosition(pos2, true);
                                        // Slot 1 is the same slot the release paths reset; the
                                        // 1.125 inset keeps the follower that far inside each
                                        // edge.
                                        follower.TopdownRigidbody.PreventPosition(1, (Vector2) transform.position + detectArea_lb + new Vector2(1.125f, 1.125f), (Vector2) transform.position + detectArea_rt - new Vector2(1.125f, 1.125f));
                                    }
                                }

                                // Once added, the player goes through the release branch instead
                                // of admission from the next frame on.
                                challengers.Add(player);
                            }
                        }
                    }
                }
            }
            else
            {
                // Outside the active phases every challenger is released and notified, walking
                // backwards so RemoveAt keeps the remaining indices valid.
                for (int i = challengers.Count - 1; i >= 0; i--)
                {
                    Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");
                    challengers[i].StopBattle();
                    challengers[i].OnEndSpawnerBattle?.Invoke();
                    foreach (var follower in challengers[i].followers)
                    {
                        if (follower)
                        {
                            follower.TopdownRigidbody.ResetPreventPosition(1);
                        }
                    }
                    challengers.RemoveAt(i);
                }
            }
            
            if (battlePhase == EBattlePhase.None)
            {
                // No battle starts while a loading fade is still visible, that is, with alpha
                // above 0.01.
                if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                    return;

                // Any connected player inside the detect area starts the battle; later calls in
                // the same loop return early because the phase has left None.
                if (useDetectArea)
                {
                    foreach (var i in NetworkServer.connections.Values)
                    {
                        PlayerAvatar player;
                        if (i.identity && i.identity.TryGetComponent(out player))
                        {
                            Vector2 lb = (Vector2) transform.position + detectArea_lb;
                            Vector2 rt = (Vector2) transform.position + detectArea_rt;

                            var pos = player.transform.position;
                            if (pos.x >= lb.x && pos.y >= lb.y &&
                                pos.x <= rt.x && pos.y <= rt.y)
                            {
                                ServerBattleBegin();
                            }
                        }
                    }
                }
            }
            else if (battlePhase == EBattlePhase.FirstSpawn)
            {
                // Switching to Spawn before starting the coroutine keeps it from being started
                // again on the next frame.
                if (spawnWaitTimer.Update(Time.deltaTime))
                {
                    battlePhase = EBattlePhase.Spawn;
                    StartCoroutine(SpawnCoroutine(currentSpawnPhase));
                }
            }
            else if (battlePhase == EBattlePhase.InBattle)
            {
                // Destroyed entries compare false and dead ones are skipped, so only living
                // enemies from all phases so far are counted.
                int count = 0;
                foreach (var i in spawned)
                {
                    if (!i || i.IsDead)
                        continue;

                    count++;
                }

                // CLEAR needs zero living enemies and FEWREMAINING allows up to two; e.g. with 2
                // alive, a FEWREMAINING phase moves on while a CLEAR phase keeps waiting.
                if (clearType == SpawnPhaseClearType.CLEAR && count == 0
                    || clearType == SpawnPhaseClearType.FEWREMAINING && count <= 2)
                {
                    // battle clear
                    if (currentSpawnPhase == spawnDatasByPhase.Count - 1)
                    {
                        // The last phase is done, so the list is emptied and the battle ends.
                        spawned.Clear();
                        ServerBattleCleared();
                    }
                    else
                    {
                        // Starting the next phase resets the state to FirstSpawn, which stops this
                        // check from firing again.
                        ServerBeginSpawn(currentSpawnPhase + 1);
                        OnNextPhase?.Invoke();
                    }
                }
            }
        }

        // Client half: the observer is clamped once playerPrevent is on, the observer is alive and
        // it stands in the detect area.
        if (isClient)
        {
            if (GameCamera.Instance)
            {
                var observer = GameCamera.Instance.Observer;
                if (observer)
                {
                    // 구역 내에 người chơi이 들어왔을 때, 빠져나가지 못하도록
                    
                    if (playerPrevent && !observer.IsDead)
                    {
                        Vector2 lb = (Vector2) transform.position + detectArea_lb;
                        Vector2 rt = (Vector2) transform.position + detectArea_rt;

                        var pos = observer.transform.position;
                        if (pos.x >= lb.x && pos.y >= lb.y &&
                            pos.x <= rt.x && pos.y <= rt.y)
                        {
                            // Leaving the detect area keeps the clamp; only playerPrevent going
                            // false or the observer dying lifts it.
                            if (!hasPlayerPrevented)
                            {
                                Vector2 playerPreventArea_lb = (Vector2) transform.position + this.playerPreventArea_lb;
                                Vector2 playerPreventArea_rt = (Vector2) transform.position + this.playerPreventArea_rt;

                                // E.g. a prevent area from (-10,-5) to (10,5) at the origin clamps
                                // the observer to (-8.875,-3.875) through (8.875,3.875).
                                observer.TopdownRigidbody.PreventPosition(1,
                                    playerPreventArea_lb + new Vector2(1.125f, 1.125f),
                                    playerPreventArea_rt - new Vector2(1.125f, 1.125f));
                                hasPlayerPrevented = true;
                            }
                        }
                    }
                    else
                    {
                        if (hasPlayerPrevented)
                        {
                            observer.TopdownRigidbody.ResetPreventPosition(1);
                            hasPlayerPrevented = false;
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Prevent Logics

    /// <summary>
    /// Spawns one phase entry by entry, waiting out each entry's delay first, and sets InBattle
    /// only after all enemies exist, so the clear check cannot pass partway through spawning.
    /// </summary>
    private IEnumerator SpawnCoroutine(int phase)
    {
        Debug.Log("SPAWN");
        int i = 0;

        // The last phase always has to be cleared completely, whatever its own clear type says.
        if (phase == spawnDatasByPhase.Count - 1)
            clearType = SpawnPhaseClearType.CLEAR;
        else
            clearType = spawnDatasByPhase[phase].clearType;
        
        // Each spawn is nudged by a random offset of up to this radius.
        float playerMaxRadius = 1f;

        foreach (var j in spawnDatasByPhase[phase].spawnDatas)
        {
            yield return new WaitForSeconds(j.delayBeforeSpawn);
                
            var data = j.spawnEntity;
            for (int k = 0; k < j.count; k++)
            {
                Vector3 pos;
                if (j.isRandomPosition)
                {
                    // Seeded points are drawn inside the normalised rectangle and drawn again, up to
                    // 100 tries, while a 0.5-radius circle at the point hits a blocking collider.
                    int loopCount = 100;
                    do
                    {
                        var lb = new Vector3(Mathf.Min(j.position.x, j.position2.x),
                            Mathf.Min(j.position.y, j.position2.y));
                        var rt = new Vector3(Mathf.Max(j.position.x, j.position2.x),
                            Mathf.Max(j.position.y, j.position2.y));

                        pos = transform.position + new Vector3(spawnSeed.GetFloat(lb.x, rt.x),
                            spawnSeed.GetFloat(lb.y, rt.y));
                    } while (Physics2D.CircleCast(pos, 0.5f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask) && --loopCount > 0); // deocrator에 spawn 막기

                }
                else
                {
                    pos = transform.position + (Vector3) j.position;
                }

                // The nudge uses Unity's unseeded Random; if a blocker lies along it, the enemy
                // goes one unit out from the hit point along the surface normal.
                var offset = (Vector3) (Random.insideUnitCircle * playerMaxRadius);
                var hit = Physics2D.Raycast(pos, offset, playerMaxRadius, CombatManager.BlockCharacterLayerMask);
                Vector3 realpos;
                if (hit)
                {
                    realpos = hit.point + hit.normal;
                }
                else
                {
                    realpos = pos + offset;
                }
                
                // The spawn target index is drawn from spawnSeed across all of the entity's
                // targets.
                var avatar = data.Spawn(spawnSeed.Next(0, data.spawnTargets.Length), realpos, null, true);
                var ai = avatar.GetComponent<UnitAI_NewBasic>();
                
                if (data.apperance)
                {
                    var apperance = DungeonManager.Instance.FindApperanceData(data.apperance.name);
                    if (apperance)
                    {
                        apperance.ApperanceInitialize(ai);
                        StartCoroutine(apperance.Appear(ai));
                    }
                }
                // The object is network-spawned before its stats change, and the changes below are
                // written through the synced setters.
                NetworkServer.Spawn(avatar.gameObject);
                avatar.monsterType = j.monsterType;
                // Stage HP bonus, e.g. maxHp 200 with stageHPPercent 50 gives 300.
                avatar.NetworkmaxHp = avatar.maxHp + avatar.maxHp * (stageHPPercent / 100.0f);

                // 어려운 모드 적용
                if (HardModeManager.Instance.IsHardMode)
                {
                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out var damageAmount))
                    {
                        avatar.AddCustomStat(ECustomStat.AllDamageBonus, damageAmount);
                    }
                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out var additionalHpAmount))
                    {
                        // This scales the current maxHp, so it stacks on the stage bonus; e.g. 300
                        // with 20 becomes 360.
                        avatar.NetworkmaxHp = avatar.maxHp + (avatar.maxHp * (additionalHpAmount / 100.0f));
                    }
                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out var moveSpeedAmount))
                    {
                        avatar.AddCustomStat(ECustomStat.AttackSpeed, moveSpeedAmount);
                        // One value raises attack speed as a stat and move speed at a hundredth
                        // per point; e.g. 15 adds 0.15 to the multiplier.
                        avatar.NetworkmoveSpeedMultiplier = avatar.moveSpeedMultiplier + (moveSpeedAmount*0.01f); 
                    }
                }

                // Each connection beyond the first adds the per-player constants, with Normal
                // monsters using the enemy keys and all other types the miniboss keys; e.g. 3
                // connections give plus 2, so a constant of 20 adds 40% of the current maxHp.
                if (NetworkServer.connections.Count > 1)
                {
                    var plus = NetworkServer.connections.Count - 1;
                    if (avatar.monsterType == EMonsterType.Normal)
                    {
                        avatar.NetworkmaxHp = avatar.maxHp +
                              avatar.maxHp * (plus * KeywordDatabase.GetConstValue("enemyBonusHpByPlayerNumber") / 100.0f);
                        avatar.AddCustomStat(ECustomStat.AllDamageBonus, KeywordDatabase.GetConstValue("enemyBonusDamageByPlayerNumber") * plus);
                    }
                    else
                    {
                        avatar.NetworkmaxHp = avatar.maxHp +
                              avatar.maxHp * (plus * KeywordDatabase.GetConstValue("minibossBonusHpByPlayerNumber") / 100.0f);
                        avatar.AddCustomStat(ECustomStat.AllDamageBonus, KeywordDatabase.GetConstValue("minibossBonusDamageByPlayerNumber") * plus);
                    }
                }
                
                // Healing to full after every HP change makes current HP match the final maximum.
                avatar.HealPercent(100.0f, true);
                // The attack bonus is truncated; e.g. attack 15 at 10% adds (int)1.5, which is 1.
                avatar.Networkattack = avatar.attack + (int)(avatar.attack * (stageAtkPercent / 100.0f));
                // Each avatar's ID comes from the seeded sequence, after the position and target
                // draws.
                avatar.SetRandomID(spawnSeed.Next());
                
                avatar.AddCustomStat(ECustomStat.DamageReduction, stageDefense);

                var pa = data.superArmorPercent;
                // Super armor is a percentage of MaxHp after all bonuses.
                avatar.TurnOnSuperArmor(avatar.MaxHp * pa / 100.0f);

                // 플레이어 벽 만들기
                Vector2 playerPreventArea_lb = (Vector2) transform.position + this.playerPreventArea_lb + new Vector2(1.125f, 1.125f);
                Vector2 playerPreventArea_rt = (Vector2) transform.position + this.playerPreventArea_rt - new Vector2(1.125f, 1.125f);

                // Enemies are held inside the same inset prevent area as players, here in world
                // coordinates.
                avatar.TopdownRigidbody.PreventPosition(1, playerPreventArea_lb,
                    playerPreventArea_rt);
                avatar.hideCorpseAfterDead = true;
                    
                var dropItems = avatar.GetComponent<DropItemOnDie>();
                if (dropItems)
                {
                    // The money drop chance comes from the spawn entry; the EXP bonus depends on
                    // dropExp.
                    dropItems.randomDropMoneyPercent = j.moneyDropPercent;
                    if (dropExp)
                        dropItems.SetEXPBonus(stageExpBonus, 0);
                    else
                        dropItems.SetEXPBonus(-999, 0);
                }
                    
                // Tracked so the InBattle check counts this enemy.
                spawned.Add(avatar);
            }

            i++;
        }

        // all mon spawned
        battlePhase = EBattlePhase.InBattle;
    }

    #endregion

    #region Setters, Getters

    /// <summary>
    /// SpawnCoroutine reads these values, so they affect only enemies spawned after the call.
    /// </summary>
    public void SetStage(int expBonus, float hpPercent, float atkPercent, int defense)
    {
        this.stageExpBonus = expBonus;
        this.stageHPPercent = hpPercent;
        this.stageAtkPercent = atkPercent;
        this.stageDefense = defense;
    }

    /// <summary>
    /// phase 0 reads this to seed spawnSeed, so a change takes effect the next time phase 0 begins.
    /// </summary>
    public void SetRandomID(int id)
    {
        this.RandomID = id;
    }

    #endregion

    #region Server

    /// <summary>
    /// Runs once per spawner because End never returns to None; it fires OnStart, switches off the
    /// powers and begins phase 0.
    /// </summary>
    [Server]
    public void ServerBattleBegin()
    {
        if (battlePhase != EBattlePhase.None)
            return;

        Debug.Log("Battle Begin");
        OnStart?.Invoke();
        
        foreach (var v in powerPoints)
        {
            // A zero-distance cast returns every collider overlapping the circle, and IPower is
            // looked up on each hit's transform.
            var allHit = Physics2D.CircleCastAll(transform.position + (Vector3) v, 0.25f, Vector2.zero);
            foreach (var v2 in allHit)
            {
                var power = v2.transform.GetComponent<IPower>();
                if (power != null)
                {
                    power.SetPowerByLever(false);
                }
            }
        }

        ServerBeginSpawn(0);
    }

    /// <summary>
    /// Setting End makes the next Update release every challenger; dropping playerPrevent lifts the
    /// clamps on clients, and the same power points are switched back on.
    /// </summary>
    [Server]
    public void ServerBattleCleared()
    {
        battlePhase = EBattlePhase.End;
        OnClear?.Invoke();

        playerPrevent = false;
        isMapElementUsed = true;
        
        foreach (var v in powerPoints)
        {
            var allHit = Physics2D.CircleCastAll(transform.position + (Vector3) v, 0.25f, Vector2.zero);
            foreach (var v2 in allHit)
            {
                var power = v2.transform.GetComponent<IPower>();
                if (power != null)
                {
                    power.SetPowerByLever(true);
                }
            }
        }
    }


    /// <summary>
    /// Entering FirstSpawn hands control to the wait timer in Update; only phase 0 creates the
    /// seeded generator.
    /// </summary>
    [Server]
    private void ServerBeginSpawn(int phase)
    {
        battlePhase = EBattlePhase.FirstSpawn;
        currentSpawnPhase = phase;

        playerPrevent = true;
        if (phase == 0)
        {
            spawnSeed = new System.Random(RandomID);
            
            spawnWaitTimer.time = 0.5f;
        }
        else
        {
            spawnWaitTimer.time = 1.5f;
        }
        spawnWaitTimer.SetTimer(0f);
        // 소환 시작 사운드
        
        if (beginSpawnSoundEvent)
        {
            // Played each time a phase begins, the first one included.
            beginSpawnSoundEvent.Play();
        }
    }

    #endregion
    #region IXml Implementation
    /// <summary>
    /// Expects a parent holding an enemySpawner child; each child of spawn is a phase and each
    /// phase child an entry that needs id, count and position, while the other fields are optional
    /// and any missing area keeps its current value.
    /// </summary>
    public void Import(XElement element)
    {
        var spawner = element.Element("enemySpawner");
        var phases = spawner.Element("spawn").Elements();
        foreach (var phase in phases)
        {
            // New phases are appended after any already in the list.
            spawnDatasByPhase.Add(new MonsterSpawnPhase());

            var spawns = phase.Elements();
            foreach (var spawn in spawns)
            {
                var id = spawn.Element("id").Value;
                var count = int.Parse(spawn.Element("count").Value, CultureInfo.InvariantCulture);
                var pos = BratavexUtility.ParseToVector2(spawn.Element("position").Value);
                float delayBeforeSpawn = 0;
                var delayElement = spawn.Element("delayAfterSpawn");
                if (delayElement != null)
                {
                    delayBeforeSpawn = float.Parse(delayElement.Value, CultureInfo.InvariantCulture);
                }

                bool israndomposition = false;
                Vector2 pos2 = Vector2.zero;
                var israndompositionxml = spawn.Element("israndomposition");
                if (israndompositionxml != null)
                {
                    // Only 1 turns random placement on; any other integer leaves it off.
                    israndomposition = int.Parse(israndompositionxml.Value, CultureInfo.InvariantCulture) == 1;
                }

                var posxml2 = spawn.Element("position2");
                if (posxml2 != null)
                {
                    pos2 = BratavexUtility.ParseToVector2(posxml2.Value);
                }

                var monsterType = EMonsterType.Normal;
                var mtype = spawn.Element("monsterType");
                if (mtype != null)
                {
                    // A monsterType that does not parse as an integer leaves the entry Normal.
                    if (int.TryParse(mtype.Value, out var val))
                        monsterType = (EMonsterType) val;
                }

                // position2 is read even when the flag is off but is stored only for random
                // spawns.
                var data = new MonsterSpawnData(UnitDatabase.GetSpawnEntity(id), count, pos, delayBeforeSpawn, monsterType);
                if (israndomposition)
                {
                    data.SetRandomPosition(pos2);
                }
                // ^1 adds the entry to the phase appended for this element.
                spawnDatasByPhase[^1].spawnDatas.Add(data);
            }
        }

        var detectArea_lb = spawner.Element("detectArea_lb");
        if (detectArea_lb != null)
        {
            this.detectArea_lb = BratavexUtility.ParseToVector2(detectArea_lb.Value);
        }
        
        var detectArea_rt = spawner.Element("detectArea_rt");
        if (detectArea_rt != null)
        {
            this.detectArea_rt = BratavexUtility.ParseToVector2(detectArea_rt.Value);
        }

        var playerPreventArea_lb = spawner.Element("playerPreventArea_lb");
        if (playerPreventArea_lb != null)
        {
            this.playerPreventArea_lb = BratavexUtility.ParseToVector2(playerPreventArea_lb.Value);
        }
        
        var playerPreventArea_rt = spawner.Element("playerPreventArea_rt");
        if (playerPreventArea_rt != null)
        {
            this.playerPreventArea_rt = BratavexUtility.ParseToVector2(playerPreventArea_rt.Value);
        }

        // Power points are always replaced; without a powers element the list ends up empty.
        powerPoints.Clear();
        var powers = spawner.Element("powers");
        if (powers != null)
        {
            foreach (var i in powers.Elements())
            {
                powerPoints.Add(BratavexUtility.ParseToVector2(i.Value));
            }
        }

        var dropExp = spawner.Element("dropExp");
        if (dropExp != null)
        {
            // bool.Parse accepts True or False in any letter case, as Export writes them.
            this.dropExp = bool.Parse(dropExp.Value);
        }

        var useDetectArea = spawner.Element("useDetectArea");
        if (useDetectArea != null)
        {
            this.useDetectArea = bool.Parse(useDetectArea.Value);
        }
    }
    /// <summary>
    /// Returns the enemySpawner element itself; Import looks that element up as a child of the
    /// element it is given.
    /// </summary>
    public XElement Export()
    {
        var allSpawns = new XElement("spawn");
        foreach (var phase in spawnDatasByPhase)
        {
            var phaseSpawns = new XElement("phase");
            allSpawns.Add(phaseSpawns);
            foreach (var spawn in phase.spawnDatas)
            {
                var spawnEntity = new XElement("unitData");
                spawnEntity.Add(new XElement("id", spawn.spawnEntity.name));
                spawnEntity.Add(new XElement("count", spawn.count.ToString()));
                spawnEntity.Add(new XElement("position", BratavexUtility.Vector2ToString(spawn.position)));
                // The entry's delayBeforeSpawn is written under delayAfterSpawn, which is the name
                // Import reads back.
                spawnEntity.Add(new XElement("delayAfterSpawn",
                    spawn.delayBeforeSpawn.ToString(CultureInfo.InvariantCulture)));
                spawnEntity.Add(new XElement("israndomposition",
                    (spawn.isRandomPosition ? 1 : 0).ToString()));
                // The second corner is written for every entry, so the flag above alone decides
                // random placement on import.
                spawnEntity.Add(new XElement("position2", BratavexUtility.Vector2ToString(spawn.position2)));
                spawnEntity.Add(new XElement("monsterType", (int)spawn.monsterType));
                phaseSpawns.Add(spawnEntity);
            }
        }

        var xml = new XElement("enemySpawner");
        xml.Add(allSpawns);
        var detectArea_lb = new XElement("detectArea_lb", BratavexUtility.Vector2ToString(this.detectArea_lb) ?? "");
        xml.Add(detectArea_lb);
        var detectArea_rt = new XElement("detectArea_rt", BratavexUtility.Vector2ToString(this.detectArea_rt) ?? "");
        xml.Add(detectArea_rt);
        
        var playerPreventArea_lb = new XElement("playerPreventArea_lb", BratavexUtility.Vector2ToString(this.playerPreventArea_lb) ?? "");
        xml.Add(playerPreventArea_lb);
        var playerPreventArea_rt = new XElement("playerPreventArea_rt", BratavexUtility.Vector2ToString(this.playerPreventArea_rt) ?? "");
        xml.Add(playerPreventArea_rt);

        // No powers element is written when the list is empty.
        if (powerPoints.Count > 0)
        {
            var powers = new XElement("powers");
            foreach (var v in powerPoints)
            {
                powers.Add(new XElement("point", BratavexUtility.Vector2ToString(v)));
            }
            xml.Add(powers);
        }
        
        var dropExp = new XElement("dropExp", this.dropExp.ToString());
        xml.Add(dropExp);
        
        var useDetectArea = new XElement("useDetectArea", this.useDetectArea.ToString());
        xml.Add(useDetectArea);
        
        return xml;
    }
    #endregion

    /// <summary>
    /// A phase cycles through FirstSpawn, Spawn and InBattle, then goes to FirstSpawn again for the
    /// next phase, or to End, which no shown code leaves.
    /// </summary>
    public enum EBattlePhase
    {
        None,
        FirstSpawn,
        Spawn,
        InBattle,
        End,
    }
}
