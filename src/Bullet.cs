/// <summary>
/// A flying projectile, spawned through Pool from the "Bullet" resources or any bullet prefab.
/// </summary>
public class Bullet : ProjectileBase
{
    public static ProjectileSpawner<Bullet> Pool;
}
