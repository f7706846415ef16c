// The start: does the engine's part of the first scene in code (its objects, the assets the code
// loads by path), then runs frames through the engine stand-in and prints what happens.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 60;

        RegisterPrefabs();

        GameObject loaderObject = new GameObject("GameDataLoader");
        loaderObject.AddComponent<GameDataLoader>();
        PrintLoaded();

        // A second loader in the scene destroys itself and tears nothing down.
        GameObject secondLoader = new GameObject("GameDataLoader (2)");
        secondLoader.AddComponent<GameDataLoader>();

        EngineLoop.RunFrames(frames, 1f / 60f);
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.00} s); second loader alive: {secondLoader != null}");

        UnityEngine.Object.Destroy(loaderObject);
        EngineLoop.RunFrame(1f / 60f);
        Console.WriteLine($"Loader destroyed; pools torn down: {SpriteFx.Pool == null && Bullet.Pool == null}, items left: {ItemDatabase.Count}");
        return 0;
    }

    /// <summary>The prefabs the loader's pools load by path.</summary>
    static void RegisterPrefabs()
    {
        Resources.Register("FXSilhouette/SilhouetteFx", Prefab<SilhouetteFx>("SilhouetteFx"));
        Resources.Register("FanaticFlame/FanaticFlame", Prefab<FanaticFlame>("FanaticFlame"));
        Resources.Register("Scroll", Prefab<Scroll>("Scroll"));
        Resources.Register("FX/EmptyFx", Prefab<SpriteFx>("EmptyFx"));
        Resources.Register("Bullet/Bullet", Prefab<Bullet>("Bullet"));
        Resources.Register("MeleeCollision/MeleeCollision", Prefab<MeleeCollision>("MeleeCollision"));
    }

    static GameObject prefabHolder;

    /// <summary>A prefab as a scene holds it: under an inactive holder, so it never wakes.</summary>
    static GameObject Prefab<T>(string name) where T : Component
    {
        if (prefabHolder == null)
        {
            prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
        }
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(prefabHolder.transform, false);
        if (typeof(Mirror.NetworkBehaviour).IsAssignableFrom(typeof(T))) prefab.AddComponent<Mirror.NetworkIdentity>();
        prefab.AddComponent<T>();
        return prefab;
    }

    static void PrintLoaded()
    {
        Console.WriteLine("Databases loaded:");
        Print("Race", RaceDatabase.Count); Print("Quest", QuestDatabase.Count); Print("Faction", FactionDatabase.Count);
        Print("Unit", UnitDatabase.Count); Print("FarmAbility", FarmAbilityDatabase.Count); Print("Miracle", MiracleDatabase.Count);
        Print("ActiveSkill", ActiveSkillDatabase.Count); Print("WeaponSkill", WeaponSkillDatabase.Count); Print("Status", StatusDatabase.Count);
        Print("Costume", CostumeDatabase.Count); Print("Weapon", WeaponDatabase.Count); Print("Keyword", KeywordDatabase.Count);
        Print("Item", ItemDatabase.Count); Print("Prop", PropDatabase.Count); Print("Tile", TileDatabase.Count);
        Print("StatusEffect", StatusEffectDatabase.Count); Print("SocialID", SocialIDDatabase.Count); Print("AvatarSpawn", AvatarSpawnDatabase.Count);
        Print("TreeShopItem", TreeShopItemDatabase.Count); Print("UIMinimapElementImage", UIMinimapElementImageDatabase.Count);
        Print("Switch", SwitchDatabase.Count); Print("Key", KeyDatabase.Count); Print("EffectHUD", EffectHUDDatabase.Count);
        Print("Passive", PassiveDatabase.Count); Print("HardMode", HardModeDatebase.Count); Print("Lore", LoreDatabase.Count);
        Console.WriteLine($"Pools made: SilhouetteFx={SilhouetteFx.Pool != null} FanaticFlame={FanaticFlame.Pool != null} Scroll={Scroll.Pool != null} "
            + $"ActiveSkill={ActiveSkill.Pool != null} Bullet={Bullet.Pool != null} MeleeCollision={MeleeCollision.Pool != null} "
            + $"SpriteFx={SpriteFx.Pool != null} FireSpark={FireSpark.Pool != null} ParticleFx={ParticleFx.Pool != null}");
    }

    static void Print(string name, int count) => Console.WriteLine($"  {name,-22}{count,4} entries");
}
