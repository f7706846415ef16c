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

    protected static void Run(float seconds) => EngineLoop.RunFrames(Mathf.RoundToInt(seconds / Frame), Frame);

    /// <summary>The avatar's blow on the target in a fight: out of safe mode, the target's shield of reason broken before, as the first four blows break it.</summary>
    protected static EApplyDamageResult Strike(PlayerAvatar avatar, CombatBehaviour target, float damage, int staggerLevel = 0, EDamageType damageType = EDamageType.Normal)
    {
        avatar.SetSafeMode(false);
        if (target is UnitAvatar unit) DungeonManager.Instance.protectionOfRationalTable[unit] = 4;
        return target.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", target.transform.position, avatar.GetHostileFactionLayers(), damage, damageType, EDamageFromType.DirectAttack, Vector2.right, staggerLevel));
    }

    /// <summary>The player presses interact for one frame.</summary>
    protected static void PressInteract()
    {
        PlayerInputController.Instance.interactAction.Set(1f);
        EngineLoop.RunFrame(Frame);
        PlayerInputController.Instance.interactAction.Set(0f);
    }

    /// <summary>The player stands at the point and, a frame later, presses interact.</summary>
    protected static void InteractAt(PlayerAvatar avatar, Vector3 point)
    {
        avatar.transform.position = point;
        EngineLoop.RunFrame(Frame);
        PressInteract();
    }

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

/// <summary>
/// The lobby's square as the start builds it, with the player chosen and standing in it.
/// </summary>
public abstract class SquareTest : EngineTest
{
    protected readonly PlayerInputController input;
    protected readonly PlayerAvatar avatar;
    protected readonly Transform square;

    protected SquareTest()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        input = PlayerInputController.Instance;
        EngineLoop.RunFrames(90, Frame);
        square = FloorGenerator.FloorGenerators.Find(f => f.name.StartsWith("RabbitTown_Square")).transform;
    }

    /// <summary>The player walks up to the NPC and presses interact.</summary>
    protected Transform TalkTo(string npc)
    {
        Transform target = square.Find(npc);
        InteractAt(avatar, target.position + new Vector3(0, -0.7f));
        return target;
    }
}
