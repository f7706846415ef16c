using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// A glitch echo of Askard's stomp: it hangs height units over its spot, warned on the ground,
/// then after its wait falls and lands as the boss does, striking around it and throwing the
/// boss's ring of stomp bullets, and vanishes. Its hits are the boss's.
/// </summary>
public class AskardGlitchObject_Stomp : NetworkBehaviour
{
    private const float Gravity = -40f;

    /// <summary>The body, raised by the echo's height.</summary>
    public Transform body;
    public float warningRadius = 2f;

    private Unit_Askard_Chapter2 owner;

    public void StartStomp(Unit_Askard_Chapter2 owner, Vector3 pos, float height, float waitTime, int delayIndex)
    {
        this.owner = owner;
        StartCoroutine(StompCoroutine(pos, height, waitTime));
    }

    IEnumerator StompCoroutine(Vector3 pos, float height, float waitTime)
    {
        RpcSetHeight(height);
        RpcCreateWarning(pos, waitTime);

        yield return new WaitForSeconds(waitTime);

        float velocity = 0f;
        while (height > 0f)
        {
            velocity += Gravity * Time.deltaTime;
            height = Mathf.Max(0f, height + velocity * Time.deltaTime);
            RpcSetHeight(height);
            yield return null;
        }

        float damage = owner.RequestStandardDamage() * owner.stompDamage;
        long targets = owner.GetHostileFactionLayers(EDamageFromType.None);
        MeleeCollision.Pool.Spawn(owner.stompCollisionPrefab.gameObject, pos, false, EDamageFromType.None, null, damage, 25, 5f,
            owner, targets, 0f, pos, pos);

        float angle = 360f / owner.stompBulletCount * 0.5f + Random.Range(0f, 360f);
        for (float i = 0; i < 360; i += 360f / owner.stompBulletCount)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(angle + i);
            dir.y *= 0.75f;
            Bullet.Pool.Spawn(owner.stompBulletPrefab, pos + dir, false, EDamageFromType.None, null, damage, 25, 5f, owner,
                targets, 0.3f, pos, pos + dir);
        }

        yield return new WaitForSeconds(1f);

        Destroy();
    }

    [ClientRpc]
    void RpcSetHeight(float height)
    {
        body.localPosition = new Vector3(0f, height);
    }

    [ClientRpc]
    void RpcCreateWarning(Vector3 pos, float time)
    {
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(owner))
        {
            AOEWarningFactory.CreateAoe_Circle(pos, pos, AOEWarningFactory.HostileWarningColor, warningRadius, time);
        }
    }

    public void Destroy()
    {
        NetworkServer.Destroy(gameObject);
    }
}
