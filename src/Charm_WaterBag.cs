/*
 * Grows the avatar's maximum MP each time MP is spent, up to a level-based cap. On the server an
 * MP use counts only when the cooldown is ready; a counted use adds a stack, restarts the
 * cooldown, spawns an effect on clients and updates the HUD counter. After every use that passes
 * the cooldown check, the stack is written to the current run's save under this item's instance
 * ID. UpdateStatus then rebuilds a MAX_MP status sized to the stack, and loading reads the stack
 * back from the save.
 */
using System;
using TMPro;
using SteamworksHeathenUnofficial.SteamworksNative;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Mirror;
public class Charm_WaterBag : Charm_Basic
{
    /// <summary>
    /// Cap on stacks per level index; the clamped stack count is the value given to the MAX_MP
    /// status.
    /// </summary>
    public int[] mpStackByLevel = new int[] { 10, 22, 35 };

    /// <summary>
    /// Minimum gap between counted MP uses; OnUpdate advances it on the server only.
    /// </summary>
    public Timer coolTime = new Timer(5, true);

    int currentStack;

    public GameObject fxPrefab;

    StatusInstance instance;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (showAllLevel == false)
        {
            value = mpStackByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("0.#");
        }
        else
        {
            value = mpStackByLevel.SafeRandomAccess().ToString("0.#") + "→" + mpStackByLevel.SafeRandomAccess(maxLevel).ToString();
        }
        return new Loc.KeywordValue[] { new Loc.KeywordValue("MP", value, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (isServer)
        {
            if (!coolTime.Check())
            {
                coolTime.AddTimer(Time.deltaTime);
            }

            // The fill shows the remaining cooldown: a Ratio of 0.4 draws 0.6.
            NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 1f - coolTime.Ratio);
        }
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // Starts full so that the first MP use after connecting counts.
        coolTime.Ratio = 1f;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        // Disconnecting zeroes the stack and, through UpdateStatus, removes the MAX_MP status.
        currentStack = 0;
        UpdateStatus();
    }

    override protected void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnMpUsedServerside += OnMpChangedServerside;

        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), currentStack.ToString());

        UpdateStatus();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnMpUsedServerside -= OnMpChangedServerside;

        if (instance != null)
        {
            instance.RemoveStatus();
            instance.ClearTarget();
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        UpdateStatus();
    }

    public override void SaveItemOnServer(ISaveData saveData)
    {
        base.SaveItemOnServer(saveData);

        // The key includes the item's instance ID, so several copies of this charm keep separate
        // stacks.
        saveData.SetInt("CharmSaveData_WaterBag_" + Item.InstanceID + "_Stack", currentStack);
    }

    public override void LoadItemOnServer(ISaveData saveData)
    {
        base.LoadItemOnServer(saveData);

        currentStack = saveData.GetInt("CharmSaveData_WaterBag_" + Item.InstanceID + "_Stack", 0);
    }

    void OnMpChangedServerside(int value)
    {
        if (NetworkAvatar.IsDead)
        {
            return;
        }
        // Only positive MP usage counts; zero or negative values are ignored.
        if (value <= 0)
        {
            return;
        }

        if (!coolTime.Check())
            return;

        int max = mpStackByLevel.SafeRandomAccess(CurrentLevelToIdx());

        // At the cap, a use still passes the cooldown check but adds nothing and leaves the
        // cooldown ready.
        if (currentStack < max)
        {
            currentStack++;

            RpcCreateFx();

            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), currentStack.ToString());
            NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());

            coolTime.Ratio = 0f;
        }

        // Saves and rebuilds the status whenever the cooldown was ready, even when no stack was
        // added.
        SaveItemOnServer(SaveManager.CurrentRun);

        UpdateStatus();
    }

    /// <summary>
    /// Always discards the previous status before creating a new one, so the bonus is never applied
    /// twice; with no stacks it stops after the removal.
    /// </summary>
    void UpdateStatus()
    {
        if (instance != null)
        {
            instance.RemoveStatus();
            instance.ClearTarget();
            instance = null;
        }

        if (this.currentStack <= 0)
        {
            return;
        }

        int max = mpStackByLevel.SafeRandomAccess(CurrentLevelToIdx());
        // The local copy is clamped to the current level's cap, so a stack of 30 after dropping to
        // a level whose cap is 22 grants 22, while the stored stack stays 30.
        int currentStack = Mathf.Clamp(this.currentStack, 0, max);
        instance = StatusDatabase.CreateStatusEntity("MAX_MP", currentStack);
        instance.SetTarget(NetworkAvatar);
        instance.ApplyStatus(true);
    }

    [ClientRpc]
    void RpcCreateFx()
    {
        if (fxPrefab)
        {
            // Spawns at a random offset within half a unit of the avatar.
            SpriteFx.Pool.Spawn(fxPrefab, NetworkAvatar.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.5f);
        }
    }
}
