using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene, a fresh engine clock, the same random seed and its own save folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected const float Frame = 1f / 60f;

    protected EngineTest()
    {
        EngineLoop.Reset();
        // The engine's random draws (attack patterns, spreads) start alike in every test.
        UnityEngine.Random.InitState(1);
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
    }

    public void Dispose() => EngineLoop.Reset();

    /// <summary>A prefab as a scene holds it: under an inactive holder, so it never wakes.</summary>
    protected static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform, false);
        if (typeof(Mirror.NetworkBehaviour).IsAssignableFrom(typeof(T))) prefab.AddComponent<Mirror.NetworkIdentity>();
        prefab.AddComponent<T>();
        return prefab;
    }
}
