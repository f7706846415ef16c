/*
 * Starts a host with no auto-created player, then checks two spawners. A pooling factory places an
 * instance at the given point, records itself as the instance's parent and registers it with the
 * server, and the instance is gone a frame after Despawn. An active-skill spawner builds a table
 * of prefabs by name, calls the skill's OnSpawn and Despawn overrides, throws for an unknown name
 * and rejects a prefab list that repeats a name.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The network pool and the active-skill spawner.</summary>
public class PoolingTests : EngineTest
{
    /// <summary>
    /// Logs each hook call, so the test can read which hook ran last and whether OnSpawn saw
    /// isServer.
    /// </summary>
    class PooledThing : NetworkObjectPoolable
    {
        public readonly List<string> calls = new List<string>();
        public override void OnSpawn() => calls.Add("spawn:" + isServer);
        public override void OnDespawn() => calls.Add("despawn");
    }

    /// <summary>
    /// Only flags which hooks ran, so the spawner's own calls can be checked.
    /// </summary>
    class Fireball : ActiveSkill
    {
        public bool spawned, despawned;
        public override void OnSpawn() => spawned = true;
        public override void Despawn() => despawned = true;
    }

    public PoolingTests()
    {
        NetworkManager manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // With this off, starting the host spawns no player object, so only the instances under
        // test are spawned.
        manager.autoCreatePlayer = false;
        manager.StartHost();
    }

    [Fact]
    public void NetworkPoolSpawnsAnInstanceAndDestroysItOnDespawn()
    {
        NetworkSingleObjectPoolingFactory factory = new NetworkSingleObjectPoolingFactory();
        // The first argument is passed as null; the factory is given only the prefab.
        factory.Initialize(null, Prefab<PooledThing>("Thing"));

        PooledThing thing = (PooledThing)factory.Spawn(new Vector3(2, 3, 0));
        Assert.Equal(new Vector3(2, 3, 0), thing.transform.position);
        // Assert.Same checks the parent link points to this exact factory object.
        Assert.Same(factory, thing.parent);
        Assert.True(NetworkServer.spawned.ContainsKey(thing.netId));

        thing.Despawn();
        // One frame runs before the null check because Unity destroys objects at the end of a
        // frame, and a destroyed object compares equal to null only after that.
        EngineLoop.RunFrame(Frame);
        Assert.Equal("despawn", thing.calls[^1]);
        Assert.True(thing == null);
    }

    [Fact]
    public void SkillSpawnerSpawnsByNameAndRejectsUnknownAndDuplicateNames()
    {
        ActiveSkillSpawner<ActiveSkill> spawner = new ActiveSkillSpawner<ActiveSkill>();
        GameObject prefab = Prefab<Fireball>("Fireball");
        // The prefab's name, "Fireball", is the key that Spawn looks up.
        spawner.Initialize(new[] { prefab });

        Fireball fireball = (Fireball)spawner.Spawn("Fireball", Vector3.one);
        Assert.True(fireball.spawned);
        Assert.Equal(Vector3.one, fireball.transform.position);
        Assert.True(NetworkServer.spawned.ContainsKey(fireball.netId));

        spawner.Despawn(fireball);
        EngineLoop.RunFrame(Frame);
        Assert.True(fireball.despawned);
        Assert.True(fireball == null);

        // No prefab named "Icebolt" was given to Initialize, so the lookup throws
        // KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => spawner.Spawn("Icebolt", Vector3.zero));
        // The same prefab passed twice gives two entries with one name, and Initialize throws
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => spawner.Initialize(new[] { prefab, prefab }));
    }
}
