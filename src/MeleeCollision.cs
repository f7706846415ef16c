/// <summary>
/// A melee hitbox, spawned through Pool from the "MeleeCollision" resources or any melee prefab.
/// </summary>
public class MeleeCollision : ProjectileBase
{
    public static ProjectileSpawner<MeleeCollision> Pool;
}
