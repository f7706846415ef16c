/// <summary>
/// A pooled piece of the UI layer (a ground warning, ...): IsSpawned holds while it is out of the
/// pool.
/// </summary>
public abstract class UI_ObjectPoolable : ObjectPoolable
{
    public bool IsSpawned { get; private set; }

    public override void OnSpawn()
    {
        IsSpawned = true;
    }

    public override void OnDespawn()
    {
        IsSpawned = false;
    }
}
