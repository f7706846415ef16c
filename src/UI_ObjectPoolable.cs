/// <summary>
/// A pooled object of the UI (a warning, a marker), spawned and despawned through UIManager.Pool;
/// IsSpawned tells whether it is out of the pool.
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
