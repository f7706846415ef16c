using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An elite demon book with five telegraphed patterns (server): the smash slams around it, the
/// push shoots a fan of pages at its aim, the circle push a ring of pages, the dash charges along
/// its aim and the packman move charges at its target packmanCount times. Each pattern shows its
/// warning for warningTime first; CanAttack holds while no pattern or fast move runs. In a boss
/// arena StartFastMove first flies it to a spot and then starts the pattern.
/// </summary>
public class Unit_DemonBook : UnitAvatar
{
    [Header("Demon Book")]
    public NewWeaponFireData smashFireData;
    public NewWeaponFireData pushFireData;
    public NewWeaponFireData dashFireData;
    public float warningTime = 0.6f;
    public float recoverTime = 0.5f;
    public int pushCount = 3;
    public float pushSpreadAngle = 40f;
    public int circlePushCount = 8;
    public int packmanCount = 3;
    public float dashSpeed = 12f;
    public float dashTime = 0.4f;
    public float fastMoveSpeed = 12f;

    [NonSerialized] public BossEnvironment bossEnvironmentOnServer;

    private Coroutine pattern;

    public bool CanAttack => !IsDead && pattern == null;

    public void SmashPattern() => Begin(Smash());
    public void PushPattern() => Begin(Push(pushCount, pushSpreadAngle));
    public void CirclePushPattern() => Begin(Push(circlePushCount, 360f - 360f / circlePushCount));
    public void DashPattern() => Begin(Dash(1));
    public void PackmanMovePattern() => Begin(Dash(packmanCount));

    public void StartFastMove(Vector3 destination, Action onArrived)
    {
        Begin(FastMove(destination, onArrived));
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        if (pattern != null)
        {
            StopCoroutine(pattern);
            pattern = null;
        }
        CanMove = true;
    }

    private void Begin(IEnumerator routine)
    {
        if (CanAttack)
        {
            Stop();
            CanMove = false;
            pattern = StartCoroutine(Run(routine));
        }
    }

    private IEnumerator Run(IEnumerator routine)
    {
        yield return routine;
        yield return new WaitForSeconds(recoverTime);
        CanMove = true;
        pattern = null;
    }

    private IEnumerator FastMove(Vector3 destination, Action onArrived)
    {
        while (Vector2.Distance(transform.position, destination) > 0.1f)
        {
            SetPosition(Vector3.MoveTowards(transform.position, destination, fastMoveSpeed * Time.deltaTime), false);
            yield return null;
        }
        pattern = null;
        onArrived?.Invoke();
    }

    private IEnumerator Smash()
    {
        AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, smashFireData.GetProjectileSize(), 0f, warningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        yield return new WaitForSeconds(warningTime);
        smashFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, transform.position);
    }

    /// <summary>count pages spread evenly over spread degrees, the middle one at the aim.</summary>
    private IEnumerator Push(int count, float spread)
    {
        Vector2 from = transform.position;
        float angle = BratavexUtility.GetAngle(CurrentLookingPosition, from);
        List<Vector2> targets = new List<Vector2>();
        for (int i = 0; i < count; i++)
        {
            float offset = count > 1 ? spread * (i / (count - 1f) - 0.5f) : 0f;
            targets.Add(from + BratavexUtility.GetVector2FromAngle(angle + offset) * 4f);
            AOEWarningFactory.CreateAoe_RangeAttackLine(from, targets[i], AOEWarningFactory.HostileWarningColor, warningTime);
        }
        yield return new WaitForSeconds(warningTime);
        foreach (Vector2 target in targets)
        {
            pushFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, from, target);
        }
    }

    private IEnumerator Dash(int count)
    {
        for (int i = 0; i < count && !IsDead; i++)
        {
            Vector2 direction = (CurrentLookingPosition - (Vector2)transform.position).normalized;
            AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, (Vector2)transform.position + direction * dashSpeed * dashTime, AOEWarningFactory.HostileWarningColor, warningTime);
            yield return new WaitForSeconds(warningTime);
            dashFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, (Vector2)transform.position + direction);
            SetAttackDash(direction * dashSpeed, EAttackDashCurveType.Deceleration, dashTime);
            yield return new WaitForSeconds(dashTime);
        }
    }
}
