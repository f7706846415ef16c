/*
 * Runs a spinning tongue attack. On the server, StartAttack slows and roots the unit, then clients
 * set the ATTACK trigger and show a windmill warning that follows the unit. StartAttakMove lets
 * the unit move and adds 999 stagger resist. While moving, Update runs attackTimer; when it
 * elapses, the bonus is removed and isAttackEnd moves the state machine from ATTACK_MOVE to
 * ATTACK_END and then IDLE. CreateAttack spawns spin effects on every instance, but deals damage
 * only on the server. EndAttackAnimation restores speed and clears the attack flags.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_FanaticTongueDemon : UnitAvatar
{
    [Header("TongueDemon")]
    public NewWeaponFireData fireData;

    public Vector2 attackCollisionCheckSize = new Vector2(6, 4);
    public float attackWarningTime = 2.0f;

    public Timer attackTimer = new Timer(5.0f);

    [Header("Fx")]
    public GameObject attackFxPrefab;
    public float attackMoveSpeedMultipler = 0.5f;

    private Trigger attackTrigger = new Trigger();
    private Trigger attackEndTrigger = new Trigger();

    private int fxIdx = 0;
    private UI_AOEWarning_MeleeAttackLine_Windmill curWarningObject;
    private bool isAttackEnd;

    public bool IsAttacking
    {
        get;
        private set;
    }

    public bool IsTurnOnAttackMove
    {
        get;
        private set;
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> toReturn = base.SetAnimationTransition();

        toReturn.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            return IsAvailableMoveByInput;
        }), false));
        toReturn.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));
        toReturn.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return attackTrigger.IsTriggered();
        }), false));
        toReturn.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return attackTrigger.IsTriggered();
        }), false));
        toReturn.Add(new FSMTransitionMetadata("ATTACK", "ATTACK_MOVE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));
        toReturn.Add(new FSMTransitionMetadata("ATTACK_MOVE", "ATTACK_END", new FSMTransitionCriteria(() =>
        {
            return isAttackEnd;
        }), false));
        toReturn.Add(new FSMTransitionMetadata("ATTACK_MOVE", "DEADAIRBORNE", new FSMTransitionCriteria(() => IsDead)));
        toReturn.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));

        return toReturn;
    }

    protected override void Update()
    {
        base.Update();

        if (curWarningObject)
        {
            if (!curWarningObject.IsSpawned)
            {
                curWarningObject = null;
            }
            else
            {
                curWarningObject.transform.position = transform.position;
            }
        }

        // The condition matches the one in CancelCurrentAction and is cleared by setting
        // isAttackEnd, so the 999 added in StartAttakMove is removed exactly once.
        if (IsAttacking && IsTurnOnAttackMove && !isAttackEnd)
        {
            if(attackTimer.Update(Time.deltaTime))
            {
                isAttackEnd = true;
                staggerResist -= 999;
            }
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        if (curWarningObject)
        {
            curWarningObject.Despawn();
            curWarningObject = null;
        }

        attackTrigger.SetValue(false);
        attackEndTrigger.SetValue(false);
        // Restarts the attack-move countdown so the next attack gets the full attackTimer
        // duration.
        attackTimer.Ratio = 0.0f;

        if (IsAttacking && IsTurnOnAttackMove && !isAttackEnd)
        {
            staggerResist -= 999;
        }

        EndAttackAnimation();
    }

    public void StartAttack()
    {
        if (!isServer)
            return;

        if (IsAttacking)
            return;

        IsAttacking = true;
        IsTurnOnAttackMove = false;

        isAttackEnd = false;
        // The slowdown is undone by adding the same amount back in EndAttackAnimation.
        NetworkmoveSpeedMultiplier = moveSpeedMultiplier - attackMoveSpeedMultipler;
        RpcStartAttack();
        CanMove = false;
    }

    [ClientRpc]
    public void RpcStartAttack()
    {
        fxIdx = 0;

        attackTrigger.SetValue(true);

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            if (fireData != null)
            {
                curWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, fireData.GetProjectileSize(0), 0.0f, attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
            }
        }
    }

    public void StartAttakMove()
    {
        if (!isServer)
        {
            return;
        }

        IsTurnOnAttackMove = true;
        CanMove = true;
        staggerResist += 999;
    }

    public void EndAttackAnimation()
    {
        if (!isServer)
        {
            return;
        }

        if (IsAttacking)
        {
            // Movement is restored here only if StartAttakMove never ran, because that method
            // already sets CanMove.
            if (!IsTurnOnAttackMove)
            {
                CanMove = true;
            }

            NetworkmoveSpeedMultiplier = moveSpeedMultiplier + attackMoveSpeedMultipler;
            IsAttacking = false;
            IsTurnOnAttackMove = false;
            isAttackEnd = false;
        }
    }

    /// <summary>
    /// Offsets are given in sixteenths of a unit; negative scale values mirror the effect on that
    /// axis.
    /// </summary>
    public void CreateAttack()
    {
        Vector3 offset = Vector3.zero;
        Vector3 scale = Vector3.one;

        switch (fxIdx)
        {
            case 0:
                {
                    offset.x = (10.0f / 16);
                    offset.y = (13.0f / 16);
                    break;
                }
            case 1:
                {
                    offset.x = -(7.0f / 16);
                    offset.y = (25.0f / 16);
                    scale.x = -1;
                    break;
                }
            case 2:
                {
                    offset.x = (8.0f / 16);
                    offset.y = (25.0f / 16);
                    scale.y = -1;
                    break;
                }
            case 3:
                {
                    offset.x = -(5.0f / 16);
                    offset.y = (25.0f / 16);
                    scale.x = -1;
                    scale.y = -1;
                    break;
                }
            case 4:
                {
                    offset.x = (8.0f / 16);
                    offset.y = (25.0f / 16);
                    break;
                }
            case 5:
                {
                    offset.x = -(1.0f / 16);
                    offset.y = (9.0f / 16);
                    scale.x = -1;
                    break;
                }
            case 6:
                {
                    offset.x = (2.0f / 16);
                    offset.y = (28.0f / 16);
                    scale.y = -1;
                    break;
                }
            case 7:
                {
                    offset.x = (1.0f / 16);
                    offset.y = (17.22f / 16);
                    scale.x = -1;
                    scale.y = -1;
                    break;
                }
        }

        SpriteFx fx = SpriteFx.Pool.Spawn(attackFxPrefab, this.transform.position + offset);
        fx.SetScale(scale);
        fx.SetParent(transform);

        fxIdx++;
        // fxIdx cycles 0 to 6. Damage is dealt when the new index is even, so calls made at 1, 3,
        // 5 and 6 hit: 4 hits for every 7 effects.
        fxIdx %= 7;

        if (isServer)
        {
            if (fxIdx % 2 == 0)
            {
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, transform.position);
            }
        }
    }
}
