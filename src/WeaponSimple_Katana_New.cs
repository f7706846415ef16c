/*
 * Drives a katana's attacks on the server: normal swings, dash attacks, a guard toggle, and an
 * MP-costed smash that fires the parry animation trigger. Input overrides only record flags or set
 * animation triggers, and LateUpdate turns those flags into triggers once the owner's current
 * swing has ended. A smash request is accepted during a swing or inside a ready window opened and
 * closed by server messages. MP is checked when the smash is requested and again before it is
 * triggered, and it is spent when the special attack animation starts.
 */
using Mirror;
using UnityEngine;

public class WeaponSimple_Katana_New : WeaponSimple_Katana
{
  /// <summary>
  /// Set by the attack button and cleared on release or cancel; while set, LateUpdate keeps
  /// restarting the attack so holding the button chains swings.
  /// </summary>
  private bool isAttackButtonDown;
  [Header(header:"Smash Ready")]
  private bool smashReadyStateEnabled;
  private bool smashAttackRequest;
  [Header(header:"Special Attack")]
  public int specialAttackCost = 10;

  public int SpecialAttackCost
  {
    get
    {
      // Percent reduction, truncated to int: base 10 with 25 reduction gives 10 - 2.5 = 7.5, so 7.
      // A reduction over 100 would go negative, so it is clamped to 0.
      float cost = (float) this.specialAttackCost - (float) this.specialAttackCost * (this.Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
      if (cost < 0.0f)
        cost = 0.0f;
      return (int) cost;
    }
  }

  private void LateUpdate()
  {
    if (!this.isServer)
      return;
    // The auto-repeat waits for the swing to end (-1), and it does not cut across a buffered dash
    // attack.
    if (this.isAttackButtonDown && this.Networkowner.currentWeaponSwing == -1 && !this.Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase))
    {
      if (!this.Networkowner.unitAvatar.CanMove || this.Networkowner.unitAvatar.blockMoveByInput > 0)
        return;
      this.Networkowner.NetworkattackDirection = this.Networkowner.aimedPositionClientside - this.Networkowner.transform.position;
      this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
      this.Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, false);
    }
    else
    {
      // A pending smash waits here through any running swing, so it fires in the first idle frame.
      if (!this.smashAttackRequest || this.Networkowner.currentWeaponSwing != -1)
        return;
      if (this.CheckSpecialAttackAvailable())
        this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.ParryHash);
      // The request is cleared even when MP is short, so a failed smash is not retried.
      this.smashAttackRequest = false;
    }
  }

  public override void CancelWeaponAction()
  {
    base.CancelWeaponAction();
    this.isAttackButtonDown = false;
  }

  public override void AttackButtonDown(int dashAttack)
  {
    base.AttackButtonDown(dashAttack);
    this.isAttackButtonDown = true;
    this.Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, false);
    // A dash attack needs an idle owner, or an open "ATTACK" buffer, plus at least one dash
    // charge. Otherwise the press falls back to a normal attack under the same idle-or-buffer
    // rule.
    if (dashAttack > 0 && (this.Networkowner.currentWeaponSwing == -1 || this.Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase)) && this.isDashAttackAvailable >= 1)
    {
      this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
    }
    else
    {
      if (this.Networkowner.currentWeaponSwing != -1)
      {
        if (!this.Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
          return;
      }
      this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
    }
  }

  public override void AttackButtonUp()
  {
    base.AttackButtonUp();
    this.isAttackButtonDown = false;
  }

  public override void SubAttackButtonDown()
  {
    base.SubAttackButtonDown();
    // By operator precedence this reads (idle && not ready) || low MP. So a smash is accepted
    // during a swing or a ready window, and the MP warning appears only in those cases.
    if (this.Networkowner.currentWeaponSwing == -1 && !this.smashReadyStateEnabled || !this.CheckSpecialAttackAvailable())
      return;
    // Clearing a pending attack trigger stops it from winning over the smash queued below.
    this.Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
    Debug.Log((object) "Smash Attack Request");
    this.smashAttackRequest = true;
  }

  private bool CheckSpecialAttackAvailable()
  {
    if (this.Networkowner.unitAvatar.MP < this.SpecialAttackCost)
    {
      // With no client connection the warning is spawned locally; otherwise a target RPC shows it
      // on the owning client.
      if ((object) this.connectionToClient == null)
        UIManager.Pool.Spawn<UI_DamageParticle>(this.Networkowner.transform.position + (Vector3) Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
      else
        this.TargetMpWarning(this.connectionToClient);
      return false;
    }
    return true;
  }

  public override void SubAttackButtonUp() => base.SubAttackButtonUp();

  public override void ReloadButtonDown()
  {
    base.ReloadButtonDown();
    bool boolean = this.Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash);
    // This toggles the guard. Raising it sets the direction to the horizontal facing taken from
    // the scale's x sign. Lowering it re-aims at the cursor.
    if (!boolean)
      this.Networkowner.NetworkattackDirection = new Vector3(this.Networkowner.transform.localScale.x, 0.0f, 0.0f);
    else
      this.Networkowner.NetworkattackDirection = this.Networkowner.aimedPositionClientside - this.Networkowner.transform.position;
    this.Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, !boolean);
  }

  public override void StartSpecialAttackAnimation(int idx)
  {
    base.StartSpecialAttackAnimation(idx);
    if (!this.isServer)
      return;
    // MP is deducted only here on the server, at the start of the animation, not when the smash is
    // requested.
    this.Networkowner.unitAvatar.UseMp(this.SpecialAttackCost);
  }

  [TargetRpc]
  private void TargetMpWarning(NetworkConnectionToClient conn)
  {
    UIManager.Pool.Spawn<UI_DamageParticle>(this.Networkowner.transform.position + (Vector3) Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
  }

  protected override void OnServerReceivedMessage(string message)
  {
    base.OnServerReceivedMessage(message);
    if (message == "BeginSmashReady")
    {
      this.smashReadyStateEnabled = true;
    }
    else
    {
      if (!(message == "EndSmashReady"))
        return;
      this.smashReadyStateEnabled = false;
      // Closing the window also drops any smash still waiting for the swing to end.
      this.smashAttackRequest = false;
    }
  }
}
