using UnityEngine;

/// <summary>
/// A unit's dash: a short burst of speed in a direction that spends one of its charges
/// (DashCount, at least 1), each charge coming back after chargeTime. The unit can dash while it
/// has a charge, is not dashing and its CanDash flag is up. Right after a dash starts, an attack
/// is a dash attack (DashAttackTriggerClientside).
/// </summary>
public class DashModule : MonoBehaviour
{
    public float dashSpeed = 20f;
    public float dashTime = 0.2f;
    public float chargeTime = 1f;
    /// <summary>How long after a dash starts an attack still counts as a dash attack.</summary>
    public float dashAttackTime = 0.4f;

    private UnitAvatar avatar;
    private Vector2 direction;
    private float dashElapsed = float.MaxValue;
    private float chargeElapsed;
    private int usedCharges;

    public bool IsDashing { get; private set; }

    private UnitAvatar Avatar => avatar ? avatar : avatar = GetComponent<UnitAvatar>();

    public int MaxCharges => Mathf.Max(1, Avatar.GetCustomStat(ECustomStat.DashCount));

    public bool CanDash => !IsDashing && usedCharges < MaxCharges && Avatar.CanDash.IsTrue() && !Avatar.IsDead;

    /// <summary>1 while an attack now would be a dash attack, else 0.</summary>
    public int DashAttackTriggerClientside => dashElapsed <= dashAttackTime ? 1 : 0;

    /// <summary>Dashes along direction if the unit can; tells the unit's OnDashServerside.</summary>
    public bool Dash(Vector2 dashDirection)
    {
        if (!CanDash || dashDirection == Vector2.zero)
        {
            return false;
        }

        usedCharges++;
        direction = dashDirection.normalized;
        dashElapsed = 0f;
        IsDashing = true;
        Avatar.OnDashServerside?.Invoke(direction, true);
        return true;
    }

    /// <summary>Ends the dash; with cancelDashAttack, an attack now is no longer a dash attack.</summary>
    public void StopDash(bool cancelDashAttack)
    {
        IsDashing = false;
        if (cancelDashAttack)
        {
            dashElapsed = float.MaxValue;
        }
    }

    private void Update()
    {
        if (usedCharges > 0 && (chargeElapsed += Time.deltaTime) >= chargeTime)
        {
            usedCharges--;
            chargeElapsed = 0f;
        }

        if (dashElapsed < float.MaxValue)
        {
            dashElapsed += Time.deltaTime;
        }
        if (IsDashing)
        {
            Avatar.TopdownRigidbody.RequestMove(direction * dashSpeed * Time.deltaTime);
            if (dashElapsed >= dashTime)
            {
                IsDashing = false;
            }
        }
    }
}
