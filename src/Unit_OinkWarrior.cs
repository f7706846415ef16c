/*
 * Drives a melee unit through a combo of swings described by fireDatas, with attackPhase stepping
 * from Ready to Fire, then EndOfAttack, then None, and back to Ready. StartAttack opens the combo.
 * BeginFireAnimation, EndFireAnimation, StartAttackDelay and EndAttackDelay must then be called in
 * that order, since each acts only in the phase it expects. EndAttackAnimation finishes the combo.
 * The server spawns each swing and tells clients through RPCs to show a warning area, which Update
 * keeps aimed at the current look position until the warning despawns.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class Unit_OinkWarrior : UnitAvatar
{
    public bool IsAttacking { get; private set; }

    /// <summary>
    /// Set by the client RPC and read by the MOVE and IDLE to ATTACK transitions.
    /// </summary>
    private Trigger attackAnimationTrigger = new();
    /// <summary>
    /// Passed as the hit list of each swing and cleared on the server before each new one.
    /// </summary>
    private List<CombatBehaviour> hit = new();

    [Header("공격 경고")] 
    public float attackWarningTime = 0.5f;
    
    [Header("Oink Soldier")] 
    public WeaponShoulder shoulder;
    public Transform      attackPoint;

    [Header("Attack Data")]
    public NewWeaponFireData[] fireDatas;

    /// <summary>
    /// Index into fireDatas of the next swing. It rises after each swing starts and is reset to 0
    /// by StartAttack and CancelCurrentAction.
    /// </summary>
    private int              attackCounter                 = 0;
    private ProjectileBase   currentSwing;
    /// <summary>
    /// The shown warning and the fire data it was sized from. Both are dropped together once the
    /// warning despawns.
    /// </summary>
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;
    private NewWeaponFireData attackWarningConnection;
    /// <summary>
    /// Set to a 3-unit vector toward the target when aiming, and kept until the next aim.
    /// </summary>
    private Vector3          attackDir                     = Vector3.zero;

    protected override void Update()
    {
        base.Update();

        if (attackWarningObject && attackWarningConnection)
        {
            if (attackWarningObject.IsSpawned)
            {
                // The warning is resized every frame. Its width is the projectile width, and its
                // length is the dash distance plus half the projectile length. A dash of 2 with
                // projectile size (1, 2) gives 1 by 3.
                Vector2 lineSize = new(0, attackWarningConnection.CalculateAttackDashDistance());
                Vector3 lookDir = ((Vector3)(CurrentLookingPosition) - transform.position).normalized;
                var angle = BratavexUtility.GetAngleFromVector(lookDir);
                var attackAreaSize = attackWarningConnection.GetProjectileSize(angle);
                lineSize.x += attackAreaSize.x;
                lineSize.y += attackAreaSize.y * 0.5f;
                attackWarningObject.transform.position = attackPoint.position;
                attackWarningObject.SetMatrix(lineSize, angle);
            }
            else
            {
                // The warning despawned on its own, so both references are cleared and Update
                // stops touching it.
                attackWarningObject = null;
                attackWarningConnection = null;
            }
        }

        if (shoulder)
        {
            float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        foreach (var item in fireDatas)
        {
            if (attackPoint)
            {
                item.DrawGizmos(attackPoint.position);
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();
        list.Add(new("IDLE", "MOVE", new(() => IsAvailableMoveByInput)));
        list.Add(new("MOVE", "IDLE", new(() => !IsAvailableMoveByInput)));
        // Both IDLE and MOVE enter ATTACK when the trigger fires, and ATTACK then always leads
        // back to IDLE.
        list.Add(new("MOVE", "ATTACK", new(attackAnimationTrigger.IsTriggered)));
        list.Add(new("IDLE", "ATTACK", new(attackAnimationTrigger.IsTriggered)));
        list.Add(new("ATTACK", "IDLE", new(() => true), true));

        return list;
    }
    
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        attackCounter = 0;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // Closes the fire and attack phases locally, then removes any warning still shown.
        EndFireAnimation();
        EndAttackAnimation();
        if (attackWarningObject)
        {
            if(attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }
            attackWarningObject = null;    
        }
    }

    public void StartAttack()
    {
        // Ignored while a combo is already running.
        if (IsAttacking == false)
        {
            IsAttacking = true;
            attackPhase = EMonsterAttackPhase.Ready;
            CanMove = false;
            attackCounter = 0;
            steeringSpeed = 0;
            attackDir = CurrentLookingPosition - (Vector2) transform.position;
            // Scaled to 3 units, so the target point of the first swing lies 3 units from the
            // attack point toward the target.
            attackDir = attackDir.normalized * 3;
            
            if (isServer)
            {
                // Only the server sends the RPC, starting the warning for swing 0 on every client.
                RpcSetAttackAnimationTrigger(attackCounter, attackDir);
            }
        }
    }

    [ClientRpc]
    void RpcSetAttackAnimationTrigger(int attackIdx, Vector2 attackDir)
    {
        attackAnimationTrigger.SetValue(true);
        var fireData = fireDatas.SafeRandomAccess(attackIdx);
        // The warning here lasts a fixed 0.5 seconds.
        CreateBasicAttackWarning(fireData, attackDir, 0.5f);
    }

    public void EndAttackAnimation()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1;
        }
    }

    public void BeginFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;
            if (isServer)
            {
                hit.Clear();
                var fireData = fireDatas.SafeRandomAccess(attackCounter);
                fireData.CreateAttack(EDamageFromType.DirectAttack,
                    RequestStandardDamage(), 
                    "BasicAttack",
                    false, 
                    this, 
                    attackPoint.position, 
                    attackPoint.position + attackDir, 
                    onSpawned: (idx, obj) => { currentSwing = obj;}, 
                    hitList: hit
                    );
            }
            // Runs on clients as well as the server, so both keep the same combo index.
            attackCounter++;
        }
    }
    
    public void EndFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Fire)
        {
            attackPhase = EMonsterAttackPhase.EndOfAttack;
            if (isServer)
            {
                if (currentSwing)
                {
                    // Destroys the swing spawned in BeginFireAnimation once the fire window ends.
                    currentSwing.DestroySelf();
                    currentSwing = null;
                }
            }
        }
    }
    
    public void StartAttackDelay()
    {
        if (attackPhase == EMonsterAttackPhase.EndOfAttack)
        {
            steeringSpeed = 1;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                // Sends the counter after it has already risen, so clients show the warning for
                // the next swing in the combo.
                RpcStartAttackDelay(attackCounter , attackDir);
            }
        }
    }

    [ClientRpc]
    void RpcStartAttackDelay(int attackIdx, Vector2 attackDir)
    {
        CreateBasicAttackWarning(fireDatas[attackIdx], attackDir, 0.5f);
    }
    
    public void EndAttackDelay()
    {
        if (attackPhase == EMonsterAttackPhase.None)
        {
            // Freezes steering, re-aims a 3-unit vector at the current look target and returns to
            // Ready so BeginFireAnimation can start the next swing.
            steeringSpeed = 0;
            attackPhase = EMonsterAttackPhase.Ready;
            attackDir = CurrentLookingPosition - (Vector2) transform.position;
            attackDir = attackDir.normalized * 3;
        }
    }

    private void CreateBasicAttackWarning(NewWeaponFireData fireData, Vector2 attackDir, float time)
    {
        // Any earlier warning is removed first, so at most one is shown.
        if (attackWarningObject)
        {
            if(attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }
            attackWarningObject = null;    
        }

        // Stored even when no warning is drawn, but Update uses it only while a warning object
        // exists.
        attackWarningConnection = fireData;
        
        // Warnings are drawn when there is no CombatManager, or when it allows warnings for this
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector2 lineSize = new(0, attackWarningConnection.CalculateAttackDashDistance());
            var angle = BratavexUtility.GetAngleFromVector(attackDir);
            var attackAreaSize = attackWarningConnection.GetProjectileSize(angle);

            lineSize.x += attackAreaSize.x;
            lineSize.y += attackAreaSize.y * 0.5f;
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, lineSize, angle,
                time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
}
