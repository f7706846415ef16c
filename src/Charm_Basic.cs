using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The base of every charm: the effect object that an item of type Charm puts on its avatar while
/// it lies in a GridInventory. The inventory connects it to the avatar, places it at (xIdx, yIdx)
/// and refreshes it after each write. Its level is the inventory's level at its cell, capped at
/// maxLevel; its effect is on while the inventory's charms are globally active and its cell is not
/// disabled. Subclasses put their effect in OnEnabledEffect, OnDisabledEffect and OnUpdatedLevel
/// (called while the effect is on), their per-frame work in OnUpdate (server, while the effect is
/// on) and Update_Client, their hold on the avatar's weapon in ActivateWeapon and
/// OnWeaponActivated, and describe it in BuildKeywords.
/// </summary>
public class Charm_Basic : NetworkBehaviour
{
    [Header("Charm")]
    public int maxLevel = 3;
    public bool isUniqueEffect;
    public List<ItemEntity> connectedUniqueItems = new List<ItemEntity>();
    public sbyte xIdx;
    public sbyte yIdx;

    [SyncVar] public UnitAvatar avatar;
    public UnitAvatar NetworkAvatar { get => avatar; set => avatar = value; }

    private int instanceID = -1;
    private int currentLevel;

    public bool IsEffectEnabled { get; private set; }
    /// <summary>The level the grid gives this charm's cell, before the cap at maxLevel.</summary>
    public int DisplayedLevel { get; private set; }

    /// <summary>The inventory of the connected avatar.</summary>
    public GridInventory Inventory => NetworkAvatar ? NetworkAvatar.GetComponent<GridInventory>() : null;

    /// <summary>The inventory slot that holds this charm.</summary>
    public NewItemOwnInstance Item => Inventory ? Inventory.FindItemByCharm(this) : null;

    /// <summary>The weapon controller of the connected avatar.</summary>
    public WeaponControllerSimple WeaponController => NetworkAvatar ? NetworkAvatar.GetComponent<WeaponControllerSimple>() : null;

    public static Color GetPositiveColor(int virtualLevelOffset)
    {
        return virtualLevelOffset > 0 ? Color.green : Color.white;
    }

    public Color GetNegativeColor(int virtualLevelOffset)
    {
        return virtualLevelOffset > 0 ? Color.red : Color.white;
    }

    public int LevelToIdx(int level)
    {
        return Mathf.Clamp(level, 0, maxLevel);
    }

    public int CurrentLevelToIdx()
    {
        return LevelToIdx(currentLevel);
    }

    public string GetCharmHUDID()
    {
        return "Charm_" + instanceID;
    }

    public void Connect(UnitAvatar unitAvatar, int instanceID)
    {
        NetworkAvatar = unitAvatar;
        this.instanceID = instanceID;
        OnConnected(instanceID);
        WeaponControllerSimple controller = WeaponController;
        if (controller)
        {
            controller.OnWeaponEquippeedServerside += ActivateWeapon;
            ActivateWeapon(controller.currentWeapon);
        }
    }

    public void Disconnect()
    {
        if (IsEffectEnabled)
        {
            IsEffectEnabled = false;
            OnDisabledEffect();
        }
        OnDisconnected();
        if (WeaponController)
        {
            WeaponController.OnWeaponEquippeedServerside -= ActivateWeapon;
        }
        NetworkAvatar = null;
    }

    /// <summary>
    /// Reads the level and the enable state from the inventory's matrices at this charm's cell and
    /// calls the effect hooks for what changed.
    /// </summary>
    public void RefreshCharm()
    {
        GridInventory inventory = Inventory;
        if (!inventory)
        {
            return;
        }
        ItemPosition pos = new ItemPosition(xIdx, yIdx);
        int cap = inventory.maxLevelMatrix.TryGetValue(pos, out int max) && max >= 0 ? max : maxLevel;
        DisplayedLevel = inventory.levelMatrix.TryGetValue(pos, out int l) ? l : 0;
        int level = Mathf.Min(DisplayedLevel, cap);
        bool enable = inventory.enableCharmEffects && inventory.globalActiveValue > 0
                      && !(inventory.disableMatrix.TryGetValue(pos, out int disable) && disable > 0);
        if (IsEffectEnabled && !enable)
        {
            IsEffectEnabled = false;
            OnDisabledEffect();
        }
        if (level != currentLevel)
        {
            int oldLevel = currentLevel;
            currentLevel = level;
            if (IsEffectEnabled)
            {
                OnUpdatedLevel(oldLevel, level);
            }
        }
        if (!IsEffectEnabled && enable)
        {
            IsEffectEnabled = true;
            OnEnabledEffect();
            if (WeaponController && WeaponController.currentWeapon)
            {
                OnWeaponActivated(WeaponController.currentWeapon);
            }
        }
    }

    /// <summary>The combo categories this charm counts for.</summary>
    public virtual IEnumerable<string> GetItemCategory()
    {
        NewItemOwnInstance item = Item;
        return item != null ? item.Entity.categories : new List<string>();
    }

    /// <summary>The categories an item with this charm can count for (read on the prefab).</summary>
    public IEnumerable<string> GetPossibleCategory(ItemEntity entity)
    {
        return entity.categories;
    }

    /// <summary>How many effect lines the item text has (GetEffectString's idx): one, its description.</summary>
    public virtual int GetEffectStringCount()
    {
        return 1;
    }

    /// <summary>The effect line idx of the item text: the item's description with this charm's keywords.</summary>
    public virtual string GetEffectString(int idx, int level, int virtualLevelOffset, bool showAllLevel)
    {
        NewItemOwnInstance item = Item;
        return item != null ? Loc.Convert(item.Entity.aFlavorText.ToString(), BuildKeywords(NetworkAvatar, level, virtualLevelOffset, showAllLevel, false)) : "";
    }

    /// <summary>The weapon skill the charm grants, if any.</summary>
    public virtual WeaponSkillEntity ContainsWeaponSkill => null;

    /// <summary>The cells a partner charm must fill; null when there is none to show.</summary>
    public virtual CharmConnectionData[] GetConnectedCharmPositions()
    {
        return null;
    }

    public virtual Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new Loc.KeywordValue[0];
    }

    public virtual void CreateEffectHUD()
    {
        NetworkAvatar.CreateEffectHUD(Item?.Entity.name, GetCharmHUDID());
    }

    public void RemoveEffectHUD()
    {
        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID());
    }

    public virtual Sprite GetCustomIcon(ItemPosition pos, bool isIsntance)
    {
        return null;
    }

    public virtual int GetSubIconCount()
    {
        return 0;
    }

    public virtual Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
    {
        return null;
    }

    public virtual Vector2 GetSubIconImageOffset(int index)
    {
        return Vector2.zero;
    }

    public virtual void SaveItemOnServer(ISaveData saveData)
    {
    }

    public virtual void LoadItemOnServer(ISaveData saveData)
    {
    }

    public virtual void OnPreSetEffectRefreshed()
    {
    }

    public virtual void OnCharmEffectRefreshed()
    {
    }

    protected virtual void OnConnected(int instanceID)
    {
    }

    protected virtual void OnDisconnected()
    {
    }

    protected virtual void OnEnabledEffect()
    {
    }

    protected virtual void OnDisabledEffect()
    {
    }

    protected virtual void OnUpdatedLevel(int oldLevel, int newLevel)
    {
    }

    protected virtual void OnUpdate()
    {
    }

    /// <summary>Called with the avatar's weapon when it is equipped or changed; the effect hears of it while enabled.</summary>
    protected virtual void ActivateWeapon(WeaponSimple weapon)
    {
        if (IsEffectEnabled && weapon)
        {
            OnWeaponActivated(weapon);
        }
    }

    protected virtual void OnWeaponActivated(WeaponSimple weapon)
    {
    }

    protected virtual void Update_Client()
    {
    }

    protected virtual void Update()
    {
        if (isServer && NetworkAvatar && IsEffectEnabled)
        {
            OnUpdate();
        }
        if (isClient)
        {
            Update_Client();
        }
    }
}
