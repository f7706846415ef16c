using System;
using Mirror;

/// <summary>
/// Base of the magic skills spawned through Pool from the "Magic" resources. OnSpawn starts the
/// skill, Despawn ends it before the spawner destroys it on the server, and OnCreateProjectile
/// is raised with each projectile the skill creates.
/// </summary>
public abstract class ActiveSkill : NetworkBehaviour
{
    public static ActiveSkillSpawner<ActiveSkill> Pool;

    public Action<ProjectileBase> OnCreateProjectile;

    public abstract void OnSpawn();
    public abstract void Despawn();
}
