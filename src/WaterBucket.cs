using Mirror;
using UnityEngine;

/// <summary>
/// The water bucket a charm puts over its avatar while it is worn: it stays at its owner's
/// position until the charm destroys it.
/// </summary>
public class WaterBucket : NetworkBehaviour
{
    private UnitAvatar owner;

    public void SetOwner(UnitAvatar unitAvatar)
    {
        owner = unitAvatar;
    }

    private void LateUpdate()
    {
        if (owner)
        {
            transform.position = owner.transform.position;
        }
    }
}
