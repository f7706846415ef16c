/*
 * Runs a server-driven ambush arena: while idle the server watches for any player inside the
 * detect box, then switches lever-powered objects off, confines players and their followers, and
 * spawns monster waves phase by phase. Update drives the battlePhase state machine: None waits for
 * a trigger, FirstSpawn counts down spawnWaitTimer, Spawn lets SpawnCoroutine place one phase's
 * units, and InBattle polls the spawned list until the phase's clear rule holds. Clearing the last
 * phase calls ServerBattleCleared, which powers those objects back on, sets switches, drops
 * rewards and reports quest progress. Clients react through synced fields and two RPCs that lock
 * the camera and confine the local observer, while Import and Export move the settings to and from
 * XML.
 */
using FMODUnity;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

public class EnemySpawner : NetworkAreaProp, IXml, IRandomID
{
    #region Basics
    /// <summary>
    /// If this client confined its observer, the observer's movement limit in slot 1 is lifted
    /// here, so destroying the spawner mid-battle does not leave the player stuck in the arena box.
    /// </summary>
    protected override void OnDestroy ()
    {
        base.OnDestroy();

        if (hasPlayerPrevented && GameCamera.Instance) {
            PlayerAvatar ava = GameCamera.Instance.Observer;
            if (ava)
                ava.TopdownRigidbody.ResetPreventPosition(1);
        }
    }
    #endregion

    #region Gizmos
    /// <summary>
    /// Draws the editor layout relative to the spawner: power points as small spheres, each phase's
    /// spawn entries in its own colour, the reward and camera lock points, and the detect and
    /// prevent boxes.
    /// </summary>
    private void OnDrawGizmos ()
    {
        foreach(Vector2 pPoint in powerPoints)
        {
            Gizmos.DrawWireSphere((Vector2)transform.position + pPoint, 0.25f);
        }


        // Indexed by phase number, so phase 0 is red, phase 1 orange and so on through the seven
        // listed colours.
        Color[] colors = new Color[]
        {
            Color.red,
            new Color(1f, 0.5f, 0f),
            Color.yellow,
            Color.grey,
            Color.cyan,
            Color.blue,
            Color.magenta
        };
        Gizmos.DrawWireSphere(transform.position, 0.1f);

        for (int pid = 0; pid < spawnDatasByPhase.Count ; pid++)
        {
            Gizmos.color = colors[pid];
            foreach (MonsterSpawnData data in spawnDatasByPhase[pid].spawnDatas)
            {
                // Random-position entries cover the rectangle spanned by position and position2 in
                // any corner order; for example (2,1) and (-2,3) give a 4 by 2 box centred on
                // (0,2).
                if (data.isRandomPosition)
                {
                    Vector2 size = data.position - data.position2;
                    size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));

                    Vector2 center = (data.position + data.position2) / 2.0f;
                    Gizmos.DrawWireCube((Vector2)transform.position + center, size);
                }
                else
                {
                    Gizmos.DrawWireSphere((Vector2)transform.position + data.position, 1f);
                }
            }
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position + (Vector3)rewardOffset, 0.33f);

        if (useCameraLock)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position + (Vector3)cameraLockPosition, 0.33f);
        }

        Gizmos.color = Color.yellow;
        // Both boxes are stored as lower-left and upper-right offsets from the spawner, so centre
        // is their average and size is their difference.
        Gizmos.DrawWireCube((Vector2)transform.position + (detectArea_lb + detectArea_rt) / 2.0f, detectArea_rt - detectArea_lb);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2.0f, playerPreventArea_rt - playerPreventArea_lb);
    }
    #endregion

    #region Member Changers
    /// <summary>
    /// Server-side battle states, stepped in order None, FirstSpawn, Spawn, InBattle, End; End is
    /// never left, so a cleared spawner does not trigger again.
    /// </summary>
    public enum EBattlePhase { None, FirstSpawn, Spawn, InBattle, End }
    #endregion

    #region Awake, Update
    TopdownActorRenderingMetadata TopdownActor { get; set; }
    /// <summary>
    /// The rendering body is hidden, so the spawner has no visible actor in play.
    /// </summary>
    private void Awake ()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        if (TopdownActor)
            TopdownActor.bodyWrapper.gameObject.SetActive(false);
    }

    /// <summary>
    /// Units from every phase so far, used by Update to count living enemies; it is emptied only
    /// when the last phase clears.
    /// </summary>
    private List<UnitAvatar> spawned = new List<UnitAvatar>();

    /// <summary>
    /// Box that triggers the battle on the server and decides, on each client, whether the local
    /// observer gets confined.
    /// </summary>
    [Header("Detect Area")]
    public Vector2 detectArea_lb = Vector2.zero;
    public Vector2 detectArea_rt = Vector2.zero;

    /// <summary>
    /// Arena box that confines challengers and their followers and bounds every spawned unit;
    /// synced so clients confine their observer to the same box.
    /// </summary>
    [Header("Prevent Area")]
    [SyncVar] public Vector2 playerPreventArea_lb = Vector2.zero;
    public Vector2 NetworkplayerPreventArea_lb { get => playerPreventArea_lb; set => playerPreventArea_lb = value; }
    [SyncVar] public Vector2 playerPreventArea_rt = Vector2.zero;
    public Vector2 NetworkplayerPreventArea_rt { get => playerPreventArea_rt; set => playerPreventArea_rt = value; }

    /// <summary>
    /// Synced flag that is true from battle start until clear; clients read it to know whether to
    /// confine their observer.
    /// </summary>
    [SyncVar] public bool playerPrevent;
    public bool NetworkplayerPrevent { get => playerPrevent; set => playerPrevent = value; }
    /// <summary>
    /// Client-only record that this client applied the slot 1 movement limit to its observer, so it
    /// is applied once and released once.
    /// </summary>
    bool hasPlayerPrevented;

    [Header("Spawn")]
    public bool spawnEnabled = true;
    public List<MonsterSpawnPhase> spawnDatasByPhase = new List<MonsterSpawnPhase>();
    
    [Header("Phase")]
    private EBattlePhase battlePhase = EBattlePhase.None;

    /// <summary>
    /// Seeds spawnSeed at the start of phase 0 and is added to each player's ID for reward boxes;
    /// stays -1 until SetRandomID is called.
    /// </summary>
    public int RandomID { get; private set; } = -1;
    /// <summary>
    /// Clear rule of the phase now running: CLEAR needs every spawned unit dead, FEWREMAINING
    /// allows at most two alive.
    /// </summary>
    SpawnPhaseClearType clearType = SpawnPhaseClearType.CLEAR;

    /// <summary>
    /// Server work runs first, then the client confinement check, so a host runs both halves in the
    /// same frame.
    /// </summary>
    private void Update ()
    {
        if (isServer)
        {
            // While a battle is active, each connected player is checked every frame: a dead
            // challenger is released, and a living player standing inside the arena box joins.
            if (battlePhase == EBattlePhase.FirstSpawn || battlePhase == EBattlePhase.Spawn || battlePhase == EBattlePhase.InBattle)
            {
                foreach (NetworkConnectionToClient netCon in NetworkServer.connections.Values)
                {
                    if (netCon.identity)
                    {
                        PlayerAvatar ava = netCon.identity.GetComponent<PlayerAvatar>();

                        if (challengers.Contains(ava))
                        {
                            // A challenger who dies is stopped and its followers are freed, so
                            // after reviving it has to walk back into the arena box to rejoin.
                            if (ava.IsDead)
                            {
                                Debug.Log($"{ava} 전투 에어리어에 정착 해제");
                                ava.StopBattle();

                                foreach (var follower in ava.followers)
                                {
                                    if (follower)
                                        follower.TopdownRigidbody.ResetPreventPosition(1);
                                }

                                challengers.Remove(ava);
                            }
                        }
                        else
                        {
                            // challengers.Contains is false for a null avatar, so a connection
                            // without a PlayerAvatar lands here and is skipped by this check.
                            if (ava)
                            {
                                if (!ava.IsDead)
                                {
                                    Vector2 lb = (Vector2)transform.position + playerPreventArea_lb;
                                    Vector2 rt = (Vector2)transform.position + playerPreventArea_rt;

                                    Vector3 position = ava.transform.position;

                                    if (position.x >= lb.x && position.y >= lb.y && position.x <= rt.x && position.y <= rt.y)
                                    {
                                        Debug.Log($"{ava} 전투 에어리어에 정착");
                                        ava.StartBattle();

                                        foreach (var follower in ava.followers)
                                        {
                                            if (follower)
                                            {
                                                // Followers are placed on a ring around the player
                                                // whose radius is the follower's width plus 0.25 to
                                                // 0.5, so they do not spawn on top of it.
                                                float r = 0f;
                                                if (follower.TopdownActor)
                                                    r = follower.TopdownActor.size.x;

                                                Vector3 pos;
                                                int safetyIter = 100;
                                                // A candidate spot is kept only if the ray from the
                                                // player reaches it without hitting a blocking
                                                // collider and a circle of 0.75 times the follower's
                                                // width there touches nothing; the shared hits
                                                // buffer only needs a zero count.
                                                while (true)
                                                {
                                                    pos = ava.transform.position + (Vector3)Random.insideUnitCircle.normalized * (r + Random.Range(0.25f, 0.5f));
                                                    
                                                    Vector2 dir = pos - ava.transform.position;
                                                    if (Physics2D.RaycastNonAlloc(ava.transform.position, dir.normalized, hits, dir.magnitude + r * 0.75f, CombatManager.BlockCharacterLayerMask) == 0)
                                                    {
                                                        if (Physics2D.CircleCastNonAlloc(pos, r * 0.75f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.BlockCharacterLayerMask) == 0)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    // After 100 rejected tries the follower is put on
                                                    // the player's own position rather than looping
                                                    // forever.
                                                    safetyIter--;
                                                    if (safetyIter <= 0)
                                                    {
                                                        pos = ava.transform.position;
                                                        break;
                                                    }
                                                }
                                                
                                                follower.ReqSetPosition(pos, true);

                                                // Followers get the arena box shrunk by 1.125 on
                                                // every side; with a box from (-10,-6) to (10,6)
                                                // around the spawner they stay within
                                                // (-8.875,-4.875) to (8.875,4.875).
                                                follower.TopdownRigidbody.PreventPosition(1, lb + new Vector2(1.125f, 1.125f), rt - new Vector2(1.125f, 1.125f));
                                            }
                                        }

                                        challengers.Add(ava);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Outside an active battle every remaining challenger is released and told the
                // battle ended; walking backwards keeps RemoveAt from shifting entries not yet
                // visited.
                for (int i = challengers.Count - 1; i >= 0; i--)
                {
                    Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");
                    challengers[i].StopBattle();
                    challengers[i].OnEndSpawnerBattle?.Invoke();

                    foreach (var follower in challengers[i].followers)
                    {
                        if (follower)
                            follower.TopdownRigidbody.ResetPreventPosition(1);
                    }

                    challengers.RemoveAt(i);
                }
            }

            // Waiting for a trigger is paused while the loading screen is still visible, so
            // players arriving under a fade do not start the battle.
            if (battlePhase == EBattlePhase.None)
            {
                if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                    return;

                if (spawnEnabled)
                {
                    foreach (NetworkConnectionToClient netCon in NetworkServer.connections.Values)
                    {
                        if (netCon.identity && netCon.identity.TryGetComponent<PlayerAvatar>(out PlayerAvatar ava))
                        {
                            Vector2 lb = (Vector2)transform.position + detectArea_lb;
                            Vector2 rt = (Vector2)transform.position + detectArea_rt;

                            Vector3 position = netCon.identity.transform.position;

                            // The detect box is inclusive on all edges; a player exactly on the
                            // boundary triggers the battle.
                            if (position.x >= lb.x && position.y >= lb.y && position.x <= rt.x && position.y <= rt.y)
                            {
                                ServerBattleBegin();

                                // Clients get the triggering player's floor and position so that
                                // observers on the same floor are moved to that spot before the
                                // doors close.
                                RpcBattleBegin(ava.currentFloorGuid, ava.transform.position);
                                break;
                            }
                        }
                    }
                }
            }
            else if (battlePhase == EBattlePhase.FirstSpawn)
            {
                // FirstSpawn only waits; the coroutine it starts moves the state to Spawn, and
                // Update does nothing more until SpawnCoroutine sets InBattle.
                if (spawnWaitTimer.Update(Time.deltaTime))
                {
                    battlePhase = EBattlePhase.Spawn;
                    StartCoroutine(SpawnCoroutine(currentSpawnPhase));
                }
            }
            else if (battlePhase == EBattlePhase.InBattle)
            {
                // Destroyed units count as gone, as do units still present but dead.
                int spawnedAlivedCount = 0;
                foreach (var unit in spawned)
                {
                    if (unit && unit.IsDead == false)
                        spawnedAlivedCount++;
                }

                // With FEWREMAINING and three units alive the phase holds; once one more dies and
                // two remain, the next phase starts.
                if (clearType == SpawnPhaseClearType.CLEAR && spawnedAlivedCount == 0 
                    || clearType == SpawnPhaseClearType.FEWREMAINING && spawnedAlivedCount <= 2)
                {
                    // Only the final phase ends the battle, and SpawnCoroutine always gives that
                    // phase the CLEAR rule, so every last-wave enemy must die.
                    if (currentSpawnPhase == spawnDatasByPhase.Count - 1)
                    {
                        spawned.Clear();

                        ServerBattleCleared();

                        RpcEndSpawner();
                    }
                    else
                    {
                        ServerBeginSpawn(currentSpawnPhase + 1);
                        OnNextPhase?.Invoke();
                    }
                }
            }
        }
        
        // Each client confines only the avatar its camera observes, since the server confines
        // followers but not player avatars directly.
        if (isClient && GameCamera.Instance)
        {
            PlayerAvatar ava = GameCamera.Instance.Observer;

            if (ava)
            {
                if (playerPrevent && !ava.IsDead)
                {
                    Vector2 lb = (Vector2)transform.position + detectArea_lb;
                    Vector2 rt = (Vector2)transform.position + detectArea_rt;

                    Vector3 position = ava.transform.position;

                    // The trigger test uses the detect box, but the limit applied is the prevent
                    // box, so a player outside the detect area is never pulled into the arena.
                    if (position.x >= lb.x && position.y >= lb.y && position.x <= rt.x && position.y <= rt.y)
                    {
                        if (!hasPlayerPrevented)
                        {
                            Vector2 playerLb = (Vector2)transform.position + playerPreventArea_lb;
                            Vector2 playerRt = (Vector2)transform.position + playerPreventArea_rt;

                            ava.TopdownRigidbody.PreventPosition(1, playerLb, playerRt);
                            hasPlayerPrevented = true;
                        }
                    }
                }
                else
                {
                    if (hasPlayerPrevented)
                    {
                        ava.TopdownRigidbody.ResetPreventPosition(1);
                        hasPlayerPrevented = false;
                    }
                }
            }
        }
    }
    #endregion

    #region Camera Lock
    /// <summary>
    /// When enabled, each client that joins the battle pins its camera at cameraLockPosition
    /// relative to the spawner until the battle ends.
    /// </summary>
    [Header("Camera Lock")]
    public bool useCameraLock;
    bool cameraLocked;

    public Vector2 cameraLockPosition = Vector2.zero;

    /// <summary>
    /// Undoes a camera lock still held when this client stops, so the camera does not stay fixed on
    /// a spawner that is gone.
    /// </summary>
    public override void OnStopClient ()
    {
        base.OnStopClient();

        if (cameraLocked)
        {
            GameCamera.Instance.targetTracker.UnlockPosition();
            cameraLocked = false;
        }
    }

    /// <summary>
    /// Sent when the final phase clears to free the camera on clients that locked it.
    /// </summary>
    [ClientRpc]
    void RpcEndSpawner ()
    {
        if (cameraLocked)
        {
            GameCamera.Instance.targetTracker.UnlockPosition();
            cameraLocked = false;
        }
    }
    #endregion

    #region Start Event
    /// <summary>
    /// Raised on the server when the battle starts and each time a later phase begins.
    /// </summary>
    public event System.Action OnStart;
    public event System.Action OnNextPhase;

    /// <summary>
    /// Runs on every client; clients that are already fighting or on another floor ignore it, so
    /// only players sharing the triggering player's floor are gathered.
    /// </summary>
    [ClientRpc]
    void RpcBattleBegin (string floorGuid, Vector3 position)
    {
        PlayerAvatar ava = GameCamera.Instance.Observer;
        if (!ava)
            return;

        if (ava.IsInBattle)
            return;

        if (ava.currentFloorGuid != floorGuid)
            return;

        // Moves the observer onto the triggering player's position so everyone on that floor
        // starts inside the arena.
        ava.ReqSetPosition(position, true);

        if (useCameraLock)
        {
            GameCamera.Instance.targetTracker.LockPosition(transform.position + (Vector3)cameraLockPosition);
            cameraLocked = true;
        }

        if (UIManager.Instance)
            UIManager.Instance.GetElement<UI_BattleAlert>().AmbushAlert();
    }

    /// <summary>
    /// Starts the battle: listeners are told first, then objects at the power points are switched
    /// off, then confinement is turned on and phase 0 is scheduled.
    /// </summary>
    [Server]
    public void ServerBattleBegin ()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void EnemySpawner::ServerBattleBegin()' called when server was not active");
            return;
        }

        Debug.Log("Battle Begin");

        OnStart?.Invoke();

        // Each power point is probed with a 0.25 radius circle, and anything hit that implements
        // IPower is switched off as if by a lever.
        foreach (Vector2 point in powerPoints)
        {
            RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)transform.position + point, 0.25f, Vector2.zero);
            foreach (RaycastHit2D hit in hits)
            {
                IPower power = hit.transform.GetComponent<IPower>();
                if (power != null)
                {
                    power.SetPowerByLever(false);
                }
            }
        }

        // Assigning through the network property replicates the true value to clients, where
        // Update uses it to confine observers.
        NetworkplayerPrevent = true;
        ServerBeginSpawn(0);
    }
    #endregion

    #region Clear Event
    [Header("Spawn Bonus")]
    public int expBonus;

    public event System.Action OnClear;

    /// <summary>
    /// Ends the battle on the server in a fixed order: state, listeners, confinement off, used
    /// flag, power restored, switches set, reward spawned and quest progress reported.
    /// </summary>
    [Server]
    public void ServerBattleCleared ()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void EnemySpawner::ServerBattleCleared()' called when server was not active");
            return;
        }

        battlePhase = EBattlePhase.End;
        OnClear?.Invoke();

        NetworkplayerPrevent = false;
        // Marks this map element as used, which the shown code sets only once the battle is won.
        NetworkisMapElementUsed = true;

        // Same probe as at battle start with power set back on, so doors closed by the fight
        // reopen.
        foreach (Vector2 point in powerPoints)
        {
            RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)transform.position + point, 0.25f, Vector2.zero);
            foreach (RaycastHit2D hit in hits)
            {
                IPower power = hit.transform.GetComponent<IPower>();
                if (power != null)
                {
                    power.SetPowerByLever(true);
                }
            }
        }

        // Each entry is a switch name with an optional value after a slash; "gateA/false" sets
        // gateA to false, while "gateA" alone sets it to true.
        foreach (string _switch in setSwitchesWhenCleared)
        {
            string[] kv = _switch.Split('/');
            if (kv.Length == 2)
            {
                SwitchManager.SetSwitch(kv[0], bool.Parse(kv[1]));
            }
            else
            {
                SwitchManager.SetSwitch(kv[0], true);
            }
        }

        if (hasReward)
        {
            StartCoroutine(CreateReward(transform.position + (Vector3)rewardOffset));
        }

        if (parent)
        {
            parent.AddQuestObjectiveProgress_BattleZoneClear();
        }
    }
    #endregion

    #region Common
    /// <summary>
    /// Schedules a phase: the state returns to FirstSpawn and spawnWaitTimer is armed, with 0.5
    /// seconds before the first wave and 1.5 seconds before later ones.
    /// </summary>
    [Server]
    private void ServerBeginSpawn (int phase)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void EnemySpawner::ServerBeginSpawn(System.Int32)' called when server was not active");
            return;
        }

        battlePhase = EBattlePhase.FirstSpawn;

        currentSpawnPhase = phase;
        if (phase == 0)
        {
            // Reseeding from RandomID at phase 0 makes the seeded choices (random-box positions,
            // spawn target index, unit IDs) repeat for the same ID.
            spawnSeed = new System.Random(RandomID);
            spawnWaitTimer.time = 0.5f;
        }
        else
        {
            spawnWaitTimer.time = 1.5f;
        }
        // Update advances spawnWaitTimer every frame until it reports expiry and starts
        // SpawnCoroutine.
        spawnWaitTimer.SetTimer(0f);
        
        if (beginSpawnSoundEvent)
            beginSpawnSoundEvent.Play();
    }

    private int currentSpawnPhase = 0;
    /// <summary>
    /// Spawns one phase's entries in list order, waiting each entry's delay before spawning its
    /// units, then sets InBattle so Update begins counting survivors.
    /// </summary>
    IEnumerator SpawnCoroutine (int phase)
    {
        Debug.Log("SPAWN");

        int i = 0;

        // The last phase always uses CLEAR, overriding its own setting, so the battle ends only
        // when all its units are dead.
        if (phase == spawnDatasByPhase.Count - 1)
            clearType = SpawnPhaseClearType.CLEAR;
        else
            clearType = spawnDatasByPhase[phase].clearType;

        // Largest extra scatter around each spawn point.
        float range = 1f;
        foreach (MonsterSpawnData monsterData in spawnDatasByPhase[phase].spawnDatas)
        {
            yield return new WaitForSeconds(monsterData.delayBeforeSpawn);

            AvatarSpawnEntity avatarData = monsterData.spawnEntity;

            for (int n = 0; n < monsterData.count; n++)
            {
                Vector3 position;

                // Random-box entries draw points from the seeded generator inside the box, up to 100
                // tries, until a 0.5 radius circle there touches no blocking collider.
                if (monsterData.isRandomPosition)
                {
                    Vector3 min = new Vector3(Mathf.Min(monsterData.position.x, monsterData.position2.x), Mathf.Min(monsterData.position.y, monsterData.position2.y));
                    Vector3 max = new Vector3(Mathf.Max(monsterData.position.x, monsterData.position2.x), Mathf.Max(monsterData.position.y, monsterData.position2.y));
                    int loopCount = 100;
                    do
                    {
                        position = transform.position + new Vector3(spawnSeed.GetFloat(min.x, max.x), spawnSeed.GetFloat(min.y, max.y));

                    } while (Physics2D.CircleCast(position, 0.5f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask) && --loopCount > 0);
                }
                else
                {
                    position = transform.position + (Vector3)monsterData.position;
                }

                // The scatter uses Unity's shared random generator, not spawnSeed, so exact final
                // positions are not reproduced by the seed.
                Vector3 spawnOffset = Random.insideUnitCircle * range;

                RaycastHit2D hit2D = Physics2D.Raycast(position, spawnOffset, range, CombatManager.BlockCharacterLayerMask);
                Vector3 finalPosition;
                // If the scatter ray meets a wall, the unit is put one unit out from the hit point
                // along its normal rather than inside the wall.
                if (hit2D)
                {
                    finalPosition = hit2D.point + hit2D.normal;
                }
                else
                {
                    finalPosition = position + spawnOffset;
                }

                // The seeded generator chooses which spawn target of the entity to create.
                UnitAvatar unit = avatarData.Spawn(spawnSeed.Next(0, avatarData.spawnTargets.Length), finalPosition, null);
                UnitAI_NewBasic unitAI = unit.GetComponent<UnitAI_NewBasic>();

                // Apperance
                if (avatarData.apperance)
                {
                    AvatarSpawn_Apperance data = DungeonManager.Instance.FindApperanceData(avatarData.apperance.name);
                    if (data)
                    {
                        data.ApperanceInitialize(unitAI);
                        StartCoroutine(data.Appear(unitAI));
                    }
                }

                // The unit is spawned on the network before its stats are adjusted; the
                // adjustments go through the synced properties.
                NetworkServer.Spawn(unit.gameObject);

                unit.monsterType = monsterData.monsterType;
                // Bonus
                unit.NetworkmaxHp = unit.maxHp + unit.maxHp * (additionalHPPercent / 100.0f);

                if (HardModeManager.Instance.IsHardMode)
                {
                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int percent))
                    {
                        unit.AddCustomStat(ECustomStat.AllDamageBonus, percent);
                    }

                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out percent))
                    {
                        // The hard mode HP bonus works on the already raised value, so 120 with 50
                        // percent becomes 180.
                        unit.NetworkmaxHp = unit.maxHp + unit.maxHp * (percent / 100.0f);
                    }

                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out percent))
                    {
                        unit.AddCustomStat(ECustomStat.AttackSpeed, percent);
                        unit.NetworkmoveSpeedMultiplier = unit.moveSpeedMultiplier + percent * 0.01f;
                    }
                }

                // Extra players beyond the first scale HP and damage by database constants; with
                // three connections spawnerAddition is 2, so a constant of 30 adds 60 percent HP.
                if (NetworkServer.connections.Count > 1)
                {
                    int spawnerAddition = NetworkServer.connections.Count - 1;

                    if (unit.monsterType == EMonsterType.Normal)
                    {
                        unit.NetworkmaxHp = unit.maxHp + unit.maxHp * (spawnerAddition * KeywordDatabase.GetConstValue("enemyBonusHpByPlayerNumber") / 100.0f);
                        unit.AddCustomStat(ECustomStat.AllDamageBonus, KeywordDatabase.GetConstValue("enemyBonusDamageByPlayerNumber") * spawnerAddition);
                    }
                    else
                    {
                        unit.NetworkmaxHp = unit.maxHp + unit.maxHp * (spawnerAddition * KeywordDatabase.GetConstValue("minibossBonusHpByPlayerNumber") / 100.0f);
                        unit.AddCustomStat(ECustomStat.AllDamageBonus, KeywordDatabase.GetConstValue("minibossBonusDamageByPlayerNumber") * spawnerAddition);
                    }
                }

                // Healing to full after all HP changes makes every unit start at its final
                // maximum.
                unit.HealPercent(100f, true);
                unit.Networkattack = unit.attack + (int)(unit.attack * (additionalAtkPercent/100f));
                unit.SetRandomID(spawnSeed.Next());
                unit.AddCustomStat(ECustomStat.DamageReduction, additionalDefense);

                // Super Armor
                int superArmorPercent = avatarData.superArmorPercent;
                // Super armor is set to a share of final max HP; 200 HP with 25 percent gives 50.
                unit.TurnOnSuperArmor(unit.MaxHp * superArmorPercent / 100f);

                // Prevent
                Vector2 playerLb = (Vector2)transform.position + playerPreventArea_lb + new Vector2(1.125f, 1.125f);
                Vector2 playerRt = (Vector2)transform.position + playerPreventArea_rt - new Vector2(1.125f, 1.125f);
                unit.TopdownRigidbody.PreventPosition(1, playerLb, playerRt);

                unit.hideCorpseAfterDead = true;

                // Money drop chance comes from the spawn entry, and the spawner's EXP bonus is
                // added to each drop.
                var dropItem = unit.GetComponent<DropItemOnDie>();
                if (dropItem)
                {
                    dropItem.randomDropMoneyPercent = monsterData.moneyDropPercent;
                    dropItem.SetEXPBonus(expBonus);
                }

                if (useCorpseRemover)
                {
                    unit.gameObject.AddComponent<UnitAddon_CorpseRemover>();
                }

                spawned.Add(unit);
            }

            i++;
        }

        battlePhase = EBattlePhase.InBattle;
    }

    /// <summary>
    /// Has to be called before phase 0 begins, because ServerBeginSpawn seeds spawnSeed from
    /// RandomID at that point.
    /// </summary>
    public void SetRandomID (int id)
    {
        RandomID = id;
    }
    #endregion

    #region Import / Export
    /// <summary>
    /// Deterministic generator for spawning, created fresh at the start of phase 0.
    /// </summary>
    System.Random spawnSeed;

    [Header("Server Challengers")]
    private List<PlayerAvatar> challengers = new List<PlayerAvatar>();
    private Timer spawnWaitTimer = new Timer(1.5f);

    [Header("Sound")]
    public StudioEventEmitter beginSpawnSoundEvent;
    public StudioEventEmitter spawnSoundEvent;

    [Header("Reward Treasure Box")]
    public string sephiritePrefabResource = "Sephirite";
    public bool hasReward = true;
    public Vector2 rewardOffset = Vector2.zero;
    public bool useCorpseRemover = false;

    [Header("Close Door Points")]
    public List<Vector2> powerPoints = new List<Vector2>();

    [Header("Close Door Points")]
    public List<string> setSwitchesWhenCleared = new List<string>();

    /// <summary>
    /// Shared result buffer for the non-allocating follower placement casts; only whether any hit
    /// occurred is used.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[20];

    [Header("Parent")]
    public FloorGenerator parent;

    /// <summary>
    /// Reads settings from the enemySpawner child; spawn, reward and its x and y offsets are
    /// required, while areas, powers, switches, camera lock and corpse remover keep their current
    /// values when absent.
    /// </summary>
    public void Import (XElement element)
    {
        XElement child = element.Element("enemySpawner");

        XElement spawns = child.Element("spawn");
        foreach (XElement phase in spawns.Elements())
        {
            // Phases are appended to spawnDatasByPhase in document order, one per child of spawn,
            // and each unit entry joins the phase added last.
            spawnDatasByPhase.Add(new MonsterSpawnPhase());

            foreach (XElement ele in phase.Elements())
            {
                string id = ele.Element("id").Value;
                int cnt = int.Parse(ele.Element("count").Value);
                Vector2 posGap = BratavexUtility.ParseToVector2(ele.Element("position").Value);
                float dlyBfSpawn = 0f;
                // The delayAfterSpawn tag holds the wait before the entry spawns; Export writes
                // the same tag, so the value round-trips.
                XElement dlyNode = ele.Element("delayAfterSpawn");
                if (dlyNode != null)
                {
                    dlyBfSpawn = float.Parse(dlyNode.Value, CultureInfo.InvariantCulture);
                }
                bool isRandomPosition = false;
                Vector2 pos2 = Vector2.zero;
                XElement elementIsRandomPosition = ele.Element("israndomposition");
                if (elementIsRandomPosition != null)
                {
                    // Only the value 1 turns random placement on; any other number leaves a fixed
                    // position.
                    isRandomPosition = int.Parse(elementIsRandomPosition.Value) == 1;
                }
                XElement element2 = ele.Element("position2");
                if (element2 != null)
                {
                    pos2 = BratavexUtility.ParseToVector2(element2.Value);
                }
                EMonsterType monsterType = EMonsterType.Normal;
                XElement element3 = ele.Element("monsterType");
                if (element3 != null)
                {
                    // A missing or non-numeric monsterType leaves the entry as Normal.
                    if (int.TryParse(element3.Value, out var type))
                    {
                        monsterType = (EMonsterType)type;
                    }
                }
                
                MonsterSpawnData newData = new MonsterSpawnData(UnitDatabase.GetSpawnEntity(id), cnt, posGap, dlyBfSpawn, monsterType);
                if (isRandomPosition)
                {
                    newData.SetRandomPosition(pos2);
                }

                spawnDatasByPhase[spawnDatasByPhase.Count - 1].spawnDatas.Add(newData);
            }
        }

        XElement sephirite = child.Element("sephirite");
        if (sephirite != null)
        {
            sephiritePrefabResource = sephirite.Value;
        }

        XElement reward = child.Element("reward");
        XElement element4 = reward.Element("offset");
        rewardOffset.x = float.Parse(element4.Element("x").Value, CultureInfo.InvariantCulture);
        rewardOffset.y = float.Parse(element4.Element("y").Value, CultureInfo.InvariantCulture);

        XElement element5 = child.Element("detectArea_lb");
        if (element5 != null)
        {
            detectArea_lb = BratavexUtility.ParseToVector2(element5.Value);
        }
        XElement element6 = child.Element("detectArea_rt");
        if (element6 != null)
        {
            detectArea_rt = BratavexUtility.ParseToVector2(element6.Value);
        }
        XElement element7 = child.Element("playerPreventArea_lb");
        if (element7 != null)
        {
            NetworkplayerPreventArea_lb = BratavexUtility.ParseToVector2(element7.Value);
        }
        XElement element8 = child.Element("playerPreventArea_rt");
        if (element8 != null)
        {
            NetworkplayerPreventArea_rt = BratavexUtility.ParseToVector2(element8.Value);
        }

        powerPoints.Clear();
        XElement point = child.Element("powers");
        if (point != null)
        {
            foreach (XElement pointNode in point.Elements())
            {
                powerPoints.Add(BratavexUtility.ParseToVector2(pointNode.Value));
            }
        }

        setSwitchesWhenCleared.Clear();
        XElement switchesNode = child.Element("setSwitchesWhenCleared");
        if (switchesNode != null)
        {
            foreach (XElement switchNode in switchesNode.Elements())
            {
                setSwitchesWhenCleared.Add(switchNode.Value);
            }
        }
        
        XElement useCameraLock = child.Element("useCameraLock");
        XElement cameraLockPosition = child.Element("cameraLockPosition");
        // The lock position is read only when useCameraLock is present, matching Export, which
        // writes both or neither.
        if (useCameraLock != null)
        {
            this.useCameraLock = bool.Parse(useCameraLock.Value);

            if (cameraLockPosition != null)
                this.cameraLockPosition = BratavexUtility.ParseToVector2(cameraLockPosition.Value);
        }

        XElement useCorpseRemoverNode = child.Element("useCorpseRemover");
        if (useCorpseRemoverNode != null)
        {
            useCorpseRemover = bool.Parse(useCorpseRemoverNode.Value);
        }
    }

    /// <summary>
    /// Writes the same layout Import reads, with floats in invariant culture, so a spawner can be
    /// saved and reloaded without losing data.
    /// </summary>
    public XElement Export ()
    {
        XElement instance = new XElement("enemySpawner");


        XElement spawnElement = new XElement("spawn");

        foreach (MonsterSpawnPhase phase in spawnDatasByPhase)
        {
            XElement phaseDataElement = new XElement("phase");
            spawnElement.Add(phaseDataElement);
            foreach (MonsterSpawnData data in phase.spawnDatas)
            {
                XElement unitRootElement = new XElement("unitData");

                unitRootElement.Add(new XElement("id", data.spawnEntity.name));
                unitRootElement.Add(new XElement("count", data.count.ToString()));
                unitRootElement.Add(new XElement("position", BratavexUtility.Vector2ToString(data.position)));
                unitRootElement.Add(new XElement("delayAfterSpawn", data.delayBeforeSpawn.ToString(CultureInfo.InvariantCulture)));
                // Random placement is stored as 1 or 0, the form Import compares against.
                unitRootElement.Add(new XElement("israndomposition", ((data.isRandomPosition) ? "1" : "0").ToString()));
                unitRootElement.Add(new XElement("position2", BratavexUtility.Vector2ToString(data.position2)));
                unitRootElement.Add(new XElement("monsterType", (int)data.monsterType));

                phaseDataElement.Add(unitRootElement);
            }
        }

        instance.Add(spawnElement);

        XElement sephiriteElement = new XElement("sephirite", sephiritePrefabResource);
        instance.Add(sephiriteElement);

        XElement rewardRootElement = new XElement("reward");

        XElement offsetElement = new XElement("offset");
        offsetElement.Add(
            new XElement("x", rewardOffset.x.ToString(CultureInfo.InvariantCulture)), 
            new XElement("y", rewardOffset.y.ToString(CultureInfo.InvariantCulture)));

        rewardRootElement.Add(offsetElement);
        instance.Add(rewardRootElement);

        XElement detect_lb = new XElement("detectArea_lb", BratavexUtility.Vector2ToString(detectArea_lb) ?? "");
        instance.Add(detect_lb);

        XElement detect_rt = new XElement("detectArea_rt", BratavexUtility.Vector2ToString(detectArea_rt) ?? "");
        instance.Add(detect_rt);

        XElement player_lb = new XElement("playerPreventArea_lb", BratavexUtility.Vector2ToString(playerPreventArea_lb) ?? "");
        instance.Add(player_lb);

        XElement player_rt = new XElement("playerPreventArea_rt", BratavexUtility.Vector2ToString(playerPreventArea_rt) ?? "");
        instance.Add(player_rt);


        if (powerPoints.Count > 0)
        {
            XElement point = new XElement("powers");
            foreach (Vector2 vector2 in powerPoints)
            {
                point.Add(new XElement("point", BratavexUtility.Vector2ToString(vector2)));
            }
            instance.Add(point);
        }

        if (setSwitchesWhenCleared.Count > 0)
        {
            XElement switchesNode = new XElement("setSwitchesWhenCleared");
            foreach (string _switch in setSwitchesWhenCleared)
            {
                switchesNode.Add(new XElement("switch", _switch));
            }

            instance.Add(switchesNode);
        }
        
        // Camera lock nodes are written only when it is enabled; on import their absence leaves
        // useCameraLock at its current value.
        if (useCameraLock)
        {
            XElement useCameraLock = new XElement("useCameraLock", this.useCameraLock.ToString());
            XElement cameraLockPosition = new XElement("cameraLockPosition", BratavexUtility.Vector2ToString(this.cameraLockPosition));

            instance.Add(useCameraLock);
            instance.Add(cameraLockPosition);
        }

        XElement useCorpseRemoverNode = new XElement("useCorpseRemover", useCorpseRemover.ToString());
        instance.Add(useCorpseRemoverNode);

        return instance;
    }
    #endregion

    /// <summary>
    /// Plays the reward effect, waits half a second, then spawns one reward per connected player,
    /// each seeded from the spawner's and that player's IDs and owned by that player.
    /// </summary>
    IEnumerator CreateReward (Vector3 position)
    {
        SpriteFx.Pool.Spawn("SephiriteFx", position);
        yield return new WaitForSeconds(0.5f);

        foreach (NetworkConnectionToClient netCon in NetworkServer.connections.Values)
        {
            if (netCon.identity)
            {
                GameObject ava = null;
                if (netCon is NetworkConnectionToClient con)
                {
                    ava = con.identity.gameObject;
                }

                int randomId = 0;
                if (ava)
                {
                    randomId = ava.GetComponent<PlayerAvatar>().RandomID;
                }

                // The prefab is looked up by name for every player; if it cannot be found, no
                // rewards are made.
                GameObject prefab = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabResource);
                if (prefab)
                {
                    GameObject obj = Instantiate(prefab, position, Quaternion.identity);
                    // With spawner ID 7 and player ID 3 the reward is initialised with 10, so each
                    // player's box gets its own seed.
                    obj.GetComponent<Sephirite>().Initialize(RandomID + randomId);
                    // Passing the player's object gives that player's connection ownership of its
                    // reward.
                    NetworkServer.Spawn(obj, ava);
                }
            }
        }
    }

    /// <summary>
    /// Stage bonuses applied to every spawned unit; they stay zero unless OnStartServer finds the
    /// parent's stage.
    /// </summary>
    public int additionalDefense;
    public float additionalAtkPercent;
    public float additionalHPPercent;
    /// <summary>
    /// On server start, copies HP, attack and defense bonuses from the parent floor's stage asset,
    /// with defense also adding the hard mode amount for that stage; any exception is logged and
    /// the bonuses keep their previous values.
    /// </summary>
    public override void OnStartServer ()
    {
        base.OnStartServer();

        if (parent)
        {
            try
            {
                Debug.Log($"Try to Sync Boss Spawner's stats");
                Debug.Log(parent);

                if (parent.DataOnServer != null)
                {
                    Debug.Log(parent.DataOnServer);
                    StageEntity stageAsset = DungeonManager.Instance.FindStage(parent.DataOnServer.stageName);

                    if (stageAsset)
                    {
                        Debug.Log($"<color=green>Stage Found. Sync Boss Spawner's statswith {stageAsset.name}, (HPAdd:{stageAsset.additionalHP}%, ATKAdd:{stageAsset.additionalATK}%, DEFAdd:{stageAsset.additionalDEF})</color>");

                        additionalHPPercent = stageAsset.additionalHP;
                        additionalAtkPercent = stageAsset.additionalATK;
                        additionalDefense = stageAsset.additionalDEF + DungeonManager.Instance.GetHardModeDefense(stageAsset.name);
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
    }
}
