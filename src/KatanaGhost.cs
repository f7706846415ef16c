using Mirror;
using UnityEngine;

/// <summary>
/// The katana's ghost, summoned by its add-on: it drifts after the katana's owner and, when the
/// owner begins a dash attack and its interval has passed, strikes the katana's dash attack from
/// where it floats toward the owner's attack direction.
/// </summary>
public class KatanaGhost : NetworkBehaviour
{
    public Timer dashAttackIntervalTimer = new Timer(3f, false, true);
    public Vector3 followOffset = new Vector3(-1f, 0.5f);
    public float followSpeed = 5f;

    private WeaponSimple_Katana weapon;

    public bool CanDashAttack => dashAttackIntervalTimer.Check();

    public void SetWeapon(WeaponSimple_Katana katana)
    {
        weapon = katana;
        weapon.Networkowner.OnBeginDashAttackAnimation += DashAttack;
    }

    private void OnDestroy()
    {
        if (weapon && weapon.Networkowner)
        {
            weapon.Networkowner.OnBeginDashAttackAnimation -= DashAttack;
        }
    }

    private void Update()
    {
        dashAttackIntervalTimer.Update(Time.deltaTime);
        if (weapon && weapon.Networkowner)
        {
            Vector3 target = weapon.Networkowner.transform.position + followOffset;
            transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(followSpeed * Time.deltaTime));
        }
    }

    private void DashAttack()
    {
        if (!isServer || !CanDashAttack)
        {
            return;
        }
        dashAttackIntervalTimer.SetTimer(0f);
        weapon.CreateDashAttackProjectile(0, transform.position, weapon.Networkowner.attackDirection, null, 0f, 1f, 0);
    }
}
