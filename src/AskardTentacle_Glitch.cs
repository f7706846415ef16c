/*
 * Runs a boss-owned tentacle on the server: once activated, it alternates between holding and
 * firing, can be hidden or shown, and lobs arcing explosive shots at random spots or at nearby
 * hostile players. Update only runs on the server. It waits out the attack delay, raises
 * bulletState when bulletStateTimer fills, and refreshes targetList on each targetSearchTimer
 * period. Both animators run the same transition table, which moves HOLD to BULLET once
 * bulletState is set. CreateBullet clears bulletState and fires a volley, sending each shot's
 * warning to clients first. ApplyDamage rejects hits while hidden or inactive and sends hit
 * effects to every client.
 */
using System.Collections.Generic;

using UnityEngine;
using Heathen.SteamworksIntegration.API;
using Mirror;
using Heathen.SteamworksIntegration;

public class AskardTentacle_Glitch : BreakableProp
{
    private const string HitFxId = "CommonHitFx";

    [SyncVar]
    public UnitAvatar owner;
    public UnitAI_BossBasic ownerAi;

    public UnitOverlaySprite unitOverlaySprite;

    private bool isActivate;
    [SyncVar]
    public bool isHide;
    public bool NetworkisHide { get => isHide; set => isHide = value; }
    [Header("Bullet")]
    public GameObject bulletPrefab;
    public Timer AttackDelayTimer = new Timer(0.5f, false, false);
    public int bulletCount = 4;
    private float warningTime;
    private float warningSize;
    [SyncVar]
    public bool bulletState;
    public bool NetworkbulletState { get => bulletState; set => bulletState = value; }
    public Timer bulletStateTimer = new Timer(0.5f);
    public Timer targetingFireTimer = new Timer(3f, false, false);
    public float bulletRange_x = 11.5f;
    public float bulletRange_y = 6f;

    [Header("Animators")]
    public Animator2D_Basic groundAnimator;
    public Animator2D_Basic redAnimator;

    [Header("Fx Prefabs")]
    public GameObject explosionFxPrefab;
    
    public Transform fxTransform;

    public GameObject warningFxPrefab;
    public Transform warningFxTransform;

    [Header("Target Search")]
    public Timer targetSearchTimer = new Timer(1.5f);
    public float targetSearchRadius = 5f;
    private float rangeDamage = 0;
    private List<Transform> targetList = new List<Transform>();
    /// <summary>
    /// Shared by every tentacle and reused on each search, so target searches allocate nothing.
    /// </summary>
    private static TopdownRigidbody[] cachedSearchHits = new TopdownRigidbody[5];
    /// <summary>
    /// Each animator gets its own list from a separate call, but both read the same fields. HIDE
    /// leads back to IDLE rather than HOLD, so a shown tentacle passes through IDLE again. BROKEN
    /// cannot be reached from HIDE.
    /// </summary>
    protected override List<FSMTransitionMetadata> GetTransition()
    {
        List<FSMTransitionMetadata> _transition = new();
        _transition.Add(new FSMTransitionMetadata("IDLE", "HOLD", new FSMTransitionCriteria(delegate
        {
            return true;
        }), true));
        _transition.Add(new FSMTransitionMetadata("IDLE", "BROKEN", new FSMTransitionCriteria(delegate
        {
            return IsBroken;
        })));
        _transition.Add(new FSMTransitionMetadata("HOLD", "BROKEN", new FSMTransitionCriteria(delegate
        {
            return IsBroken;
        })));
        _transition.Add(new FSMTransitionMetadata("HOLD", "BULLET", new FSMTransitionCriteria(delegate
        {
            return bulletState;
        })));
        _transition.Add(new FSMTransitionMetadata("BULLET", "HOLD", new FSMTransitionCriteria(delegate
        {
            return true;
        }), true));
        _transition.Add(new FSMTransitionMetadata("BULLET", "BROKEN", new FSMTransitionCriteria(delegate
        {
            return IsBroken;
        })));
        _transition.Add(new FSMTransitionMetadata("HOLD", "HIDE", new FSMTransitionCriteria(delegate
        {
            return isHide;
        })));
        _transition.Add(new FSMTransitionMetadata("HIDE", "IDLE", new FSMTransitionCriteria(delegate
        {
            return !isHide;
        })));
        return _transition;
    }

    /// <summary>
    /// Assigning through NetworkisHide updates the SyncVar so clients receive the change; the HP
    /// bar is only toggled on the server.
    /// </summary>
    public void Hide()
    {
        NetworkisHide = true;
        if (isServer)
        {
            TurnOffHPBar();
        }
    }
    
    public void Show()
    {
        NetworkisHide = false;
        if (isServer)
        {
            TurnOnHPBar();
        }
    }
    
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, targetSearchRadius);
    }

    /// <summary>
    /// Every shot from CreateBullet deals this amount, which stays 0 until this is called.
    /// </summary>
    public void SetDamage(float range)
    {
        rangeDamage = range;
    }
    
    protected override void Start()
    {
        base.Start();
        // owner must be assigned before Start runs, because it is read here without a null check.
        ownerAi = owner.GetComponent<UnitAI_BossBasic>();
        groundAnimator.SetTransition(GetTransition());
        redAnimator.SetTransition(GetTransition());
        BulletMoveModule_Howitzer _bulletMove = bulletPrefab.GetComponent<BulletMoveModule_Howitzer>();
        BulletDestroyModule_Explode _bulletDestroy = bulletPrefab.GetComponent<BulletDestroyModule_Explode>();
        // For example, a moveTime of 2.5 gives 1.5 here. Each client warning later overwrites this
        // with moveTime minus 0.5, so it becomes 2.0.
        warningTime = _bulletMove.moveTime - 1f;
        warningSize = _bulletDestroy.explodeRadius;
        if (isServer)
        {
            TurnOnHPBar();
        }
    }
    
    protected override void Update()
    {
        if (!isServer)
        {
            return;
        }
        // Zeroed every frame before base.Update, so no external force carries over into it.
        externalForce = Vector3.zero;
        base.Update();
        if (!isActivate)
        {
            return;
        }
        // AttackDelayTimer is advanced before the hide check, so the delay after Activate keeps
        // counting down while the tentacle is hidden.
        if (!AttackDelayTimer.Update(Time.deltaTime))
        {
            return;
        }
        if (isHide)
        {
            return;
        }
        // While this holds, any pending bullet phase is cancelled and targets are dropped every
        // frame. CreateBullet checks the same flag.
        if (ownerAi.IsLifeDecreased)
        {
            NetworkbulletState = false;
            targetList.Clear();
            return;
        }
        // Short-circuiting means bulletStateTimer only advances while bulletState is false, so
        // each interval starts when CreateBullet clears the flag.
        if (!bulletState && bulletStateTimer.Update(Time.deltaTime))
        {
            NetworkbulletState = true;
        }
        // This timer only accumulates here and is reset in CreateBullet when an aimed shot uses
        // it. Aimed shots are therefore spaced by its period.
        targetingFireTimer.AddTimer(Time.deltaTime);
        if (targetSearchTimer.Update(Time.deltaTime))
        {
            SearchTarget();
        }
    }
    
    protected void SearchTarget()
    {
        // Candidates are skipped if they are the owner, have no CombatBehaviour, or are not a
        // UnitAvatar. They are also skipped if dead, untargetable, not hostile, invulnerable, or
        // if they have a NetworkLeader.
        int _count = TopdownSpatialHash.CircleCastNonAlloc(transform.position, targetSearchRadius, cachedSearchHits);
        targetList.Clear();
        
        for (int i = 0; i < _count; i++)
        {
            if (cachedSearchHits[i].transform == owner.transform)
            {
                continue;
            }
            CombatBehaviour character = cachedSearchHits[i].transform.GetComponent<CombatBehaviour>();

            // Comparing to false uses Unity's object truth test, so a destroyed component is
            // skipped too.
            if (character == false)
            {
                continue;
            }
            if (character is UnitAvatar avatar)
            {
                if (avatar.IsDead || avatar.canBeTarget.IsFalse())
                {
                    continue;
                }
                if (GetRelation(avatar) != ERelationBehaviour.Hostile)
                {
                    continue;
                }
                if (avatar.IsInvulnerable)
                {
                    continue;
                }
                if (avatar.NetworkLeader != null)
                {
                    continue;
                }
                targetList.Add(avatar.transform);
            }
        }
    }

    /// <summary>
    /// A null or destroyed target yields Neutral, which SearchTarget then skips. Relations are
    /// resolved with the owner's faction and selector, so the tentacle sides with its owner.
    /// </summary>
    public ERelationBehaviour GetRelation(UnitAvatar target)
    {
        if (!target)
        {
            return ERelationBehaviour.Neutral;
        }

        return RuntimeFactionManager.Instance.GetRelationBehaviour(owner.faction, target.faction, owner.attackableTargetSelector);
    }

    /// <summary>
    /// Clients, hidden or inactive tentacles and damage from the owner all get Fail_Absolute before
    /// base.ApplyDamage runs. Hit effects are only sent for Success, and never for elemental effect
    /// or fall damage.
    /// </summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance damage)
    {
        if (!isServer)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        if (isHide)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        if (damage.origin == owner)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        if (isActivate == false)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        EApplyDamageResult _result = base.ApplyDamage(damage);
        if (damage.damageType != EDamageType.ElementalEffectDamage && damage.damageType != EDamageType.Fall && _result == EApplyDamageResult.Success)
        {
            RpcCreateDamageFx(damage.damageResult, damage.direction, damage.isCriticalAttack, damage.useCustomColor, damage.color);
        }
        return _result;
    }

    [ClientRpc]
    public void RpcCreateDamageFx(int damageResult, Vector2 direction, bool isCritical, bool useCustomColor, Color color)
    {
        if (unitOverlaySprite)
        {
            unitOverlaySprite.SetDamaged();
        }

        SpriteFx _damageFx = SpriteFx.Pool.Spawn(HitFxId, transform.position + new Vector3(0, 0.0001f));
        _damageFx.SetBodyYPos(CenterYPos);
        _damageFx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(direction)));

        ParticleFx _bloodFx = ParticleFx.Pool.Spawn("Blood", transform.position + new Vector3(0, 0.0001f));
        _bloodFx.SetBodyYPos(CenterYPos);
        _bloodFx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(direction)));

        if (!UIManager.Instance.IsHidden)
        {
            UI_DamageParticle particle = UIManager.Pool.Spawn<UI_DamageParticle>(transform.position);
            // Critical hits show yellow and other hits white, and a custom color overrides both.
            Color _defaultColor = isCritical ? Color.yellow : Color.white;
            if (useCustomColor)
            {
                _defaultColor = color;
            }
            particle.SetDamage(Mathf.RoundToInt(damageResult).ToString(), _defaultColor);
        }
    }
    
    /// <summary>
    /// Only the server's flag matters, since Update and ApplyDamage bail out on clients. Zeroing
    /// both ratios makes the attack delay and the first bullet interval run in full from this call.
    /// </summary>
    public void Activate()
    {
        if (!isServer)
        {
            return;
        }
        isActivate = true;
        AttackDelayTimer.Ratio = 0f;
        bulletStateTimer.Ratio = 0f;
    }

    /// <summary>
    /// The explosion effect and the cleared bulletState happen wherever this is called, but shots
    /// are only spawned on the server.
    /// </summary>
    public void CreateBullet()
    {
        SpriteFx.Pool.Spawn(explosionFxPrefab, fxTransform.position + Vector3.down * 0.0001f);
        NetworkbulletState = false;
        if (!isServer)
        {
            return;
        }
        if (ownerAi.IsLifeDecreased)
        {
            return;
        }
        for (int i = 0; i < bulletCount; i++)
        {
            // Each axis gets a random sign times Lerp(2, range, t). For example, x with sign -1
            // and t 0.5 gives -(2 + 0.5 * 9.5) = -6.75, and y with sign +1 and t 0.25 gives 2 +
            // 0.25 * 4 = 3. Spots therefore stay at least 2 units from the tentacle on each axis.
            Vector3 _pos = transform.position + new Vector3((UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1) * Mathf.Lerp(2f, bulletRange_x, UnityEngine.Random.Range(0f, 1f)),
                (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1) * Mathf.Lerp(2f, bulletRange_y, UnityEngine.Random.Range(0f, 1f)), 0);
            if (targetList.Count > 0 && targetingFireTimer.Check())
            {
                // The timer is reset right after an aimed shot, so the rest of this volley keeps
                // its random spots unless the timer has filled again.
                targetingFireTimer.Ratio = 0f;
                _pos = targetList.GetRandom().position;
            }
            // The warning is sent before the shot spawns. The shot starts at the tentacle and arcs
            // to _pos.
            RpcCreateAttackWarning(_pos);
            Bullet.Pool.Spawn(bulletPrefab, transform.position, false, EDamageFromType.DirectAttack, null, rangeDamage, 5, 5f, owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 1f, transform.position, _pos);
        }
    }
    
    [ClientRpc]
    private void RpcCreateAttackWarning(Vector2 pos)
    {
        // The warning is shown when there is no CombatManager, or when that manager reports
        // warnings visible for the owner. The ellipse runs from the tentacle to the landing spot
        // and is sized by the explode radius.
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(owner))
        {
            BulletMoveModule_Howitzer _bulletMove = bulletPrefab.GetComponent<BulletMoveModule_Howitzer>();
            warningTime = _bulletMove.moveTime - .5f;
            AOEWarningFactory.CreateAoe_Ellipse(transform.position, pos, AOEWarningFactory.HostileWarningColor, warningSize, warningTime);
        }
    }

    /// <summary>
    /// Gating this on the server means one call produces a single effect on every client.
    /// </summary>
    public void CreateWarningFx()
    {
        if (!isServer)
        {
            return;
        }
        RpcCreateWarningFx();
    }

    [ClientRpc]
    public void RpcCreateWarningFx()
    {
        SpriteFx.Pool.Spawn(warningFxPrefab, warningFxTransform.position);
    }
    
    /// <summary>
    /// Calls on clients are ignored, so only the server destroys the object.
    /// </summary>
    public void RootDestroy()
    {
        if (!isServer)
        {
            return;
        }
        Destroy(gameObject);
    }
}
