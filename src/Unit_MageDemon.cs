/*
 * Drives a server-authoritative monster that fires a telegraphed line attack and blinks to a new
 * spot. Server-only entry points (StartAttack, Blink and the FireAnimation and EndAttackAnimation
 * animation events) change state and then call ClientRpcs. Those ClientRpcs set the animation
 * trigger, spawn the warning line and play blink effects and sounds on every client. A blink hides
 * the body and shadow and makes the unit invulnerable. Once blinkTimer elapses, the server's
 * Update reveals it at the target and sends the trail effect.
 */
using FMODUnity;
using Mirror;
using Mirror.RemoteCalls;
using System.Collections.Generic;
using UnityEngine;

public class Unit_MageDemon : UnitAvatar
{
    [Header("Attack")]
    public NewWeaponFireData fireData;
    public bool IsAttacking { get; private set; }

    [Header("Blink")]
    public GameObject blinkFxPrefab;
    public StudioEventEmitter blinkBeginSoundEvent;
    public StudioEventEmitter blinkEndSoundEvent;

    private UI_AOEWarning_RangeAttackLine warningInstance;
    public bool IsBlinking { get; private set; }


    /// <summary>
    /// Set by RpcAttack on each client and read by the MOVE and IDLE to ATTACK transitions, so the
    /// attack animation starts locally everywhere.
    /// </summary>
    private Trigger attackAnimationTrigger = new Trigger();



    /// <summary>
    /// Reset to zero in Blink and polled only by the server's Update while IsBlinking is true.
    /// </summary>
    private Timer blinkTimer = new Timer(0.3f);
    private Vector3 blinkTargetPosition = Vector3.zero;
    private Timer blinkTailFxTimer = new Timer(1f);

    [Header("공격 경고 시간")]
    public float attackWarningTime = 0.5f;

    protected override void Update()
    {
        base.Update();

        // Runs on every client, so each copy of the warning follows the current look direction; a
        // warning that is no longer spawned is dropped and not touched again.
        if (warningInstance)
        {
            if (warningInstance.IsSpawned)
            {
                // 경고 표시의 회전.
                Vector3 dirAttack = ((Vector3)CurrentLookingPosition - transform.position);
                warningInstance.SetFromTo(transform.position, transform.position + dirAttack.normalized * 2f);
            }
            else
                warningInstance = null;
        }

        // Blink timing is decided only on the server.
        if (isServer == false)
            return;


        if (IsBlinking)
        {
            if (blinkTimer.Update(Time.deltaTime))
            {
                IsBlinking = false;
                TopdownActor.bodyRenderer.enabled = true;
                TopdownActor.Shadow.SpriteRenderer.enabled = true;

                // Captured before SetPosition so the Rpc can draw the trail from the old spot to
                // the new one.
                Vector3 prevPos = transform.position;

                // Invulnerability lasts exactly as long as the unit is hidden.
                StopInvulnerable();
                SetPosition(blinkTargetPosition, false);
                RpcCreateFxAndSound(prevPos);
            }

        }
    }


    [ClientRpc]
    public void RpcCreateFxAndSound(Vector3 prevPos)
    {
        TopdownActor.bodyRenderer.enabled = true;
        TopdownActor.Shadow.SpriteRenderer.enabled = true;
        if (blinkEndSoundEvent)
            blinkEndSoundEvent.Play();
        SpriteFx.Pool.Spawn(blinkFxPrefab, transform.position).SetBodyYPos(TopdownActor.CenterYPos);
        // About 0.8 silhouettes per unit of distance, truncated: a 5-unit blink spawns 4, at Lerp
        // fractions 0, 0.25, 0.5 and 0.75 from the new position back toward the old. Under 1.25
        // units the count is 0 and the loop never runs, so i / count is never evaluated.
        int count = (int)(Vector3.Distance(prevPos, transform.position) * 0.8f);
        for (int i = 0; i < count; i++)
        {
            SilhouetteFx.Pool.Spawn(Vector3.Lerp(transform.position, prevPos, (float)i / count)).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
        }
    }


    // State machine methods
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition(); // List<> 대신 var 사용
        list.Add(new FSMTransitionMetadata(
            $"IDLE", $"MOVE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput),
            false));
        list.Add(new FSMTransitionMetadata(
            $"MOVE", $"IDLE",
            new FSMTransitionCriteria(() => !IsAvailableMoveByInput),
            false));

        list.Add(new FSMTransitionMetadata(
            $"MOVE", $"ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered),
            false));
        list.Add(new FSMTransitionMetadata(
            $"IDLE", $"ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered),
            false));
        // The criterion is always true, and this is the only transition given true as its last
        // argument.
        list.Add(new FSMTransitionMetadata(
            $"ATTACK", $"IDLE",
            new FSMTransitionCriteria(() => true),
            true));

        return list;
    }

    public override void CancelCurrentAction()
    {
        // Runs first so the server restores IsAttacking, CanMove and attackPhase before the base
        // cancel.
        EndAttackAnimation();

        base.CancelCurrentAction();

        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
    }

    public void StartAttack()
    {
        if (isServer == false)
            return;

        // Repeated calls during an attack are ignored until EndAttackAnimation clears IsAttacking.
        if (IsAttacking == false)
        {
            Stop();

            IsAttacking = true;
            CanMove = false;
            attackPhase = EMonsterAttackPhase.Ready;
            RpcAttack();
        }
    }

    [ClientRpc]
    public void RpcAttack()
    {
        attackAnimationTrigger.SetValue(true);

        // Removes any leftover warning so each unit has at most one.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        // AOE 표시
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector3 dirAttack = ((Vector3)CurrentLookingPosition - transform.position);
            // The line is 2 units long along the look direction and lasts attackWarningTime.
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + dirAttack.normalized * 2f,
                AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }

    public void Blink(Vector3 position)
    {
        if (isServer == false)
            return;

        // A second blink before the first one lands is ignored, and the first target is kept.
        if (IsBlinking)
            return;

        IsBlinking = true;

        blinkTimer.SetTimer(0f);
        blinkTargetPosition = position;
        StartInvulnerable();
        TopdownActor.bodyRenderer.enabled = false;
        TopdownActor.Shadow.SpriteRenderer.enabled = false;

        RpcCreateBlinkBeginFxAndSound();
    }

    [ClientRpc]
    public void RpcCreateBlinkBeginFxAndSound()
    {
        TopdownActor.bodyRenderer.enabled = false;
        TopdownActor.Shadow.SpriteRenderer.enabled = false;
        SpriteFx.Pool.Spawn(blinkFxPrefab, transform.position).SetBodyYPos(TopdownActor.CenterYPos);
        if (blinkBeginSoundEvent)
            blinkBeginSoundEvent.Play();
    }

    // animation event
    public void EndAttackAnimation()
    {
        if (isServer == false)
            return;

        if (IsAttacking)
        {
            CanMove = true;
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if (isServer == false)
            return;

        // If the attack was cancelled first, a later fire event creates nothing.
        if (IsAttacking)
        {
            List<CombatBehaviour> burnSideEffect = new List<CombatBehaviour>();
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0.25f,
                null, burnSideEffect);

            attackPhase = EMonsterAttackPhase.EndOfAttack;
        }
    }
}
