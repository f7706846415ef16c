/*
 * Drives a boss's shadow clone. On the server it slides from its spawn position toward targetPos,
 * then waits for attack commands. Each server command stores the attacking parent, plus a target
 * or aim point, on the server side, then sends a ClientRpc that sets a Trigger; the animator FSM
 * reads that Trigger to leave IDLE. Animation callbacks spawn bullets only on the server, while
 * sounds and warnings play on every instance. Clients also leave a half-transparent black
 * afterimage of the current sprite each time silhouetteTimer elapses.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class PantherRogueKingShadow : NetworkBehaviour
{
    /// <summary>
    /// Synced to clients so the warning Rpc can ask CombatManager whether attack warnings are
    /// visible for this owner.
    /// </summary>
    [SyncVar]
    public Unit_PantherRogueKing owner;
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position + new Vector3(0.0f, 0.5f), 0.75f);
    }

    /// <summary>
    /// Client-side afterimage interval; Update spawns one silhouette each time this timer's Update
    /// returns true.
    /// </summary>
    public Timer silhouetteTimer = new Timer(0.02f);
    
    RaycastHit2D[] hits = new RaycastHit2D[10];

    /// <summary>
    /// The same list instance is handed to all five bullets of a random-dagger burst. It is cleared
    /// when the next burst is ordered, so one burst never starts with entries left by the previous
    /// one.
    /// </summary>
    private List<CombatBehaviour> sharedCB = new List<CombatBehaviour>();

    /// <summary>Overrides the default method, initializing all states and defining the transition strategy in FSM format.</summary>
    void Start()
    {
        // Each attack gets an edge from IDLE gated by its Trigger, and an always-true edge back to
        // IDLE. The Triggers are set only by the Rpcs below, so states change only after a server
        // command reaches the client.
        List<FSMTransitionMetadata> fsmTransitionMetadatas = new List<FSMTransitionMetadata>();
        
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("IDLE","THROW_DAGGER", new FSMTransitionCriteria(throwDaggerTriggerClientside.IsTriggered)));
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("THROW_DAGGER","IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("IDLE","DAGGER_SPREAD", new FSMTransitionCriteria(daggerSpreadTriggerClientside.IsTriggered)));
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("DAGGER_SPREAD","IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("IDLE","MELEE_ATTACK", new FSMTransitionCriteria(meleeAttackTriggerClientside.IsTriggered)));
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("MELEE_ATTACK","IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("IDLE","RANDOM_DAGGER", new FSMTransitionCriteria(randomDaggerTriggerClientside.IsTriggered)));
        fsmTransitionMetadatas.Add(new FSMTransitionMetadata("RANDOM_DAGGER","IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        animator.SetTransition(fsmTransitionMetadatas);
    }

    /// <summary>
    /// 0 while sliding into place; it becomes 1 when the slide completes, and from then on Update
    /// no longer moves the shadow.
    /// </summary>
    public int shadowPhase = 0;
    
    void Update()
    {
        if (isServer)
        {
            if (shadowPhase == 0)
            {
                // Time advances at three times real speed, so the slide takes about a third of a
                // second. For example, at 60 fps each frame adds 0.05. The value is clamped to 1
                // so the slide ends exactly on targetPos. Slerp, unlike Lerp, rotates and rescales
                // the vectors around the world origin, so the path curves.
                time += Time.deltaTime * 3.0f;
                
                if (time > 1.0f)
                {
                    time = 1.0f;
                    
                    shadowPhase = 1;
                }

                this.transform.position = Vector3.Slerp(startPos, targetPos, time);
            }
        }
        
        if (isClient)
        {
            if (silhouetteTimer.Update(Time.deltaTime))
            {
                // The offset jitters x by up to ±0.1 and raises y by 0.001 to 0.101. The copy uses
                // the current sprite, tinted black at half alpha, with the current scale.
                SilhouetteFx.Pool.Spawn(this.transform.position + new Vector3(Random.Range(-0.1f, 0.1f), 0.001f + Random.Range(0.0f, 0.1f))).SetSprite(spriteRenderer.sprite, new Color(0.0f, 0.0f, 0.0f, 0.5f), transform.localScale, 0.8f);
            }
        }
    }
    
    public Vector3 startPos;
    public Vector3 targetPos;
    
    float time = 0.0f;

    public Animator2D_Basic animator;
    public SpriteRenderer spriteRenderer;

    #region START
    public override void OnStartServer()
    {
        base.OnStartServer();

        // Captured once on the server as the slide origin; targetPos needs to be set before the
        // first server Update.
        startPos = transform.position;
    }
    #endregion
    
    #region Throw Dagger
    [Header("Throw Dagger")]
    public GameObject daggerBulletPrefab;
    UnitAvatar throwDaggerParentServerside;
    UnitAvatar throwDaggerTargetServerside;
    public Trigger throwDaggerTriggerClientside = new Trigger();
    public EventReference throwDaggerSound;

    [Server]
    public void ThrowDagger(UnitAvatar parent, UnitAvatar target)
    {
        // Stored only on the server; FireDaggerAnimation reads them later, when the throw frame
        // fires.
        throwDaggerParentServerside = parent;
        throwDaggerTargetServerside = target;
        
        RpcThrowDagger();
    }
    
    [ClientRpc]
    private void RpcThrowDagger()
    {
        // Setting the trigger lets the IDLE to THROW_DAGGER edge fire on each client, including a
        // host.
        throwDaggerTriggerClientside.SetValue(true);
    }

    /// <summary>
    /// Runs on every instance from the throw animation. Only the server spawns the bullet, and only
    /// while both parent and target are non-null and not destroyed; every instance plays the sound.
    /// </summary>
    public void FireDaggerAnimation()
    {
        if (isServer)
        {
            if (throwDaggerParentServerside && throwDaggerTargetServerside)
            {
                // The dagger deals two thirds of the parent's standard damage and is aimed at the
                // target's position at throw time.
                Bullet bullet = Bullet.Pool.Spawn(daggerBulletPrefab, this.transform.position, false, EDamageFromType.None, null, throwDaggerParentServerside.RequestStandardDamage() * 0.6666f, 0, 2.0f, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.4f, this.transform.position, throwDaggerTargetServerside.transform.position);
            }
        }
        
        if (throwDaggerSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(throwDaggerSound, this.transform.position);
        }
    }
    #endregion
    
    #region Dagger Spread
    [Header("Dagger Spread")]
    public GameObject daggerSpreadBulletPrefab;
    public Trigger daggerSpreadTriggerClientside = new Trigger();
    public EventReference daggerSpreadThrowSound;
    
    public void DaggerSpread(UnitAvatar parent)
    {
        // Only the parent is stored, because the spread fires in fixed directions.
        throwDaggerParentServerside = parent;
        
        RpcDaggerSpread();
    }
    
    [ClientRpc]
    private void RpcDaggerSpread()
    {
        daggerSpreadTriggerClientside.SetValue(true);
    }

    /// <summary>
    /// Shows four arc warnings rotated 0, 90, 180 and 270 degrees, each lasting one second,
    /// matching the four quadrants fired by DaggerSpreadCoroutine.
    /// </summary>
    public void BeginDaggerSpreadAnimation()
    {
        for (float i = 0.0f; i < 360.0f; i += 90.0f)
        {
            var warning = UIManager.Pool.Spawn<UI_AOEWarning_PantherArc>(transform.position);
            warning.transform.eulerAngles = new Vector3(0.0f, 0.0f, i);
            warning.SetTime(1.0f);
            warning.SetColor(AOEWarningFactory.HostileWarningColor);
        }
    }
    
    public void FireDaggerSpreadAnimation()
    {
        if (isServer)
        {
            StartCoroutine(DaggerSpreadCoroutine());
        }
        
        if (daggerSpreadThrowSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(daggerSpreadThrowSound, this.transform.position);
        }
    }

    /// <summary>
    /// Fires two waves 0.02 s apart. Each wave covers four quadrants (i = 0, 90, 180, 270) with six
    /// offsets each (j = 17.5, 28.5, 39.5, 50.5, 61.5, 72.5). That makes 24 daggers per wave and 48
    /// in total, leaving a 35-degree gap around each axis (for example, 72.5 to 107.5).
    /// </summary>
    private IEnumerator DaggerSpreadCoroutine()
    {
        int speedTier = 0;
        
        while (speedTier < 2)
        {
            for (float i = 0.0f; i < 360.0f; i += 90.0f)
            {
                for (float j = 17.5f; j <= 72.5f; j += 11.0f)
                {
                    Vector2 dir = BratavexUtility.GetVector2FromAngle(i + j) * 3.0f;

                    var b = Bullet.Pool.Spawn(daggerSpreadBulletPrefab, this.transform.position, false, EDamageFromType.None, null, throwDaggerParentServerside.RequestStandardDamage(), 25, 3.0f, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.5f, this.transform.position, (Vector2)this.transform.position + dir);
                    
                    // The first wave gets a speed scale of 0.65; the second gets 1 * 0.35 + 0.65 =
                    // 1.0.
                    b.speedScale = (float)speedTier * 0.35f + 0.65f;
                }
            }

            yield return new WaitForSeconds(0.02f);

            speedTier += 1;
        }
    }
    #endregion

    #region Melee Attack
    [Header("Melee Attack")]
    public bool meleeAttackMove = true;
    public Trigger meleeAttackTriggerClientside = new Trigger();
    public float meleeAttackSpeed = 20.0f;
    public Timer meleeAttackCollisionTimer = new Timer(0.06f);
    
    [Server]
    public void MeleeAttack(UnitAvatar parent, UnityEngine.Vector2 direction)
    {
        throwDaggerParentServerside = parent;
        
        RpcMeleeAttack(direction);
    }
    
    [ClientRpc]
    public void RpcMeleeAttack(Vector2 direction)
    {
        // Stored on every client together with the trigger, before the MELEE_ATTACK state can
        // start.
        meleeAttackDirection = direction;
        meleeAttackTriggerClientside.SetValue(true);
    }

    private Vector2 meleeAttackDirection;
    public void FireMeleeAttackAnimation()
    {
        // The sprite is shown between the strike's fire and end animation events;
        // EndMeleeAttackAnimation hides it again.
        spriteRenderer.enabled = true;

        if (isServer)
        {
            meleeAttackMove = true;
        }
    }

    public void EndMeleeAttackAnimation()
    {
        spriteRenderer.enabled = false;
    }
    #endregion

    #region Random Dagger
    [Header("Random Dagger")]
    public GameObject randomDaggerBulletPrefab;
    public Vector3 randomDaggerTargetPosition;
    public Trigger randomDaggerTriggerClientside = new Trigger();
    public EventReference randomDaggerThrowSound;
    
    [Server]
    public void RandomDagger(UnitAvatar parent, Vector3 targetPosition)
    {
        throwDaggerParentServerside = parent;
        randomDaggerTargetPosition = targetPosition;
        
        // Cleared before the Rpc and before any bullet is spawned, so the new burst starts with an
        // empty shared list.
        sharedCB.Clear();
        
        RpcRandomDagger();
        
        Vector3 dir = targetPosition - transform.position;
        
        // The angle is computed once on the server, from the shadow to the target, so every client
        // draws the same warning lines.
        RpcCreateRandomDaggerWarning_(BratavexUtility.GetAngle(dir));
    }
    
    [ClientRpc]
    private void RpcRandomDagger()
    {
        randomDaggerTriggerClientside.SetValue(true);
    }

    [ClientRpc]
    private void RpcCreateRandomDaggerWarning_(float angle)
    {
        // Drawn when there is no CombatManager, or when it reports warnings visible for owner.
        // Five 15-unit lines at -40, -20, 0, 20 and 40 degrees match the five daggers.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(owner))
        {
            for (float i = -40.0f; i <= 40.0f; i += 20.0f)
            {
                AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + BratavexUtility.GetVector3FromAngle(angle + i) * 15.0f, AOEWarningFactory.HostileWarningColor, 0.25f);
            }
        }
    }
    
    public void FireRandomDaggerAnimation()
    {
        if (isServer)
        {
            // Aims at the position captured when the command was given, so the burst does not
            // follow later target movement.
            float angle = BratavexUtility.GetAngle((Vector2)randomDaggerTargetPosition, (Vector2)transform.position);
        
            for (float i = -40.0f; i <= 40.0f; i += 20)
            {
                Vector2 dir = BratavexUtility.GetVector2FromAngle(angle + i) * 3.0f;

                // Each dagger deals 75% of the parent's standard damage, and all five receive the
                // same sharedCB list.
                Bullet b = Bullet.Pool.Spawn(randomDaggerBulletPrefab, this.transform.position, false, EDamageFromType.None, "", throwDaggerParentServerside.RequestStandardDamage() * 0.75f, 25, 3.0f, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.5f, this.transform.position, (Vector2)this.transform.position + dir, sharedCB);

                // A random speed scale between 0.9 and 1.0 spreads the five daggers slightly along
                // their paths.
                b.speedScale = Random.Range(0.0f, 0.1f) + 0.9f;
            }
        }
        
        if (randomDaggerThrowSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(randomDaggerThrowSound, this.transform.position);
        }
    }
    #endregion
}
