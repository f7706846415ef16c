using UnityEngine;

/// <summary>
/// Pooled visual effect. The placement setters (parent, rotation, scale, facing, body height)
/// last until the effect goes back to the pool: OnSpawn restores the prefab's values, and
/// OnDespawn moves it back under the pool's parent, so a parent it followed no longer owns it.
/// </summary>
public abstract class Effect : ObjectPoolable
{
    private static uint lastSpawnId;

    /// <summary>
    /// The child lifted by SetBodyYPos; the effect's root stays on the ground. An effect without
    /// one (an empty effect) has nothing to lift.
    /// </summary>
    public Transform body;

    private Transform poolParent;
    private Vector3 defaultScale;
    private Quaternion defaultRotation;
    private Vector3 defaultBodyPosition;
    private uint spawnId;

    public bool IsSpawned { get; private set; }

    /// <summary>
    /// Facing: 1 right, -1 left (the sign of the value, 0 counting as right); flips the x scale.
    /// </summary>
    public float Direction
    {
        get => Mathf.Sign(transform.localScale.x);
        set
        {
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * Mathf.Sign(value);
            transform.localScale = scale;
        }
    }

    protected virtual void Awake()
    {
        poolParent = transform.parent;
        defaultScale = transform.localScale;
        defaultRotation = transform.localRotation;
        if (body) defaultBodyPosition = body.localPosition;
    }

    public override void OnSpawn()
    {
        spawnId = ++lastSpawnId;
        IsSpawned = true;
        transform.localScale = defaultScale;
        transform.localRotation = defaultRotation;
        if (body) body.localPosition = defaultBodyPosition;
    }

    public override void OnDespawn()
    {
        IsSpawned = false;
        transform.SetParent(poolParent, true);
    }

    /// <summary>
    /// Attaches the effect to parent, keeping its world position, so it follows the parent.
    /// </summary>
    public void SetParent(Transform parent)
    {
        transform.SetParent(parent, true);
    }

    /// <summary>
    /// Lifts the body to the height y above the effect's root. Returns this spawn's id, which
    /// differs for every spawn of every effect.
    /// </summary>
    public uint SetBodyYPos(float y)
    {
        if (body) body.localPosition = new Vector3(body.localPosition.x, y, body.localPosition.z);
        return spawnId;
    }

    public void SetRotation(Vector3 eulerAngles)
    {
        transform.eulerAngles = eulerAngles;
    }

    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }
}
