/// <summary>
/// Pooled object from the "FireSpark" resources. Only its pool is used; spawning and despawning
/// need nothing beyond the pool turning it on and off.
/// </summary>
public class FireSpark : ObjectPoolable
{
    public static ObjectPoolingFactory<FireSpark> Pool;

    public override void OnSpawn()
    {
    }

    public override void OnDespawn()
    {
    }
}
