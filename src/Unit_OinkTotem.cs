/*
 * Runs a ranged unit that, once Attack is called, shows warning lines on every client, waits
 * attackWarningTime, then fires one bullet along each of bulletCount directions spread evenly
 * around a circle. The directions are built once in Start. Update counts down the shared timer,
 * spawns bullets only on the server, and plays sound and effects through a client RPC. Death or a
 * cancelled action calls DespawnAllBullet.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Unit_OinkTotem : UnitAvatar
{
    public float attackWarningTime = 0.5f;

    public Transform firePoint;
    public GameObject bulletPrefab;
    public GameObject dustFxPrefab;
    public GameObject fireFxPrefab;
    public StudioEventEmitter fireSoundEvent;

    public int bulletCount = 4;

    private List<Vector3> bulletFireDirList = new();
    
    public bool IsAttacking { get; private set; }
    private Timer bulletFireTimer = new(0.5f);

    protected override void Awake()
    {
        base.Awake();

        initializeTransitionOnStart = false;

        OnDie += OnUnitDie;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnDie -= OnUnitDie;
    }

    private void OnUnitDie(DamageInstance diedFrom)
    {
        IsAttacking = false;
        DespawnAllBullet();
    }

    protected override void Start()
    {
        base.Start();
        // With the default bulletCount of 4, angleUnit is 90, giving directions at 0, 90, 180 and
        // 270 degrees. A bulletCount of 0 adds no directions, so no bullets or lines are made.
        float angleUnit = 360f / bulletCount;
        for (int i = 0; i < bulletCount; i++)
        {
            Vector3 fireDir = BratavexUtility.GetVector3FromAngle(angleUnit * i);
            bulletFireDirList.Add(fireDir);
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        IsAttacking = false;
        DespawnAllBullet();
    }

    protected override void Update()
    {
        base.Update();
        if (IsAttacking)
        {
            // The volley happens on the frame the timer reports done, and IsAttacking is then
            // cleared, so each Attack call fires exactly once.
            if (bulletFireTimer.Update(Time.deltaTime))
            {
                if (isServer)
                {
                    FireBullet();
                }
                RpcFireBullet();
                IsAttacking = false;
            }
        }
    }

    public void Attack()
    {
        IsAttacking = true;
        // Resetting the timer to the warning length makes the bullets fire just as the warning
        // lines shown below run out.
        bulletFireTimer.time = attackWarningTime;
        bulletFireTimer.Ratio = 0;

        RpcCreateWarningLine();
    }

    [ClientRpc]
    private void RpcCreateWarningLine()
    {
        foreach (var dir in bulletFireDirList)
        {
            // Each line runs 3 units from the fire point along its direction and lasts
            // attackWarningTime, the same delay Update waits before firing.
            AOEWarningFactory.CreateAoe_RangeAttackLine(
                firePoint.position,
                firePoint.position + dir.normalized * 3,
                AOEWarningFactory.HostileWarningColor,
                attackWarningTime);
        }
    }

    private void FireBullet()
    {
        // Only the distance to the looked-at position is used, not its direction. With a target 5
        // units away, each bullet's target point is the fire point plus its own direction scaled
        // by 5.
        Vector3 lineDir = (Vector3)(CurrentLookingPosition) - transform.position;
        foreach (var dir in bulletFireDirList)
        {
            Vector3 directPos = firePoint.position + (dir * lineDir.magnitude);
            // Each bullet starts half a unit out from the fire point along its direction, and that
            // same point is passed again as its start position.
            Bullet.Pool.Spawn(bulletPrefab,
                firePoint.position + dir.normalized * 0.5f, false, EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage(), 25, 1, this, 
                GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, firePoint.position + dir.normalized * 0.5f, directPos, 
                null, null, 0, EDamageElementalType.Physical, true);
        }
    }
    
    [ClientRpc]
    private void RpcFireBullet()
    {
        if (fireSoundEvent)
        {
            fireSoundEvent.Play();
        }

        if (fireFxPrefab)
        {
            SpriteFx.Pool.Spawn(fireFxPrefab, transform.position + Vector3.down * 0.0001f);
        }
    }

    public void CreateFx()
    {
        if (dustFxPrefab)
        {
            SpriteFx.Pool.Spawn(dustFxPrefab, transform.position + Vector3.down * 0.0001f);
        }
    }
}
