/*
 * Keeps one AutoMagicCaster alive while the charm is enabled. It passes the caster the owner and,
 * if present, the enabled Charm_Magic in the slot at Item.YIdx + 1 whose magic is a bolt skill.
 * The caster's interval comes from cooldownByLevel on enable and on every level change, and a
 * refresh re-checks the neighbouring slot. When no such bolt is there, the charm reports that slot
 * as a wanted connection with a magic icon; when one is, the bolt's icon is shown as the charm's
 * sub-icon.
 */
using Heathen.Steamworks;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_AutoMagic : Charm_Basic
{
    public GameObject casterPrefab;

    /// <summary>
    /// Caster interval per level index, read with clamping.
    /// </summary>
    public float[] cooldownByLevel = new float[4]
    {
        5f,
        4f,
        3f,
        1.5f
    };

    private AutoMagicCaster casterObject;

    public Sprite magicCharmIconSprite;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string text;
        if (!showAllLevel)
        {
            text = cooldownByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            text = cooldownByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + cooldownByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[1]
        {
            new KeywordValue("COOLDOWN", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // The caster appears at the charm's transform, and its interval and linked magic are set
        // before NetworkServer.Spawn.
        GameObject obj = Object.Instantiate(casterPrefab, base.transform.position, Quaternion.identity);
        casterObject = obj.GetComponent<AutoMagicCaster>();
        casterObject.castIntervalTimer.time = cooldownByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        UpdateMagic();
        NetworkServer.Spawn(obj);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // The guard lets a disable pass when no caster is live. Clearing the field makes
        // UpdateMagic and OnUpdatedLevel do nothing until the next enable.
        if ((bool)casterObject)
        {
            NetworkServer.Destroy(casterObject.gameObject);
            casterObject = null;
        }
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        UpdateMagic();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // Only a live caster is retimed; the next enable reads the current level again anyway.
        if ((bool)casterObject)
        {
            int idx = LevelToIdx(newLevel);
            casterObject.castIntervalTimer.time = cooldownByLevel.SafeRandomAccess(idx, ArrayExtensions.ERandomAccessType.Clamp);
        }
    }

    private void UpdateMagic()
    {
        if (!casterObject)
        {
            return;
        }
        // The slot checked is the same column one row on (YIdx + 1). GetConnectedCharmPositions
        // and GetSubIconImage use the same test.
        NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx, (sbyte)(Item.YIdx + 1)));
        Charm_Magic charm_Magic = null;
        if (newItemOwnInstance != null && (bool)newItemOwnInstance.Charm && newItemOwnInstance.Charm.IsEffectEnabled && newItemOwnInstance.Charm is Charm_Magic { ContainedMagic: var containedMagic } && containedMagic.magicPrefab.GetComponent<ActiveSkill>() is ActiveSkill_Bolt)
        {
            charm_Magic = newItemOwnInstance.Charm as Charm_Magic;
        }
        // Initialize always runs, with null when the slot holds no enabled bolt Charm_Magic, so a
        // removed or swapped neighbour unlinks the caster.
        casterObject.Initialize(NetworkAvatar, charm_Magic);
        Inventory.UpdatePing(Item.Position);
    }

    /// <summary>
    /// Returns null, meaning no connection hint, when the charm is disabled or already linked.
    /// Otherwise it returns one entry pointing at the slot the bolt charm must fill.
    /// </summary>
    public override CharmConnectionData[] GetConnectedCharmPositions()
    {
        if (!IsEffectEnabled)
        {
            return null;
        }
        NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx, (sbyte)(Item.YIdx + 1)));
        if (newItemOwnInstance != null && (bool)newItemOwnInstance.Charm && newItemOwnInstance.Charm.IsEffectEnabled && newItemOwnInstance.Charm is Charm_Magic { ContainedMagic: var containedMagic } && containedMagic.magicPrefab.GetComponent<ActiveSkill>() is ActiveSkill_Bolt)
        {
            return null;
        }
        return new CharmConnectionData[1]
        {
            new CharmConnectionData(magicCharmIconSprite, new Vector2Int(Item.XIdx, Item.YIdx + 1))
        };
    }

    public override int GetSubIconCount()
    {
        return 1;
    }

    /// <summary>
    /// Only live inventory instances with an owner show a sub-icon: the bolt magic's icon from the
    /// slot at pos.y + 1, otherwise nothing.
    /// </summary>
    public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
    {
        if (!isInstance)
        {
            return null;
        }
        if (!NetworkAvatar)
        {
            return null;
        }
        NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(pos.x, (sbyte)(pos.y + 1)));
        if (newItemOwnInstance != null && (bool)newItemOwnInstance.Charm && newItemOwnInstance.Charm.IsEffectEnabled && newItemOwnInstance.Charm is Charm_Magic { ContainedMagic: var containedMagic } && containedMagic.magicPrefab.GetComponent<ActiveSkill>() is ActiveSkill_Bolt)
        {
            return containedMagic.icon;
        }
        return null;
    }

    public override Vector2 GetSubIconImageOffset(int index)
    {
        return new Vector2(4f, -4f);
    }
}
