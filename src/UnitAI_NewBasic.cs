using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The AI base of NPC and monster units, beside the unit's UnitAvatar (Avatar). On the server,
/// each frame while the unit lives: it keeps a target, the nearest unit it is hostile to within
/// sightRange (lost past loseSightRange, on death, when it can't be targeted or in peace mode),
/// turns the unit's aim at it and keeps a path toward it, then runs OnAIUpdate_FoundEnemy; with no
/// target it follows its leader (OnAIUpdate_FollowLeader) or idles (OnAIUpdate_PeacefulState,
/// short random walks around where it started). Subclasses decide how to approach and when to attack. An NPC is given its
/// social identity through SetSocialID: its id (socialID), shown name, personality (whom the unit
/// attacks), alignment, role, merchant kind, and its starting money and items.
/// Talk (also what interacting with the unit does) starts its conversation, role, with a listener
/// (CurrentTalkingAvatar): a copy of the graph runs for this unit (Self) until it ends, and the
/// listener's ConversationListenBehaviour holds the local player and the talking panel meanwhile.
/// </summary>
public class UnitAI_NewBasic : NetworkBehaviour, IAvatarStuckModule
{
    /// <summary>What an idle unit does without a target: short random walks, or standing.</summary>
    public enum EPeacefulAIType
    {
        Wander,
        Stand,
    }

    private const float PathCellSize = 0.5f;
    private const int PathSearchLimit = 2000;

    private static readonly List<UnitAI_NewBasic> allAIs = new List<UnitAI_NewBasic>();

    public string socialID;
    public LocalizedString socialName = new LocalizedString();
    public EFactionAlignment alignment;
    public string roleName = "";
    public EProceduralMerchantType merchantType;
    public readonly List<ItemEntity> items = new List<ItemEntity>();
    public LocalizedString aggressiveGreeting;

    [Header("Target")]
    public float sightRange = 12f;
    public float loseSightRange = 18f;
    public EPeacefulAIType peacefulAIType = EPeacefulAIType.Wander;

    /// <summary>Idle walking: a walk starts each time idleMoveTimer fills and lasts idleMovingTimer.</summary>
    public Timer idleMoveTimer = new Timer(3f, true, false, true);
    public Timer idleMovingTimer = new Timer(0.5f);
    public float idleMoveRange = 3f;
    private bool isIdleMoving;
    private Vector3 idleHome;

    private readonly Timer pathTimer = new Timer(0.5f, true, true);
    private readonly List<Vector3> path = new List<Vector3>();
    private readonly Collider2D[] cellHits = new Collider2D[1];
    private int pathIndex;

    public RoleGraph role;

    public UnitAvatar Avatar { get; private set; }
    public UnitAvatar CurrentTalkingAvatar { get; private set; }
    RoleGraph runningRole;
    public TopdownActor TopdownActor => Avatar ? Avatar.TopdownActor : null;
    public UnitAvatar CurrentTarget { get; private set; }

    /// <summary>Whether a path is known and not yet walked to its end.</summary>
    public bool IsPathAvailable => pathIndex < path.Count;
    public Vector3 CurrentPathNode => IsPathAvailable ? path[pathIndex] : transform.position;

    protected virtual void Awake()
    {
        Avatar = GetComponent<UnitAvatar>();
        if (TryGetComponent(out Interactable interactable))
        {
            interactable.OnInteraction += actor => Talk(actor.GetComponent<UnitAvatar>());
        }
        allAIs.Add(this);
    }

    /// <summary>
    /// Talks to listener: the conversation starts unless it runs already, and the listener takes
    /// the part of the listening one. Nothing happens without a role or while the talking panel
    /// is open.
    /// </summary>
    public void Talk(UnitAvatar listener)
    {
        if (!role || runningRole && runningRole.CurrentTalkingPanel)
        {
            return;
        }
        bool starts = !runningRole;
        if (starts)
        {
            runningRole = (RoleGraph)role.Copy();
            runningRole.Self = this;
        }
        CurrentTalkingAvatar = listener;
        runningRole.CurrentTalkingPanel = listener.TryGetComponent(out ConversationListenBehaviour ear) ? ear.Listen(this) : null;
        if (starts)
        {
            StartCoroutine(RunRole());
        }
    }

    IEnumerator RunRole()
    {
        yield return runningRole.Run();
        if (CurrentTalkingAvatar && CurrentTalkingAvatar.TryGetComponent(out ConversationListenBehaviour ear))
        {
            ear.StopListening();
        }
        CurrentTalkingAvatar = null;
        runningRole = null;
    }

    protected virtual void Start()
    {
        idleHome = transform.position;
    }

    protected virtual void OnDestroy()
    {
        allAIs.Remove(this);
    }

    /// <summary>The AI of the NPC whose social id is socialID, or null.</summary>
    public static UnitAI_NewBasic FindByName(string socialID)
    {
        return allAIs.Find(ai => ai && ai.socialID == socialID);
    }

    public void SetSocialID(string socialID, string nameKey, EPersonality personality, EFactionAlignment alignment, string roleName, EProceduralMerchantType merchantType, int money, List<ItemEntity> startingItems)
    {
        this.socialID = socialID;
        socialName = new LocalizedString(nameKey);
        this.alignment = alignment;
        this.roleName = roleName ?? "";
        role = SocialIDDatabase.FindRoleByName(this.roleName) ?? role;
        this.merchantType = merchantType;
        Avatar.attackableTargetSelector = personality;
        Avatar.money = money;
        items.Clear();
        if (startingItems != null)
        {
            items.AddRange(startingItems);
        }
    }

    /// <summary>The line the unit says when it first finds a target.</summary>
    public void SetAggressiveGreeting(LocalizedString greeting)
    {
        aggressiveGreeting = greeting;
    }

    /// <summary>How this unit acts toward target, by their factions and this unit's personality.</summary>
    public ERelationBehaviour GetRelation(UnitAvatar target)
    {
        return RuntimeFactionManager.Instance.GetRelationBehaviour(Avatar.faction, target.faction, Avatar.attackableTargetSelector);
    }

    #region AI update
    protected virtual void Update()
    {
        if (!isServer || !Avatar || Avatar.IsDead)
        {
            return;
        }

        if (CurrentTarget && !IsValidTarget(CurrentTarget, loseSightRange))
        {
            CurrentTarget = null;
            path.Clear();
            Avatar.Stop();
            OnLostTarget();
        }
        if (!CurrentTarget)
        {
            UnitAvatar found = FindTarget();
            if (found)
            {
                CurrentTarget = found;
                isIdleMoving = false;
                Avatar.Stop();
                pathTimer.Ratio = 1f;
                OnFoundTarget(true);
            }
        }

        if (CurrentTarget)
        {
            Avatar.Aim(GetAimPositionOnFoundEnemy());
            if (pathTimer.Update(Time.deltaTime))
            {
                CalculatePath(GetPathDestinationOnFoundEnemy());
            }
            OnAIUpdate_FoundEnemy();
        }
        else if (Avatar.Leader)
        {
            OnAIUpdate_FollowLeader(Avatar.Leader);
        }
        else
        {
            OnAIUpdate_PeacefulState();
        }
    }

    private bool IsValidTarget(UnitAvatar unit, float range)
    {
        return unit && unit != Avatar && !unit.IsDead && unit.canBeTarget > 0
            && !(CombatManager.Instance && CombatManager.Instance.PeaceMode)
            && Vector2.Distance(unit.transform.position, transform.position) <= range
            && GetRelation(unit) == ERelationBehaviour.Hostile;
    }

    /// <summary>The nearest unit this one is hostile to, within sightRange.</summary>
    private UnitAvatar FindTarget()
    {
        UnitAvatar nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (UnitAvatar unit in UnitAvatar.AllUnits)
        {
            if (IsValidTarget(unit, sightRange))
            {
                float distance = Vector2.Distance(unit.transform.position, transform.position);
                if (distance < nearestDistance)
                {
                    nearest = unit;
                    nearestDistance = distance;
                }
            }
        }
        return nearest;
    }

    /// <summary>Runs each frame while the unit has a target; the base does nothing more.</summary>
    protected virtual void OnAIUpdate_FoundEnemy()
    {
    }

    /// <summary>Walks after the leader while farther than 3 units from it.</summary>
    protected virtual void OnAIUpdate_FollowLeader(UnitAvatar leader)
    {
        Vector2 toLeader = leader.transform.position - transform.position;
        if (toLeader.magnitude > 3f)
        {
            Avatar.Move(toLeader);
        }
        else
        {
            Avatar.Stop();
        }
    }

    /// <summary>
    /// A wandering unit walks a short way every few seconds: in a random direction, or back toward
    /// where it started once it is farther than idleMoveRange from there.
    /// </summary>
    protected virtual void OnAIUpdate_PeacefulState()
    {
        if (peacefulAIType != EPeacefulAIType.Wander)
        {
            return;
        }
        if (isIdleMoving)
        {
            if (idleMovingTimer.Update(Time.deltaTime))
            {
                isIdleMoving = false;
                Avatar.Stop();
            }
        }
        else if (idleMoveTimer.Update(Time.deltaTime))
        {
            isIdleMoving = true;
            idleMovingTimer.SetTimer();
            Vector2 toHome = idleHome - transform.position;
            Avatar.Move(toHome.magnitude > idleMoveRange ? toHome : Random.insideUnitCircle.normalized);
        }
    }

    /// <summary>Stops what the AI itself runs when the unit's action is cancelled; the base runs nothing.</summary>
    public virtual void CancelAction()
    {
    }

    protected virtual void OnFoundTarget(bool exMark)
    {
    }

    protected virtual void OnLostTarget()
    {
    }

    protected virtual Vector3 GetPathDestinationOnFoundEnemy()
    {
        return CurrentTarget.transform.position;
    }

    protected virtual Vector3 GetAimPositionOnFoundEnemy()
    {
        return CurrentTarget.transform.position;
    }
    #endregion

    #region Speech
    private UI_SpeechBubble currentSpeechBubble;

    /// <summary>
    /// The unit says the text of key in a bubble over it on every client (with its name unless
    /// showName is off), for time seconds after the text ends, in place of what it said before;
    /// the game's log keeps the line unless writeLog is off.
    /// </summary>
    [Server]
    public void CreateSpeechBubble(string key, bool showName = true, float time = 2.5f, bool writeLog = true, Loc.KeywordValue[] keywords = null)
    {
        RpcCreateSpeechBubble(key, showName, time, writeLog, keywords);
    }

    [ClientRpc]
    private void RpcCreateSpeechBubble(string key, bool showName, float time, bool writeLog, Loc.KeywordValue[] keywords)
    {
        DestroyCurrentSpeechBubble();
        string content = keywords == null ? Loc._(key) : Loc.Convert(Loc._(key), keywords);
        currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(transform.position);
        currentSpeechBubble.Initialize(TopdownActor ? TopdownActor.size.y + 0.5f : 1.5f, showName ? Avatar.Name : "", content, time);
        currentSpeechBubble.speaker = transform;
        if (writeLog && GameLogWriter.Instance)
        {
            GameLogWriter.Instance.WriteLog($"{Avatar.Name} : \"{content}\"");
        }
    }

    /// <summary>Whether the bubble the unit said last still shows.</summary>
    public bool IsSpeaking()
    {
        return currentSpeechBubble != null && currentSpeechBubble.IsSpawned;
    }

    public void DestroyCurrentSpeechBubble()
    {
        if (IsSpeaking())
        {
            currentSpeechBubble.Despawn();
        }
        currentSpeechBubble = null;
    }
    #endregion

    #region Path
    /// <summary>
    /// A path to destination around what blocks characters: straight when nothing is in the way,
    /// else found over a grid of 0.5-unit cells; none when the search finds no way.
    /// </summary>
    public void CalculatePath(Vector3 destination)
    {
        path.Clear();
        pathIndex = 0;
        Vector2 start = transform.position;
        Vector2 toDestination = (Vector2)destination - start;
        if (!Physics2D.Raycast(start, toDestination.normalized, toDestination.magnitude, CombatManager.BlockCharacterLayerMask))
        {
            path.Add(destination);
            return;
        }

        (int x, int y) goal = Cell(destination);
        Dictionary<(int x, int y), (int x, int y)> cameFrom = new Dictionary<(int x, int y), (int x, int y)>();
        Dictionary<(int x, int y), float> cost = new Dictionary<(int x, int y), float> { [Cell(start)] = 0f };
        List<(int x, int y)> open = new List<(int x, int y)> { Cell(start) };
        float Estimate((int x, int y) cell) => cost[cell] + System.MathF.Sqrt((goal.x - cell.x) * (goal.x - cell.x) + (goal.y - cell.y) * (goal.y - cell.y));
        while (open.Count > 0 && cost.Count < PathSearchLimit)
        {
            open.Sort((a, b) => Estimate(a).CompareTo(Estimate(b)));
            (int x, int y) current = open[0];
            open.RemoveAt(0);
            if (current == goal)
            {
                for ((int x, int y) cell = goal; cameFrom.ContainsKey(cell); cell = cameFrom[cell])
                {
                    path.Insert(0, new Vector3(cell.x * PathCellSize, cell.y * PathCellSize));
                }
                path[path.Count - 1] = destination;
                return;
            }
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    (int x, int y) next = (current.x + dx, current.y + dy);
                    float nextCost = cost[current] + System.MathF.Sqrt(dx * dx + dy * dy);
                    if ((dx != 0 || dy != 0) && (!cost.TryGetValue(next, out float known) || nextCost < known)
                        && (next == goal || Physics2D.OverlapCircleNonAlloc(new Vector2(next.x, next.y) * PathCellSize, PathCellSize * 0.5f, cellHits, CombatManager.BlockCharacterLayerMask) == 0))
                    {
                        cost[next] = nextCost;
                        cameFrom[next] = current;
                        open.Add(next);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Goes on to the next node; true when the path has no more nodes.
    /// </summary>
    public bool MoveNextPathNode()
    {
        pathIndex++;
        return !IsPathAvailable;
    }

    private static (int x, int y) Cell(Vector2 position)
    {
        return (Mathf.RoundToInt(position.x / PathCellSize), Mathf.RoundToInt(position.y / PathCellSize));
    }
    #endregion
}
