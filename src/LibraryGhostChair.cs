using Mirror;
using UnityEngine;

/// <summary>
/// The chair a library ghost throws: SetMove sends it flying at speed, at height above the ground,
/// to its target, where it lands and waits for its thrower to charge to it; Destroy takes it away.
/// </summary>
public class LibraryGhostChair : NetworkBehaviour
{
    public UnitAvatar owner;
    public float height;
    private Vector2 target;
    private float speed;

    public void SetMove(Vector2 target, float height, float speed, UnitAvatar owner)
    {
        this.target = target;
        this.height = height;
        this.speed = speed;
        this.owner = owner;
    }

    private void Update()
    {
        transform.position = Vector2.MoveTowards(transform.position, target, speed * Time.deltaTime);
    }

    public void Destroy()
    {
        if (isServer)
        {
            NetworkServer.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
