using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// A glitch echo of Askard's laser at one of its laser points: after its wait it shows the sweep's
/// warning, then fires the boss's laser at the boss's target and sweeps it from startAngle on one
/// side of it (moveDir picks the side) to startAngle on the other, turning faster by
/// moveSpeedAngle each second, and vanishes. Its hits are the boss's.
/// </summary>
public class AskardGlitchObject_Laser : NetworkBehaviour
{
    /// <summary>Where the laser comes out.</summary>
    public Transform laserPoint;

    private Bullet laser;

    public void StartLaser(Unit_Askard_Chapter2 owner, float startAngle, float moveSpeedAngle, int moveDir, float waitTime,
        float warningTime, int posIndex, int delayIndex)
    {
        StartCoroutine(LaserCoroutine(owner, startAngle, moveSpeedAngle, moveDir, waitTime, warningTime, posIndex));
    }

    IEnumerator LaserCoroutine(Unit_Askard_Chapter2 owner, float startAngle, float moveSpeedAngle, int moveDir, float waitTime,
        float warningTime, int posIndex)
    {
        yield return new WaitForSeconds(waitTime - warningTime);

        float targetAngle = BratavexUtility.GetAngle((Vector3)owner.CurrentLookingPosition - laserPoint.position);
        float curAngle = targetAngle - startAngle * moveDir;
        float endAngle = targetAngle + startAngle * moveDir;
        RpcCreateLaserAreaWarning(curAngle, moveDir, startAngle, moveSpeedAngle);

        yield return new WaitForSeconds(warningTime);

        laser = Bullet.Pool.Spawn(owner.laserBulletPhase2Prefab, laserPoint.position, false,
            EDamageFromType.DirectAttack, "BasicAttack", owner.RequestStandardDamage() * owner.laserBulletDamage,
            5, 5f, owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f,
            laserPoint.position, laserPoint.position + BratavexUtility.GetVector3FromAngle(curAngle));
        BulletMoveModule_Laser move = laser.GetComponent<BulletMoveModule_Laser>();
        owner.FireLaserWarning(posIndex);

        float turnAngleSpeed = 0f;
        while (laser.IsSpawned && curAngle != endAngle)
        {
            curAngle = Mathf.MoveTowardsAngle(curAngle, endAngle, turnAngleSpeed * Time.deltaTime);
            move.SetLaserAngle(curAngle);
            turnAngleSpeed += moveSpeedAngle * Time.deltaTime;
            yield return null;
        }

        Destroy();
    }

    [ClientRpc]
    void RpcCreateLaserAreaWarning(float angle, int moveDir, float startAngle, float moveSpeedAngle)
    {
        UI_AOEWarning_AskardLaser warning = UIManager.Pool.Spawn<UI_AOEWarning_AskardLaser>(laserPoint.position);
        warning.transform.localEulerAngles = new Vector3(0f, 0f, angle + (moveDir == 1 ? 90f : 0f));
        warning.SetAngle(startAngle * 2f, moveSpeedAngle * 0.75f);
        warning.SetColor(AOEWarningFactory.HostileWarningColor);
        warning.SetClockwise(moveDir != 1);
    }

    /// <summary>Ends its laser, if firing, and removes the echo.</summary>
    public void Destroy()
    {
        if (laser && laser.IsSpawned)
        {
            laser.DestroySelf();
        }
        NetworkServer.Destroy(gameObject);
    }
}
