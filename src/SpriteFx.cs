/// <summary>
/// Pooled sprite effect, spawned by prefab or by name from the "FX" resources.
/// </summary>
public class SpriteFx : Effect
{
    public static ObjectPoolingFactory<SpriteFx> Pool;
}
