/*
 * Runs a statue enemy that cycles through resting, charging and attacking. After each attack the
 * unit's end event zeroes both timers. The statue then stands idle until attackRestTimer fills,
 * and chases or waits while tryAttackTimer fills. Only then does it put its unit into attack
 * state, if the target is within tryAttackDistance with no tile in between. Both timers run faster
 * with bonus attack speed, and during the unit's attack movement the AI just pursues the target
 * directly.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class UnitAI_LibraryLivingStatue : UnitAI_NewBasic
{
    private Timer raycastTimer = new Timer(0.166f);

    public Timer tryAttackTimer = new Timer(5f, false);
    public Timer attackRestTimer = new Timer(1f, false);
    public float tryAttackDistance = 4f;

    private Unit_LibraryLivingStatue statue;
    private bool canAttack = false;

    #region 라이프 사이클
    protected override void Awake()
    {
        base.Awake();
        statue = GetComponent<Unit_LibraryLivingStatue>();
        // Subscribed here and removed in OnDestroy, so the handler does not outlive this
        // component.
        statue.onEndAttack += OnEndAttack;
        tryAttackTimer.Ratio = Random.Range(0f, 1f);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        statue.onEndAttack -= OnEndAttack;
    }
    private void OnEndAttack()
    {
        tryAttackTimer.SetTimer(0);
        attackRestTimer.SetTimer(0);
    }
    #endregion

    #region AI 업데이트
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        Vector2 distance = CurrentTarget.transform.position - transform.position;

        // During attack movement the statue heads straight at the target and stops within 0.5
        // units, skipping all timer logic.
        if (statue.IsAttackMove)
        {
            if (distance.magnitude > 0.5f)
            {
                statue.Move(distance);
            }
            else
            {
                statue.Stop();
            }

            return;
        }

        float attackSpeedMultiplier = ((100 + Avatar.GetBonusAttackSpeed()) / 100f);
        if (attackRestTimer.Check())
        {
            if (raycastTimer.Update(Time.deltaTime))
            {

                // Only tiles block the line here, and the result holds for 0.166 seconds until the
                // next cast.
                var hits = Physics2D.Raycast(transform.position, distance.normalized, distance.magnitude, CombatManager.TileLayerMask);

                if (hits)
                {
                    canAttack = false;
                }
                else
                {
                    canAttack = true;
                }
            }

            // It moves when the line is blocked, or when fully charged but too far away; otherwise
            // it waits, so it stays still while charging with a clear view.
            if ((canAttack == false) ||
                (tryAttackTimer.Check() && (distance.magnitude > tryAttackDistance)))
            {
                if (IsPathAvailable)
                {
                    statue.SetAttackState(false);
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        statue.Move(movePos);
                    }
                }
                else
                {
                    statue.Move(distance);
                }
            }
            else
            {
                statue.Stop();
            }

            if (tryAttackTimer.Check())
            {
                if ((canAttack == true) &&
                    (distance.magnitude <= tryAttackDistance))
                {
                    statue.SetAttackState(true);
                }
                else
                {
                    statue.SetAttackState(false);
                }
            }
            else
            {
                // A bonus of 25 gives a 1.25 multiplier, so the 5 second charge takes 4 seconds.
                tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
            }

        }
        else
        {
            attackRestTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
            statue.SetAttackState(false);
            statue.Stop();
        }
    }

    protected override void OnFoundTarget(bool exMark)
    {
        base.OnFoundTarget(exMark);

        statue.Activate();
    }
    #endregion
}
