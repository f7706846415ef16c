using System;
using UnityEngine;

/// <summary>
/// A flower that shoots from above ground and burrows. Hide (server) sinks it for hideTime, out of
/// reach, and then it is hidden (OnHide); Show brings it up again in showTime (OnShow), when it
/// can attack again.
/// </summary>
public class Unit_SkelFlower : Unit_Shooter
{
    [Header("SkelFlower")]
    public float hideTime = 0.5f;
    public float showTime = 0.5f;

    public Action OnHide;
    public Action OnShow;

    private readonly Timer moveTimer = new Timer(0f, false);
    private bool moving;
    private bool sinking;

    /// <summary>Fully underground.</summary>
    public bool IsHide { get; private set; }
    /// <summary>From the start of a burrow until the flower is up again.</summary>
    public bool IsHiding { get; private set; }
    public bool IsReadyToAttack => !IsHiding && !IsAttacking;

    protected override void Update()
    {
        base.Update();
        if (!isServer || !moving || !moveTimer.Update(Time.deltaTime))
        {
            return;
        }

        moving = false;
        if (sinking)
        {
            IsHide = true;
            OnHide?.Invoke();
        }
        else
        {
            IsHiding = false;
            NetworkcanBeTarget = 1;
            OnShow?.Invoke();
        }
    }

    public void Attack()
    {
        StartAttack();
    }

    public void Hide()
    {
        if (IsHiding)
        {
            return;
        }

        StopAttack();
        IsHiding = true;
        sinking = true;
        NetworkcanBeTarget = 0;
        Animate(hideTime);
    }

    public void Show()
    {
        if (!IsHide)
        {
            return;
        }

        IsHide = false;
        sinking = false;
        Animate(showTime);
    }

    private void Animate(float time)
    {
        moving = true;
        moveTimer.time = time;
        moveTimer.SetTimer();
    }
}
