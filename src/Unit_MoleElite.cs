/*
 * Runs the mole boss's attacks as coroutines. Each public call goes through BeginAttack, which
 * refuses while an attack runs or the boss is dead, and otherwise halts movement and starts the
 * coroutine. Each coroutine fixes its aim when it starts, shows any warning to clients by RPC,
 * acts, then waits in EndAttack for attackRecovery before clearing IsAttacking.
 * CancelCurrentAction stops the held coroutine and clears the flag, so a new attack can begin at
 * once.
 */
using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// The elite mole boss's body. Its AI calls its three attacks on the server, one at a time
/// (IsAttacking while one runs): a swing of swingFireData toward where it looks, after a warning;
/// a missile called down on its target's spot, which bursts (a WideAreaExplosion of missileSize)
/// after missileDelay, its area shown meanwhile; and a robot bomb, a slow bullet sent at the
/// target.
/// </summary>
public class Unit_MoleElite : UnitAvatar
{
    public NewWeaponFireData swingFireData;
    public float swingDelay = 0.5f;
    public float swingRange = 2f;
    public GameObject missileExplosionPrefab;
    public Vector2 missileSize = new Vector2(2.5f, 2.5f);
    public float missileDelay = 1f;
    public GameObject robotBombPrefab;
    public float attackRecovery = 0.5f;

    /// <summary>
    /// Held so CancelCurrentAction can stop the running attack; null while none runs.
    /// </summary>
    private Coroutine attackCoroutine;

    public bool IsAttacking { get; private set; }

    public void SwingAttack()
    {
        BeginAttack(SwingCoroutine());
    }

    public void CallMissile()
    {
        BeginAttack(MissileCoroutine());
    }

    public void CallRobotBomb()
    {
        BeginAttack(RobotBombCoroutine());
    }

    private void BeginAttack(IEnumerator attack)
    {
        // A call made while an attack runs is dropped, not queued.
        if (IsAttacking || IsDead)
        {
            return;
        }
        IsAttacking = true;
        Stop();
        attackCoroutine = StartCoroutine(attack);
    }

    private IEnumerator SwingCoroutine()
    {
        // The aim is taken before the warning, so the swing lands where the warning showed even if
        // the target moves; looking 4 units to the right with swingRange 2 gives attackDir (2, 0).
        Vector2 attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * swingRange;
        RpcShowSwingWarning(attackDir);
        yield return new WaitForSeconds(swingDelay);
        swingFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
            transform.position, (Vector2)transform.position + attackDir);
        // EndAttack runs nested inside this coroutine, so IsAttacking stays true through the
        // recovery.
        yield return EndAttack();
    }

    private IEnumerator MissileCoroutine()
    {
        // The spot is fixed now, so the blast hits the warned area and not the target's later
        // position.
        Vector2 target = CurrentLookingPosition;
        RpcShowAreaWarning(target, missileSize, missileDelay);
        yield return new WaitForSeconds(missileDelay);
        GameObject explosionObj = Instantiate(missileExplosionPrefab, target, Quaternion.identity);
        WideAreaExplosion explosion = explosionObj.GetComponent<WideAreaExplosion>();
        explosion.Networkowner = this;
        explosion.attackFaction = GetHostileFactionLayers(EDamageFromType.DirectAttack);
        // With a standard damage of 10, the missile deals 15; the robot bomb's 1.2 factor gives
        // 12.
        explosion.damage = RequestStandardDamage() * 1.5f;
        explosion.Networksize = missileSize;
        NetworkServer.Spawn(explosionObj);
        yield return EndAttack();
    }

    private IEnumerator RobotBombCoroutine()
    {
        Vector2 target = CurrentLookingPosition;
        Bullet.Pool.Spawn(robotBombPrefab, transform.position, false, EDamageFromType.DirectAttack, "RobotBomb",
            RequestStandardDamage() * 1.2f, 1, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, transform.position, target);
        yield return EndAttack();
    }

    private IEnumerator EndAttack()
    {
        yield return new WaitForSeconds(attackRecovery);
        IsAttacking = false;
        attackCoroutine = null;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        if (attackCoroutine != null)
        {
            StopCoroutine(attackCoroutine);
            attackCoroutine = null;
        }
        // Cleared even when no coroutine is held, so the flag cannot stay set after a cancel.
        IsAttacking = false;
    }

    [ClientRpc]
    private void RpcShowSwingWarning(Vector2 attackDir)
    {
        Vector2 size = swingFireData.GetProjectileSize(BratavexUtility.GetAngleFromVector(attackDir));
        // The strip is drawn at half the projectile's height and lasts swingDelay, so it ends when
        // the swing fires.
        AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, new Vector2(size.x, size.y * 0.5f), BratavexUtility.GetAngleFromVector(attackDir),
            swingDelay, 0.5f, AOEWarningFactory.HostileWarningColor);
    }

    [ClientRpc]
    private void RpcShowAreaWarning(Vector2 position, Vector2 size, float time)
    {
        AOEWarningFactory.CreateAoe_Rectangle(position, position, AOEWarningFactory.HostileWarningColor, size, time);
    }
}
