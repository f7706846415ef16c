/*
 * Runs a quarterstaff with two normal attack modes and a sweep special attack that charges MP
 * once. In the default mode the server chains swings while the button is held. In rolling mode,
 * holding the button sets a synced flag. The server and each client then both count down the same
 * timer: the server spawns hit projectiles and clients spawn effects and spin the weapon sprite. A
 * parry reported by the owner's avatar during the sweep switches the later strike at index 10 to
 * its enhanced fire data.
 */
using Mirror;
using UnityEngine;

public class WeaponSimple_QuartterStaff : WeaponSimple
{
  /// <summary>
  /// Kept so OnInitialized can unsubscribe from the previous controller's parry event before it
  /// subscribes to a new one.
  /// </summary>
  private WeaponControllerSimple staffController;
  /// <summary>
  /// Reset when a sweep is triggered, so the sweep charges MP once, at its first special animation
  /// event.
  /// </summary>
  private bool specialAttackCostPaid;
  private bool isAttackButtonDown;
  [Header(header:"Special Attack : Parry")]
  public float defaultParryInvincibleTime = 0.1f;
  private bool isSecondParryEnhanced;
  [Header(header:"Normal Attack : Rolling")]
  public bool isNormalAttackRolling;
  [SyncVar]
  public bool isNormalAttackRollingTurnedOn;
  /// <summary>
  /// Counts down in swing units: 1 means one swing's weight. It starts at 0, so the first roll hits
  /// at once. It is not reset when rolling stops, so the next roll continues from the remaining
  /// value.
  /// </summary>
  private float normalAttackRollingTimeServerside;
  private float currentRollingRotationSpeedEachClient;
  public float rollingRotationSpeed = 720f;
  public NewWeaponFireData secondParryFireData;
  public NewWeaponFireData secondParryEnhancedFireData;
  public NewWeaponFireData rollingFireData;

  public int SpecialAttackCost
  {
    get
    {
      int baseCost = 20;
      // Fixed base of 20: a 30 reduction gives 20 - 6 = 14. A negative result is clamped to 0.
      float cost = (float) baseCost - (float) baseCost * (this.Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
      if (cost < 0.0f)
        cost = 0.0f;
      return (int) cost;
    }
  }

  private void LateUpdate()
  {
    if (this.isServer)
    {
      if (!this.isNormalAttackRolling && this.isAttackButtonDown && this.Networkowner.currentWeaponSwing == -1 && !this.Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase) && this.Networkowner.unitAvatar.CanMove && this.Networkowner.unitAvatar.blockMoveByInput <= 0)
      {
        this.Networkowner.NetworkattackDirection = this.Networkowner.aimedPositionClientside - this.Networkowner.transform.position;
        this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
      }
      // The server mirrors the synced rolling flag into the animator every frame.
      this.Networkowner.SetAnimationBool(AnimHashContainer.Instance.RollingAttackHash, this.isNormalAttackRollingTurnedOn);
    }
    if (this.isNormalAttackRollingTurnedOn)
    {
      // For example, dt 0.02 with swing weight 0.5 gives 0.04; ATTACKSPEED 50 raises it to 0.06,
      // so about 17 frames pass per hit.
      float rollingTick = Time.deltaTime / this.attackWeightPerSwing;
      rollingTick += rollingTick * this.Networkowner.unitAvatar.GetCustomStatUnsafe("ATTACKSPEED") / 100f;
      this.normalAttackRollingTimeServerside -= rollingTick;
      if (this.normalAttackRollingTimeServerside <= 0.0f)
      {
        this.normalAttackRollingTimeServerside = 1f;
        if (this.isServer)
        {
          Debug.Log((object) "Normal Attack Rolling Check : Server");
          this.CreateBasicAttackProjectileFullyManual(this.rollingFireData, 0, this.Networkowner.shoulder.swingPoint.position, Vector3.zero, null, 0.0f, 0);
        }
        if (this.isClient)
          this.CreateSwingFx(this.rollingFireData, true, new Vector3(0.0f, 0.0f, Random.Range(-180f, 180f)));
      }
    }
    if (!this.isClient)
      return;
    if (this.isNormalAttackRollingTurnedOn)
    {
      // The spin speed ramps up at three times the target per second, so it reaches full speed in
      // about a third of a second.
      this.currentRollingRotationSpeedEachClient = Mathf.MoveTowards(this.currentRollingRotationSpeedEachClient, this.rollingRotationSpeed, Time.deltaTime * this.rollingRotationSpeed * 3f);
      if (this.mainWeaponRenderer == null)
        return;
      this.mainWeaponRenderer.transform.Rotate(0.0f, 0.0f, -this.currentRollingRotationSpeedEachClient * Time.deltaTime);
    }
    else
    {
      this.currentRollingRotationSpeedEachClient = 0.0f;
      if (this.mainWeaponRenderer == null)
        return;
      float z = this.mainWeaponRenderer.transform.localEulerAngles.z;
      // With rolling off, the sprite is eased back to zero z at 720 degrees per second, and the
      // spin speed restarts from 0 next time.
      this.mainWeaponRenderer.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.MoveTowards(z, 0.0f, Time.deltaTime * 720f));
    }
  }

  protected override void OnInitialized(WeaponControllerSimple controller)
  {
    if (this.staffController != null)
      this.staffController.unitAvatar.OnParry -= new System.Action<DamageInstance>(this.HandleParry);
    this.staffController = controller;
    if (this.staffController == null)
      return;
    this.staffController.unitAvatar.OnParry += new System.Action<DamageInstance>(this.HandleParry);
  }

  public override void CancelWeaponAction()
  {
    base.CancelWeaponAction();
    this.isAttackButtonDown = false;
    this.isNormalAttackRollingTurnedOn = false;
  }

  public override void AttackButtonDown(int dashAttack)
  {
    base.AttackButtonDown(dashAttack);
    this.isAttackButtonDown = true;
    if (!this.isNormalAttackRolling)
    {
      // Unlike the katana, a dash attack here needs no charge count, and it accepts an open
      // "DASHATTACK" buffer rather than "ATTACK".
      if (dashAttack > 0 && (this.Networkowner.currentWeaponSwing == -1 || this.Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase)))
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
    else
      this.isNormalAttackRollingTurnedOn = true;
  }

  public override void AttackButtonUp()
  {
    this.isAttackButtonDown = false;
    this.isNormalAttackRollingTurnedOn = false;
  }

  public override void SubAttackButtonDown()
  {
    base.SubAttackButtonDown();
    // A sweep can only start from idle.
    if (this.Networkowner.currentWeaponSwing != -1)
      return;
    if (this.Networkowner.unitAvatar.MP < this.SpecialAttackCost)
    {
      if ((object) this.connectionToClient == null)
        UIManager.Pool.Spawn<UI_DamageParticle>(this.Networkowner.transform.position + (Vector3) Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
      else
        this.TargetMpWarning(this.connectionToClient);
    }
    else
    {
      this.Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
      // Clearing the flag here lets StartSpecialAttackAnimation charge this sweep exactly once,
      // whichever phase fires first.
      this.specialAttackCostPaid = false;
    }
  }

  public override void SubAttackButtonUp()
  {
  }

  public override void StartSpecialAttackAnimation(int idx)
  {
    base.StartSpecialAttackAnimation(idx);
    // Phase 0 clears the enhancement, so only a parry landing during the current sweep
    // strengthens the idx 10 strike.
    if (idx == 0)
      this.isSecondParryEnhanced = false;
    if (!this.specialAttackCostPaid)
    {
      int specialAttackCost = this.SpecialAttackCost;
      this.Networkowner.unitAvatar.UseMp(specialAttackCost);
      // The same cost value is passed to the owner with the MP it consumed.
      this.Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(specialAttackCost);
      this.specialAttackCostPaid = true;
    }
    if (idx != 0)
      return;
    // Only phase 0 grants the parry invincibility window, lasting defaultParryInvincibleTime.
    this.Networkowner.StartParryInvincible(this.defaultParryInvincibleTime);
  }

  public override NewWeaponFireData GetBasicAttack(int idx)
  {
    // While rolling, every basic attack uses the rolling fire data, whatever idx is.
    return this.isNormalAttackRollingTurnedOn ? this.rollingFireData : base.GetBasicAttack(idx);
  }

  public override NewWeaponFireData GetSpecialAttack(int idx)
  {
    // Index 10 is the sweep's second strike. Its data depends on whether a parry landed since
    // phase 0 reset the flag.
    return idx != 10 ? base.GetSpecialAttack(idx) : (this.isSecondParryEnhanced ? this.secondParryEnhancedFireData : this.secondParryFireData);
  }

  [TargetRpc]
  private void TargetMpWarning(NetworkConnectionToClient conn)
  {
    UIManager.Pool.Spawn<UI_DamageParticle>(this.Networkowner.transform.position + (Vector3) Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
  }

  private void HandleParry(DamageInstance damage)
  {
    foreach (WeaponAddon addon in this.addons)
    {
      // Null entries in the addon list are skipped.
      if (addon != null)
        addon.OnParry(damage);
    }
    this.isSecondParryEnhanced = true;
  }
}
