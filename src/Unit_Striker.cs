/*
 * Runs a charging enemy. StartAttack locks movement and steering, stores a dash direction and
 * raises the trigger that moves the animation to ATTACK. BeginRunAnimation then creates the hit
 * along live Input or that stored direction, EndRunAnimation marks the end of the run, and
 * EndAttackAnimation gives control back. IsAttacking and attackPhase guard each step, so calling a
 * step out of turn does nothing.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit_Striker : UnitAvatar
{
    public bool IsAttacking { get; private set; }
	/// <summary>
	/// Raised by StartAttack and read by both the IDLE and MOVE transitions into ATTACK.
	/// </summary>
	private Trigger attackAnimationTrigger = new Trigger();
	private Trigger reboundAnimationTrigger = new Trigger();
	public NewWeaponFireData fireData;
	public float runSpeed = 6;
	Timer runningIntervalTimer = new Timer(0.1f);
	private Vector3 attackDir;
	public Action<UnitAvatar> OnAttackTarget { get; set; }
	protected override void Update()
	{
		base.Update();
		if (attackPhase == EMonsterAttackPhase.Fire && runningIntervalTimer.Update(Time.deltaTime))
        {
			var dir = Input;
			if (dir.magnitude < 0.2f) dir = attackDir;
		}
	}
	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();

		if (fireData)
			fireData.DrawGizmos(this.transform.position);
	}
	#region Animations

	public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var list = base.SetAnimationTransition();

		list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput), false));
		list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false));
        list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

		return list;
	}
	#endregion

	#region Hit Feedback
	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);

		// A hit cancels any attack in progress and clears the rebound trigger.
		EndAttackAnimation();
		reboundAnimationTrigger.SetValue(false);
	}

	#endregion
	#region ?
	public void StartAttack()
    {
		if (!IsAttacking)
		{
            IsAttacking = true;
            attackPhase = EMonsterAttackPhase.Ready;
            attackAnimationTrigger.SetValue(true);

            CanMove = false;
            steeringSpeed = 0;
            // Scaled to length 3 so it can serve as a fallback aim point three units ahead.
            attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3;
        }
    }
    public void EndAttackAnimation()
    {
		// Guarded so a hit while not attacking leaves the movement settings untouched.
		if (IsAttacking)
		{
            CanMove = true;
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            steeringSpeed = 1;
			
		}
    }

	public void BeginRunAnimation()
    {
		// Proceeds only while the phase is Ready (set by StartAttack), so the hit is created once per run.
		if (attackPhase == EMonsterAttackPhase.Ready)
		{
			attackPhase = EMonsterAttackPhase.Fire;
			runningIntervalTimer.SetTimer(999);
			var dir = Input;
			// Input below 0.2 counts as no steering and falls back to the stored direction; for
			// example, an input of (0.1, 0) is replaced.
			if (dir.magnitude < 0.2f) dir = attackDir;
			// Aims at the position plus dir, with the hit placed at half the body height.
			fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this
				, transform.position, transform.position + (Vector3)dir, TopdownActor.size.y * 0.5f);
		}
	}

	public void EndRunAnimation()
	{
		if (attackPhase == EMonsterAttackPhase.Fire)
		{
			attackPhase = EMonsterAttackPhase.EndOfAttack;
		}
	}
	#endregion

	private void Rebound(Vector2 direction)
	{
		// Acts only during the run: it pushes back with force 5 along the direction, launches
		// upward at 10, then ends the run.
		if (attackPhase != EMonsterAttackPhase.Fire)
			return;
		TopdownRigidbody.SetExternalForce(direction.normalized * 5);
		TopdownRigidbody.SetGravityVelocity(10);
		reboundAnimationTrigger.SetValue(true);

		ResetAttackDash();
		EndRunAnimation();
	}
	
}
