using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A running trail of flames. On the server it moves along moveDir at speed until lifeTimer is
/// due, leaving a flame bullet of its owner every flameTimer period; each unit is burnt once by
/// one trail.
/// </summary>
public class FanaticFlameCreator : NetworkBehaviour
{
    public GameObject flameBulletPrefab;
    public float speed = 6f;
    public Timer lifeTimer = new Timer(1f);
    public Timer flameTimer = new Timer(0.1f, true, true);

    [NonSerialized] public Vector2 moveDir;
    [NonSerialized] public UnitAvatar owner;

    private readonly List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        transform.position += (Vector3)(moveDir * speed * Time.deltaTime);
        if (owner && !owner.IsDead && flameTimer.Update(Time.deltaTime))
        {
            Vector3 position = transform.position;
            Bullet.Pool.Spawn(flameBulletPrefab, position, false, EDamageFromType.DirectAttack, "BasicAttack", owner.RequestStandardDamage(), 25, 1f,
                owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, position, position, sharedTargets);
        }
        if (lifeTimer.Update(Time.deltaTime))
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
