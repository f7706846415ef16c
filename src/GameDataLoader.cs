/*
 * Sets up and tears down the game's shared static data. The first instance's Awake initializes the
 * databases and other static systems in a fixed order, then loads prefabs from Resources and
 * builds a pool for each pooled type. OnDestroy on that same instance clears and nulls each pool
 * and destroys the databases. A second loader destroys its own GameObject before touching any of
 * this, so one loader owns the static data at a time.
 */
using UnityEngine;

public class GameDataLoader : MonoBehaviour
{
    private static GameDataLoader instance;

    private void Awake()
    {
        // A duplicate loader removes itself and returns before any Initialize call, so nothing is
        // initialized twice.
        if (instance != null) { Destroy(gameObject); return; }
        instance = this;

        // Initialization runs in this order, so any database whose Initialize reads another must
        // stay below it.
        RaceDatabase.Initialize();
        QuestDatabase.Initialize();
        FactionDatabase.Initialize();
        UnitDatabase.Initialize();
        FarmAbilityDatabase.Initialize();
        MiracleDatabase.Initialize();
        ActiveSkillDatabase.Initialize();
        WeaponSkillDatabase.Initialize();
        StatusDatabase.Initialize();

        CostumeDatabase.Initialize();
        WeaponDatabase.Initialize();
        KeywordDatabase.Initialize();
        ItemDatabase.Initialize();
        PropDatabase.Initialize();
        TileDatabase.Initialize();
        StatusEffectDatabase.Initialize();
        SocialIDDatabase.Initialize();

        AvatarSpawnDatabase.Initialize();
        TreeShopItemDatabase.Initialize();

        UIMinimapElementImageDatabase.Initialize();

        SwitchDatabase.Initialize();
        KeyDatabase.Initialize();

        EffectHUDDatabase.Initialize();

        PassiveDatabase.Initialize();

        HardModeDatebase.Initialize();

        LoreDatabase.Initialize();

        Safe.Initialize();

        DamageInstance.Initialize();

        TopdownSpatialHash.Initialize();
        TopdownRigidbody.Initialize();

        // Resources.Load returns null for a missing path, and the pool would then receive a null
        // prefab.
        GameObject fxSilhouetteObject = Resources.Load<GameObject>("FXSilhouette/SilhouetteFx");
        SilhouetteFx.Pool = new SingleObjectPoolingFactory<SilhouetteFx>();
        SilhouetteFx.Pool.Initialize(null, fxSilhouetteObject);

        GameObject fanaticFlameObject = Resources.Load<GameObject>("FanaticFlame/FanaticFlame");
        FanaticFlame.Pool = new SingleObjectPoolingFactory<FanaticFlame>();
        FanaticFlame.Pool.Initialize(null, fanaticFlameObject);

        GameObject magicObject = Resources.Load<GameObject>("Scroll");
        Scroll.Pool = new SingleObjectPoolingFactory<Scroll>();
        Scroll.Pool.Initialize(null, magicObject);

        // LoadAll gathers every GameObject under the folder, and each spawner receives the whole
        // array.
        GameObject[] prefabsMagic = Resources.LoadAll<GameObject>("Magic");
        ActiveSkill.Pool = new ActiveSkillSpawner<ActiveSkill>();
        ActiveSkill.Pool.Initialize(prefabsMagic);

        GameObject[] prefabsBullet = Resources.LoadAll<GameObject>("Bullet");
        Bullet.Pool = new ProjectileSpawner<Bullet>();
        Bullet.Pool.Initialize(prefabsBullet);

        GameObject[] prefabsMelee = Resources.LoadAll<GameObject>("MeleeCollision");
        MeleeCollision.Pool = new ProjectileSpawner<MeleeCollision>();
        MeleeCollision.Pool.Initialize(prefabsMelee);

        GameObject[] prefabsFX = Resources.LoadAll<GameObject>("FX");
        SpriteFx.Pool = new ObjectPoolingFactory<SpriteFx>();
        SpriteFx.Pool.Initialize(null, prefabsFX, "EmptyFx");

        GameObject[] prefabsFireSpark = Resources.LoadAll<GameObject>("FireSpark");
        FireSpark.Pool = new ObjectPoolingFactory<FireSpark>();
        FireSpark.Pool.Initialize(null, prefabsFireSpark, "");

        GameObject[] prefabsParticle = Resources.LoadAll<GameObject>("FXParticle");
        ParticleFx.Pool = new ObjectPoolingFactory<ParticleFx>();
        ParticleFx.Pool.Initialize(null, prefabsParticle, "");
    }

    private void OnDestroy()
    {
        // Only the loader that did the setup tears it down; destroying a rejected duplicate fails
        // this check and leaves the shared state intact.
        if (instance == this)
        {
            instance = null;

            // Each pool is cleared before its static reference is nulled, so code that reads Pool
            // after this point finds null.
            SilhouetteFx.Pool.Clear();
            SilhouetteFx.Pool = null;

            FanaticFlame.Pool.Clear();
            FanaticFlame.Pool = null;

            Scroll.Pool.Clear();
            Scroll.Pool = null;

            ActiveSkill.Pool.Clear();
            ActiveSkill.Pool = null;

            Bullet.Pool.Clear();
            Bullet.Pool = null;

            MeleeCollision.Pool.Clear();
            MeleeCollision.Pool = null;

            SpriteFx.Pool.Clear();
            SpriteFx.Pool = null;

            FireSpark.Pool.Clear();
            FireSpark.Pool = null;

            ParticleFx.Pool.Clear();
            ParticleFx.Pool = null;

            RaceDatabase.Destroy();
            QuestDatabase.Destroy();
            FactionDatabase.Destroy();
            UnitDatabase.Destroy();
            FarmAbilityDatabase.Destroy();
            CostumeDatabase.Destroy();
            MiracleDatabase.Destroy();
            ActiveSkillDatabase.Destroy();
            WeaponSkillDatabase.Destroy();
            StatusDatabase.Destroy();
            WeaponDatabase.Destroy();
            KeywordDatabase.Destroy();
            ItemDatabase.Destroy();
            PropDatabase.Destroy();
            TileDatabase.Destroy();
            StatusEffectDatabase.Destroy();
            SocialIDDatabase.Destroy();

            AvatarSpawnDatabase.Destroy();
            TreeShopItemDatabase.Destroy();

            UIMinimapElementImageDatabase.Destroy();

            SwitchDatabase.Destroy();
            KeyDatabase.Destroy();

            EffectHUDDatabase.Destroy();

            PassiveDatabase.Destroy();

            HardModeDatebase.Destroy();

            LoreDatabase.Destroy();

            Safe.Destroy();

            DamageInstance.Destroy();

            TopdownSpatialHash.Destroy();
            TopdownRigidbody.Destroy();
        }
    }
}
