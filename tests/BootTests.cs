/*
 * Checks that a GameDataLoader fills the item, keyword and race databases and the effect pools,
 * that a second loader is removed while the data stays, and that destroying the first loader
 * empties them all.
 */
using UnityEngine;
using Xunit;

/// <summary>The first scene's GameDataLoader loads the databases and pools once.</summary>
public class BootTests : EngineTest
{
    [Fact]
    public void LoaderLoadsDatabasesAndPoolsAndTearsThemDown()
    {
        // Registered before the loader is added; a spawn of an unknown effect name below must
        // still return an object.
        Resources.Register("FX/EmptyFx", Prefab<SpriteFx>("EmptyFx"));
        GameObject loader = new GameObject("GameDataLoader");
        loader.AddComponent<GameDataLoader>();

        Assert.Equal("Flame Sword", ItemDatabase.FindItemById(1001).Name);
        Assert.Equal(3, KeywordDatabase.GetConstValue("PLAYERDEFAULTMP"));
        Assert.NotNull(RaceDatabase.FindById(0));
        Assert.NotNull(SpriteFx.Pool.Spawn("NoSuchFx", Vector3.zero));

        GameObject second = new GameObject("GameDataLoader");
        second.AddComponent<GameDataLoader>();
        EngineLoop.RunFrame(Frame);
        // Unity's overloaded == makes a destroyed object equal null, so the duplicate must be gone
        // after one frame.
        Assert.True(second == null);
        Assert.NotNull(ItemDatabase.FindItemById(1001));

        Object.Destroy(loader);
        EngineLoop.RunFrame(Frame);
        Assert.Null(SpriteFx.Pool);
        Assert.Null(FireSpark.Pool);
        Assert.Equal(0, ItemDatabase.Count);
    }
}
