using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// A flying projectile, spawned through Pool from the "Bullet" resources or any bullet prefab.
/// On the server it flies at speed toward its target position (turned that way when it spawns)
/// for lifeTime seconds, and ends at the first hit that lands; given a HomingTargetPos, it turns to
/// that point once it has reached its target position. When it hits, the clients play its
/// attack-succeeded sound and effect (turned to the hit angle plus an offset and a random error
/// within attackSucceededFxAngleError); its DestroyModule, if the prefab has one, shows its end.
/// A MoveModule on the prefab moves it instead (a laser, a lobbed shell) and says when it hits.
/// </summary>
public class Bullet : ProjectileBase
{
    public static ProjectileSpawner<Bullet> Pool;

    public float speed = 10f;
    /// <summary>Multiplies speed for this flight; set after the spawn, back to 1 on the next.</summary>
    public float speedScale = 1f;
    public float lifeTime = 1f;
    /// <summary>Set by lightning effects: the bullet's hits chain to nearby units.</summary>
    public bool turnOnChainLightning;

    public EventReference attackSucceededSoundEvent;
    public GameObject attackSucceededFxPrefab;
    public float attackSucceededFxAngleOffset;
    public float attackSucceededFxAngleError;
    /// <summary>Hits even with no owner (a trap's bullet).</summary>
    public bool canAttackEvenIfOwnerIsNull;

    /// <summary>What a tile does to the bullet: it ends there, or the bullet flies through.</summary>
    public enum ETileCollision
    {
        Destroy,
        Pierce,
    }

    /// <summary>Set after the spawn, like speedScale; back to Destroy on the next.</summary>
    public ETileCollision tileCollision;

    private float elapsed;
    private bool homing;
    private Vector3 homingTargetPos;
    private bool seeking, seekNoChase, seekTurned;
    private float seekDelay;
    private UnitAvatar seekTarget;

    /// <summary>The point the bullet heads for once it has reached its target position.</summary>
    public Vector3 HomingTargetPos
    {
        set
        {
            homingTargetPos = value;
            homing = true;
        }
    }

    /// <summary>Whether the bullet has flown its homing delay (see TurnOnHoming).</summary>
    public bool IsSeeking => seeking && elapsed >= seekDelay;

    public BulletDestroyModule DestroyModule => GetComponent<BulletDestroyModule>();
    public BulletMoveModule MoveModule => GetComponent<BulletMoveModule>();

    public override void OnSpawn()
    {
        base.OnSpawn();
        elapsed = 0f;
        speedScale = 1f;
        tileCollision = ETileCollision.Destroy;
        homing = false;
        seeking = false;
        if (targetPosition != startPosition)
        {
            transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(targetPosition, startPosition));
        }
    }

    /// <summary>
    /// Once the bullet has flown delay seconds it turns to target, else to the nearest living unit
    /// its hits may land on; with noChase it turns once and flies on straight, else it keeps
    /// turning to that unit.
    /// </summary>
    public void TurnOnHoming(bool noChase, UnitAvatar target, float delay)
    {
        seeking = true;
        seekNoChase = noChase;
        seekTurned = false;
        seekTarget = target;
        seekDelay = delay;
    }

    public void SetOwner(CombatBehaviour owner)
    {
        this.owner = owner;
    }

    private void Seek()
    {
        if (!seekTarget || seekTarget.IsDead)
        {
            float nearest = float.MaxValue;
            foreach (UnitAvatar unit in UnitAvatar.AllUnits)
            {
                float distance = Vector2.Distance(unit.transform.position, transform.position);
                if (!unit.IsDead && unit.canBeTarget > 0 && distance < nearest && (targetFactionLayers & RuntimeFactionManager.Instance.FindFactionLayer(unit.faction)) != 0)
                {
                    nearest = distance;
                    seekTarget = unit;
                }
            }
        }
        if (seekTarget && !seekTarget.IsDead)
        {
            transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(seekTarget.transform.position, transform.position));
            seekTurned = true;
        }
    }

    public override void OnDespawn()
    {
        if (isServer && DestroyModule is BulletDestroyModule_Explode explode)
        {
            explode.Explode(this);
        }
        base.OnDespawn();
    }

    private void Update()
    {
        if (!isServer || !IsSpawned)
        {
            return;
        }

        if (IsSeeking && !(seekNoChase && seekTurned))
        {
            Seek();
        }
        BulletMoveModule module = MoveModule;
        if (module)
        {
            module.Move(elapsed);
        }
        else
        {
            if (homing && elapsed * speed >= Vector2.Distance(startPosition, targetPosition))
            {
                homing = false;
                transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(homingTargetPos, transform.position));
            }
            transform.position += transform.rotation * Vector3.right * speed * speedScale * Time.deltaTime;
        }
        if ((!module || module.CanAttack) && TryAttackOverlapped() > 0)
        {
            RpcAttackSucceeded(transform.position, transform.eulerAngles.z);
            if (!module || module.EndsOnHit)
            {
                DestroySelf();
                return;
            }
        }
        if ((elapsed += Time.deltaTime) >= lifeTime || (tileCollision == ETileCollision.Destroy && Physics2D.OverlapPoint(transform.position, CombatManager.TileLayerMask)))
        {
            DestroySelf();
        }
    }

    [ClientRpc]
    private void RpcAttackSucceeded(Vector3 position, float angle)
    {
        if (!attackSucceededSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(attackSucceededSoundEvent, position);
        }
        if (attackSucceededFxPrefab)
        {
            float error = Random.Range(-attackSucceededFxAngleError, attackSucceededFxAngleError);
            SpriteFx.Pool.Spawn(attackSucceededFxPrefab, position).SetRotation(new Vector3(0f, 0f, angle + attackSucceededFxAngleOffset + error));
        }
    }
}
