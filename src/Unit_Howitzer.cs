/*
 * Runs an artillery unit's attack cycle, driven by the server and mirrored on every client. The
 * server's Attack call locks state, stops steering and tells clients to set the animation trigger
 * that moves the FSM into ATTACK. Animator events then show the muzzle effects and, on the server,
 * pick a jittered landing point and broadcast each shell with a seed. Clients draw an elliptical
 * warning and spawn a local projectile. Explode deals elliptical blast damage on the server and
 * plays shake, effects and sound on clients. The projectile and warning lists are shared so death
 * can clear anything still in flight.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Unit_Howitzer : UnitAvatar {
    public enum EState {
        Idle,
        Attack
    }

    /// <summary>
    /// Written only by server code and synced to clients; Attack checks it so a second order is
    /// ignored until EndAttackAnimation or a cancel resets it to Idle.
    /// </summary>
    [SyncVar] public EState state;

    [Header("Attack")] public HowitzerProjectile projectilePrefab;
    public Transform bulletFirePosition;
    public GameObject attackReadyFxPrefab;
    public GameObject attackFxPrefab;


    private UnitAvatar target;

    [Header("Explosion")] public GameObject explosionFxPrefab;
    public GameObject miniExplosionFxPrefab;
    public EventReference explosionSoundEvent;
    public EventReference miniExplosionSoundEvent;

    /// <summary>
    /// Set on clients by RpcAttack and read by the IDLE/MOVE to ATTACK transitions; a cancel clears
    /// it so a pending shot does not start.
    /// </summary>
    [Header("Howitzer")] private Trigger fireBulletAnimationTrigger = new();

    public float bulletMoveTime = 1.5f;

    // 발사체 목표 위치의 오차 범위
    public float targetPositionError = 1.5f;

    private List<UI_AOEWarning> aoeWarnings = new();

    private List<HowitzerProjectile> projectiles = new();

    /// <summary>
    /// Added to RandomID to give each shell its own seed, and incremented after the RPC so the
    /// first shell uses RandomID plus zero.
    /// </summary>
    private int fireBulletCount = 0;

    // 총알 폭발 반경
    public float explosionRadius = 1.5f;
    public float miniExplosionRadius = 0.75f;
    public float miniExplosionDamageRatio = 0.5f;

    /// <summary>
    /// Reused buffer of ten slots so each blast query avoids allocating; only the count returned by
    /// the cast is read.
    /// </summary>
    private TopdownRigidbody[] results = new TopdownRigidbody[10];


    public override List<FSMTransitionMetadata> SetAnimationTransition() {
        var transitions = base.SetAnimationTransition();

        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => {
            return IsAvailableMoveByInput;
        })));

        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => {
            return !IsAvailableMoveByInput;
        })));

        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));
        transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));

        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        return transitions;
    }

    public override void CancelCurrentAction() {
        base.CancelCurrentAction();

        state = EState.Idle;
        target = null;
    }

    protected override void OnRpcCancelCurrentAction() {
        base.OnRpcCancelCurrentAction();
        fireBulletAnimationTrigger.SetValue(false);
    }

    /// <summary>
    /// Shells and warnings are local objects, so each client removes its own; the null checks skip
    /// entries Unity has already destroyed.
    /// </summary>
    protected override void DieClientside() {
        base.DieClientside();
        foreach (var projectile in projectiles) {
            if (projectile != null) {
                Destroy(projectile.gameObject);
            }
        }

        projectiles.Clear();

        foreach (var aoe in aoeWarnings) {
            if (aoe != null) {
                aoe.Despawn();
            }
        }

        aoeWarnings.Clear();
    }

    ////////////////////////////////////////////////////////////////////////////////

    [Server]
    public void Attack(UnitAvatar target) {
        // Ignores a new order while a shot is still playing.
        if (state != EState.Idle) {
            return;
        }

        state = EState.Attack;

        this.target = target;

        // Stops the unit turning during the shot; EndAttackAnimation restores it to 1.
        steeringSpeed = 0f;
        RpcAttack();
    }

    [ClientRpc]
    public void RpcAttack() {
        fireBulletAnimationTrigger.SetValue(true);
    }


    /// To be called by the animator
    public void CreateFireReadyFx() {
        // Uses the muzzle's x with the unit's ground y, then lifts the sprite by the muzzle's
        // local height, keeping ground position and visual height separate.
        var spawnPos = new Vector3(bulletFirePosition.position.x, transform.position.y);
        var spawned = SpriteFx.Pool.Spawn(attackReadyFxPrefab, spawnPos);
        spawned.SetBodyYPos(bulletFirePosition.localPosition.y);
        spawned.Direction = TopdownRigidbody.Direction;
    }

    /// To be called by the animator
    public void FireAnimation() {
        var spawnPos = new Vector3(bulletFirePosition.position.x, transform.position.y);
        if (isClient) {
            var spawned = SpriteFx.Pool.Spawn(attackFxPrefab, spawnPos);
            spawned.SetBodyYPos(bulletFirePosition.localPosition.y);
            spawned.Direction = TopdownRigidbody.Direction;
        }

        if (isServer) {
            // Without a target the shell lands near where the unit looks; either way the point is
            // offset by up to targetPositionError on each axis.
            var targetPosition = (Vector3)CurrentLookingPosition + Random.insideUnitSphere * targetPositionError;
            if (target != null) {
                targetPosition = target.transform.position + Random.insideUnitSphere * targetPositionError;
            }

            FireBullet(spawnPos, targetPosition, bulletMoveTime, bulletFirePosition.localPosition.y);
        }
    }


    /// To be called by the animator
    public void EndAttackAnimation() {
        if (isServer) {
            state = EState.Idle;
            target = null;
            steeringSpeed = 1f;
        }
    }

    public void FireBullet(Vector3 FirePosition, Vector3 targetPosition, float moveTime, float startHeight, bool isMiniBullet = false) {
        if (isServer) {
            // For example, with RandomID 100 the third shell gets seed 102, and every client gets
            // the same seed for that shell.
            var seed = RandomID + fireBulletCount;
            RpcFireBullet(FirePosition, targetPosition, moveTime, startHeight, isMiniBullet, seed);
            fireBulletCount++;
        }
    }

    [ClientRpc]
    private void RpcFireBullet(Vector3 FirePosition, Vector3 targetPosition, float moveTime, float startHeight, bool isMiniBullet, int randomSeed) {
        // 발사 전 대략적인 착탄 거리 경고 표시
        var aoe = AOEWarningFactory.CreateAoe_Ellipse(FirePosition, targetPosition, AOEWarningFactory.HostileWarningColor,
            isMiniBullet ? miniExplosionRadius : explosionRadius, moveTime - 0.2f);
        aoeWarnings.Add(aoe);

        // Instantiated separately on each client, not spawned over the network.
        var go = Instantiate(projectilePrefab, FirePosition, Quaternion.identity);
        if (go.TryGetComponent<HowitzerProjectile>(out var projectile)) {
            projectile.Initialize(this, targetPosition, moveTime, startHeight, !isMiniBullet, isMiniBullet);
            projectile.SetRandomSeed(randomSeed);
            projectiles.Add(projectile);
        }
    }

    /// <summary>
    /// Lets a projectile drop itself from the list so DieClientside does not act on it later.
    /// </summary>
    public void RemoveProjectile(HowitzerProjectile projectile) {
        if (projectiles.Contains(projectile)) {
            projectiles.Remove(projectile);
        }
    }

    /// Invoke At Server
    public void Explode(Vector3 position, bool isMiniExplosion = false) {
        if (isServer) {
            var radius = isMiniExplosion ? miniExplosionRadius : explosionRadius;
            // The square of side twice the radius bounds the ellipse, and the exact shape test
            // comes after.
            var count = TopdownSpatialHash.BoxCastNonAlloc(position, new Vector2(radius * 2, radius * 2), results);
            for (var i = 0; i < count; i++) {
                if (results[i]) {
                    if (results[i].TryGetComponent(out CombatBehaviour behaviour)) {
                        var targetPosition = behaviour.transform.position;
                        // Ellipse with half-width radius and half-height radius/2. With radius
                        // 1.5, an offset of (1.0, 0.5) gives 0.44 + 0.44 = 0.89 and is hit, while
                        // (0, 0.8) gives 1.14 and is missed.
                        if (Mathf.Pow((targetPosition.x - position.x) / radius, 2) + Mathf.Pow((targetPosition.y - position.y) / (radius * 0.5f), 2) <= 1f) {
                            // The direction from the blast centre to the target, passed along with
                            // the damage.
                            var diff = targetPosition - position;
                            behaviour.ApplyDamage(DamageInstance.GetDamage(this, "BasicAttack", position,
                                GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(),
                                EDamageType.Projectile, EDamageFromType.DirectAttack, diff, 25, 0.5f));
                        }
                    }
                }
            }
        }

        if (isClient) {
            // The shake is centred on the howitzer's own position, not on the impact point.
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0f, 0.1f), 0.15f,
                1f);
            SpriteFx.Pool.Spawn(isMiniExplosion ? miniExplosionFxPrefab : explosionFxPrefab, position);

            // The sound follows the blast size and is skipped when no event is assigned.
            if (isMiniExplosion) {
                if (!miniExplosionSoundEvent.IsNull) {
                    RuntimeManager.PlayOneShot(miniExplosionSoundEvent, position);
                }
            } else {
                if (!explosionSoundEvent.IsNull) {
                    RuntimeManager.PlayOneShot(explosionSoundEvent, position);
                }
            }
        }
    }
}
