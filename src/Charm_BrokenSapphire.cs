/*
 * Counts down the level's time, then gives the avatar a barrier worth 100 absolute evasion that
 * the next evade uses up, after which the countdown restarts. The synced barrier flag, the stat
 * change and the OnEvade subscription are always switched together. The flag's hook spawns or ends
 * the barrier visual.
 */
using Mirror;
using UnityEngine;

public class Charm_BrokenSapphire : Charm_StatusInstance
{
    /// <summary>
    /// Seconds of waiting before the barrier returns; shorter at later indices.
    /// </summary>
    public int[] timeByLevel = new int[3] { 16, 12, 8 };

    private float currentTime;

    [SyncVar(hook = "OnEnabledEvasionBarrierChanged")]
    private bool enabledEvasionBarrier;

    public GameObject evasionBarrierFxPrefab;

    private SpriteFx evasionBarrierFx;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value = ((!showAllLevel) ? timeByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() : (timeByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + timeByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)));
        return new Loc.KeywordValue[1]
        {
            new Loc.KeywordValue("TIME", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        currentTime = timeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (enabledEvasionBarrier)
        {
            enabledEvasionBarrier = false;
            NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", -100);
            NetworkAvatar.OnEvade -= OnEvade;
        }
        // Pushes the countdown far into the future; OnEnabledEffect restarts it from the level's
        // time.
        currentTime = 99999f;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        int newTime = timeByLevel.SafeRandomAccess(LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp);
        // A level change can only shorten the wait: with 12 s left and a new time of 8, the wait
        // becomes 8; with 5 s left it stays 5.
        if (currentTime >= (float)newTime)
        {
            currentTime = newTime;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (!enabledEvasionBarrier)
        {
            currentTime -= Time.deltaTime;
            if (currentTime <= 0f)
            {
                enabledEvasionBarrier = true;
                NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", 100);
                NetworkAvatar.OnEvade += OnEvade;
            }
        }
    }

    /// <summary>
    /// Mirror hook for the synced flag. It first ends any existing visual, letting the circle
    /// animation finish when the visual uses one. If the barrier is now up, it then spawns a new
    /// visual attached to the avatar.
    /// </summary>
    public void OnEnabledEvasionBarrierChanged(bool oldValue, bool newValue)
    {
        if ((bool)evasionBarrierFx)
        {
            if ((bool)evasionBarrierFx.overrideAnimationTransition && evasionBarrierFx.overrideAnimationTransition is SpriteFxAnimation_AskardCircle spriteFxAnimation_AskardCircle)
            {
                spriteFxAnimation_AskardCircle.EndRequest = true;
            }
            else
            {
                evasionBarrierFx.Despawn();
            }
            evasionBarrierFx = null;
        }
        if (newValue)
        {
            evasionBarrierFx = SpriteFx.Pool.Spawn(evasionBarrierFxPrefab, NetworkAvatar.transform.position + new Vector3(0f, -0.001f, 0f), NetworkAvatar.gameObject);
            evasionBarrierFx.SetParent(NetworkAvatar.transform);
            evasionBarrierFx.SetBodyYPos(NetworkAvatar.TopdownActor.size.y * 0.5f);
        }
    }

    private void OnEvade(DamageInstance damageInstance)
    {
        // An evade whose instance already had 100% or more absolute evasion leaves the barrier
        // standing; only other evades use it up.
        if (damageInstance.absoluteEvasionPercent >= 100f)
        {
            Debug.Log("OnEvade ignore: absoluteEvasionPercent >= 100");
            return;
        }
        enabledEvasionBarrier = false;
        NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", -100);
        NetworkAvatar.OnEvade -= OnEvade;
        // Restarts the wait from the current level's full time.
        currentTime = timeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
    }
}
