using Mirror;
using UnityEngine;

/// <summary>
/// A charm that brings a green bat: while its effect is on, one bat (greenbatPrefab) circles its
/// avatar and shoots at hostiles for damageByLevel; it leaves with the effect.
/// </summary>
public class Charm_SummonGreenBat : Charm_Basic
{
    [Header("Green Bat")]
    public GameObject greenbatPrefab;
    public int[] damageByLevel = new int[0];

    protected GreenBat greenbatObject;

    public float GetDamage()
    {
        return damageByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        greenbatObject = Instantiate(greenbatPrefab, NetworkAvatar.transform.position, Quaternion.identity).GetComponent<GreenBat>();
        greenbatObject.SetCharm(this);
        NetworkServer.Spawn(greenbatObject.gameObject);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (greenbatObject)
        {
            // Destroyed at the frame's end: until then the bat has no charm to follow.
            greenbatObject.SetCharm(null);
            NetworkServer.Destroy(greenbatObject.gameObject);
            greenbatObject = null;
        }
    }
}
