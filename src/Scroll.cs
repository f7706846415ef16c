/// <summary>
/// Pooled object from the "Scroll" resource. Only its pool is used; spawning and despawning
/// need nothing beyond the pool turning it on and off.
/// </summary>
public class Scroll : ObjectPoolable
{
    public static SingleObjectPoolingFactory<Scroll> Pool;

    public override void OnSpawn()
    {
    }

    public override void OnDespawn()
    {
    }
}
