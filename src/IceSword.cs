using UnityEngine;

/// <summary>
/// One sword of the ice sword charm's ring. The charm places it around its avatar each frame until
/// its last move: then, on the server, it is thrown outward from where it stands as a bullet of its
/// damage (a fire bullet for a fire sword), whose hits the charm shows, and the sword goes.
/// </summary>
public class IceSword : MonoBehaviour
{
    public GameObject bulletPrefab;
    public GameObject bulletPrefab_Fire;
    public GameObject iceBody;
    public GameObject fireBody;
    public float flyDistance = 8f;

    private Charm_IceSword owner;
    private bool isServer;
    private float damage;
    private bool isFire;

    public void Initialize(Charm_IceSword owner, bool isServer, float damage, float offset, bool isFire)
    {
        this.owner = owner;
        this.isServer = isServer;
        this.damage = damage;
        transform.position += new Vector3(0f, offset);
        SetFireSword(isFire);
    }

    public void SetFireSword(bool isFire)
    {
        this.isFire = isFire;
        iceBody.SetActive(!isFire);
        fireBody.SetActive(isFire);
    }

    public void SetTransparentOnMultiplayer(bool isTransparent, int ownerIndex)
    {
        SpriteFx.SetTransparentOnMultiplayer(gameObject, isTransparent, ownerIndex);
    }

    public void ActivateLastMove(Vector3 position, Vector3 direction)
    {
        if (isServer && owner && owner.NetworkAvatar)
        {
            UnitAvatar avatar = owner.NetworkAvatar;
            bool fire = isFire;
            Bullet.Pool.Spawn(fire ? bulletPrefab_Fire : bulletPrefab, position, true, EDamageFromType.None, "Charm_IceSword", damage, 1, 1f,
                avatar, avatar.GetHostileFactionLayers(), 0f, position, position + direction * flyDistance, null,
                (target, damageInstance, projectile) => owner.RequestHitSword(damageInstance.damagePoint, 0, fire), 0f,
                fire ? EDamageElementalType.Fire : EDamageElementalType.Ice);
        }
        DestroySword();
    }

    public void DestroySword()
    {
        Destroy(gameObject);
    }
}
