/*
 * Gives a staff held-fire shooting with an ammo clip, driven entirely on the server by Update.
 * Holding the attack button sets a firing flag and slows movement by 0.4. Each fire-interval tick
 * spends one round and sends an effect RPC to clients. An empty clip switches to a timed reload.
 * Releasing the button or cancelling clears the flag and adds the 0.4 back.
 */
using Mirror;
using UnityEngine;

public class WeaponSimple_Staff : WeaponSimple
{
  [Header(header:"Fire Fx")]
  public GameObject basicAttackFx;
  [Header(header:"Ammo & Reload")]
  public int ammoCount = 24 /*0x18*/;
  public int remainingAmmo = 24 /*0x18*/;
  public Timer reloadTimer = new Timer(2f);
  public Timer fireIntervalTimer = new Timer(0.08f);
  private bool isReloading;
  private bool isFiring;

  private void Update()
  {
    if (!this.isServer)
      return;
    if (this.isReloading)
    {
      // Reloading blocks firing until the reload timer reports it has elapsed. The clip is then
      // fully refilled.
      if (!this.reloadTimer.Update(Time.deltaTime))
        return;
      this.remainingAmmo = this.ammoCount;
      this.isReloading = false;
    }
    else
    {
      if (!this.isFiring || !this.fireIntervalTimer.Update(Time.deltaTime))
        return;
      // The tick that finds the clip empty fires nothing and starts the reload. With the defaults,
      // 24 shots take about 1.92 s, followed by a 2 s reload.
      if (this.remainingAmmo > 0)
      {
        --this.remainingAmmo;
        this.RpcCreateBasicAttackFx((Vector2) this.Networkowner.shoulder.swingPoint.position, (Vector2) this.Networkowner.attackDirection);
      }
      else
        this.isReloading = true;
    }
  }

  public override void CancelWeaponAction()
  {
    base.CancelWeaponAction();
    if (!this.isFiring)
      return;
    this.isFiring = false;
    // Restoring only while isFiring is set keeps the 0.4 slow from being given back twice.
    this.Networkowner.unitAvatar.NetworkmoveSpeedMultiplier = this.Networkowner.unitAvatar.moveSpeedMultiplier + 0.4f;
  }

  public override void AttackButtonDown(int dashAttack)
  {
    base.AttackButtonDown(dashAttack);
    this.isFiring = true;
    this.Networkowner.unitAvatar.NetworkmoveSpeedMultiplier = this.Networkowner.unitAvatar.moveSpeedMultiplier - 0.4f;
  }

  public override void AttackButtonUp()
  {
    base.AttackButtonUp();
    // A cancel while firing has already given the slow back.
    if (!this.isFiring)
      return;
    this.isFiring = false;
    this.Networkowner.unitAvatar.NetworkmoveSpeedMultiplier = this.Networkowner.unitAvatar.moveSpeedMultiplier + 0.4f;
  }

  [ClientRpc(channel = 1)]
  private void RpcCreateBasicAttackFx(Vector2 pos, Vector2 attackDirection)
  {
    if (this.basicAttackFx == null)
      return;
    SpriteFx spriteFx = SpriteFx.Pool.Spawn(this.basicAttackFx, (Vector3) pos, (GameObject) null);
    // The effect is rotated about z by the angle of the attack direction sent with the RPC.
    Vector3 euler = new Vector3(0.0f, 0.0f, BratavexUtility.GetAngleFromVector(attackDirection));
    spriteFx.SetRotation(euler);
  }
}
