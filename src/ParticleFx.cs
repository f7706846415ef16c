/// <summary>
/// Pooled particle effect, spawned by name from the "FXParticle" resources.
/// </summary>
public class ParticleFx : Effect
{
    public static ObjectPoolingFactory<ParticleFx> Pool;
}
