using System;
using UnityEngine;

/// <summary>
/// A cannon demon's shell falling on its spot, made on each client on its own: it drops from
/// dropHeight onto where it was made in fallTime, explodes there through its cannon demon (whose
/// server part deals the damage) and is gone.
/// </summary>
public class CannonDemonProjectile : MonoBehaviour
{
    [NonSerialized] public Unit_CannonDemon cannonDemon;
    public float fallTime = 0.9f;
    public float dropHeight = 8f;

    private Vector3 landing;
    private float elapsed;

    private void Start()
    {
        landing = transform.position;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        transform.position = landing + Vector3.up * dropHeight * Mathf.Clamp01(1f - elapsed / fallTime);
        if (elapsed < fallTime)
        {
            return;
        }

        if (cannonDemon)
        {
            cannonDemon.Explode(landing);
        }
        Destroy(gameObject);
    }
}
