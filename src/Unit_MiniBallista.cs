/*
 * Controls a hovering ballista that drifts with its own acceleration, holds a target height while
 * flapping, aims its shoulder and fires a fan of lightning bullets. The server runs the flight
 * physics. Attack spawns the bullets and sends RpcAttack, which sets the trigger on the separate
 * ballistaAnimator on each client. Start registers that animator's IDLE and ATTACK transitions.
 * Heavy hits clear the synced isFlapping flag, and stopping hit feedback sets it again. Bullets
 * change when the network leader has the ENHANCEDMINIBALLISTA custom stat.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_MiniBallista : UnitAvatar
{
    /// <summary>
    /// A SyncVar, so the server's value reaches clients; only the server's Update acts on it.
    /// </summary>
    [SyncVar]
    public bool isFlapping;

    [Header("Flapping")]
    public float targetHeight = 5f;

    [Header("Attack")]
    public Transform shoulder;
    public Animator2D_Basic ballistaAnimator;

    public bool IsAttackingServerside { get; private set; }
    private Trigger attackTrigger = new Trigger();

    public Transform bulletFirePoint;
    public GameObject bulletPrefab;
    public int bulletCount = 1;

    [Header("Move")]
    public float accelerationSpeed = 3f;
    private Vector3 movingVelocity = Vector3.zero;

    protected override void Start()
    {
        base.Start();

        var list = new List<FSMTransitionMetadata>();
        list.Add(new FSMTransitionMetadata(
            $"IDLE", $"ATTACK",
            new FSMTransitionCriteria(attackTrigger.IsTriggered),
            false));
        list.Add(new FSMTransitionMetadata(
            $"ATTACK", $"IDLE",
            new FSMTransitionCriteria(() => true),
            true));

        ballistaAnimator.SetTransition(list);
    }

    protected override void Update()
    {
        base.Update();

        if (isServer)
        {
            if (isFlapping)
            {
                // 공중에 뜨는 처리
                if (TopdownRigidbody.IsGrounded == false)
                {
                    // While airborne, the external force decays toward zero at the rigidbody's
                    // drag rate.
                    TopdownRigidbody.SetExternalForce(Vector2.MoveTowards(TopdownRigidbody.ExternalForce, Vector2.zero, TopdownRigidbody.ExternalForceDrag * Time.deltaTime), false);
                }

                float currentYPos = TopdownRigidbody.YPosition;
                // The remaining gap is passed as gravity velocity with a gravity scale of 0. At
                // height 2 with target 5 it passes 3, which shrinks as the gap closes and turns
                // negative above the target.
                float distToTarget = targetHeight - currentYPos;
                TopdownRigidbody.SetGravityVelocityAndScale(distToTarget, 0f);

            }
            else
            {
                // When not flapping, normal gravity scale is restored.
                TopdownRigidbody.SetGravityScale(1f);
            }
        }


        // Head
        float angle = BratavexUtility.GetAngle(AimedPosition, transform.position);
        shoulder.eulerAngles = new Vector3(0, 0, angle);
    }

    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (IsInputReceived)
        {
            float maxVelocity = moveSpeed * moveSpeedMultiplier;

            // Acceleration is accelerationSpeed × maxVelocity per second, scaled by input. With
            // moveSpeed 4, multiplier 1 and accelerationSpeed 3, that is 12 units/s², and speed is
            // capped at 4.
            movingVelocity = movingVelocity + accelerationSpeed * maxVelocity * Time.deltaTime * (Vector3)Input;

            // Comparing squared magnitudes avoids a square root.
            if (movingVelocity.sqrMagnitude > maxVelocity * maxVelocity)
            {
                movingVelocity = movingVelocity.normalized * maxVelocity;
            }
        }
        else
        {
            // Without input, the unit slows at 30 units/s² until it stops.
            movingVelocity = Vector3.MoveTowards(movingVelocity, Vector3.zero, 30f * Time.deltaTime);
        }

        return currentVelocity + movingVelocity * Time.deltaTime;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        IsAttackingServerside = false;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clears the client-side trigger so a pending attack animation does not start after a
        // cancel.
        attackTrigger.SetValue(false);
    }

    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);

        // Only hits above level 1 ground the unit, until OnStopHitFeedback sets flapping again.
        if (hitLevel > 1)
            isFlapping = false;
    }

    public override void OnStopHitFeedback()
    {
        base.OnStopHitFeedback();

        isFlapping = true;
    }

    public void Attack()
    {
        RpcAttack();

        // The body's height offset. Subtracting it from the fire point gives the ground-plane
        // spawn position, and origin.y is passed as the bullet's height.
        Vector3 origin = new Vector3(0, TopdownActor.YPos);

        int remainder = bulletCount % 2;
        for (int i = 0; i < bulletCount; i++)
        {
            // Bullet 0 goes straight, and the others alternate in 12° steps: i=1 −12, i=2 +12, i=3
            // −24. With 3 bullets the angles are 0, −12 and +12. With an even count, every bullet
            // from i=1 also shifts by −6, so 2 bullets give 0 and −18.
            float degree = 0f;
            if (i > 0)
            {
                int evenness = i % 2;

                degree = 12 * ((i + 1) / 2) * (evenness == 0 ? 1 : -1);

                if (remainder == 0)
                    degree -= 6;
            }

            Vector3 velocity = BratavexUtility.GetVector3FromAngle(bulletFirePoint.eulerAngles.z + degree) * 5f;
            // spawnPos + velocity gives the target point handed to the bullet.
            Vector3 spawnPos = bulletFirePoint.position - origin;
            Bullet bullet = Bullet.Pool.Spawn(bulletPrefab,
                spawnPos,
                true, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(),
                0, 0.5f, this,
                GetHostileFactionLayers(EDamageFromType.DirectAttack), origin.y, spawnPos, spawnPos + velocity,
                null, null, elementalType: EDamageElementalType.Lightning);

            // 작살 추가 스탯
            if (NetworkLeader && NetworkLeader.GetCustomStatUnsafe("ENHANCEDMINIBALLISTA") > 0)
            {
                bullet.speedScale = 0.75f;
                bullet.tileCollision = Bullet.ETileCollision.Pierce;
                bullet.TurnOnHoming(true, null, 0.125f);
            }
        }
    }

    [ClientRpc]
    void RpcAttack()
    {
        attackTrigger.SetValue(true);
    }

    // Animation event
    public void FireBulletAnimation()
    {

    }

    public void EndAttackAnimation()
    {
        // The flag is kept only on the server, so clients ignore this event.
        if (isServer)
        {
            IsAttackingServerside = false;
        }
    }

    public override void UpdateFollowerTransparency(int ownerIndex)
    {
        base.UpdateFollowerTransparency(ownerIndex);

        // Owner index 0 reads PartyMemberFX (default 1), index 1 reads MyFX (default 0), and any
        // other index keeps 0. Levels 1, 2 and 3 give alpha 0.5, 0.15 and 0, and any other level
        // is fully opaque.
        int opacity = 0;
        if (ownerIndex == 0)
        {
            opacity = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        }
        else if (ownerIndex == 1)
        {
            opacity = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
        }

        switch (opacity)
        {
            case 1:
                ballistaAnimator.SetColor(new Color(1f, 1f, 1f, 0.5f));
                break;
            case 2:
                ballistaAnimator.SetColor(new Color(1f, 1f, 1f, 0.15f));
                break;
            case 3:
                ballistaAnimator.SetColor(new Color(1f, 1f, 1f, 0f));
                break;
            default:
                ballistaAnimator.SetColor(new Color(1f, 1f, 1f, 1f));
                break;
        }
    }
}
