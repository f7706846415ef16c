/// <summary>
/// Pooled object from the "FanaticFlame/FanaticFlame" resource. Only its pool is used; spawning and despawning
/// need nothing beyond the pool turning it on and off.
/// </summary>
public class FanaticFlame : ObjectPoolable
{
    public static SingleObjectPoolingFactory<FanaticFlame> Pool;

    public override void OnSpawn()
    {
    }

    public override void OnDespawn()
    {
    }
}
