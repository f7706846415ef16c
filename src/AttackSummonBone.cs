using Mirror;
using UnityEngine;

/// <summary>
/// A bone the bone-summoning charm has gathered: it hovers beside its avatar (parent), the r-th
/// of the row (1 to 3), until three of them rise as a skeleton.
/// </summary>
public class AttackSummonBone : NetworkBehaviour
{
    [SyncVar] public UnitAvatar parent;
    [SyncVar] public int r;

    public float followSpeed = 5f;

    void Update()
    {
        if (parent)
        {
            Vector3 target = parent.transform.position + new Vector3(-0.5f * r, 1f);
            transform.position += (target - transform.position) * Mathf.Min(1f, followSpeed * Time.deltaTime);
        }
    }
}
