/*
 * Gives the owning avatar a flat AllDamageBonus based on the charms in the eight inventory cells
 * around this item. Each neighbour contributes its displayed level, capped at its max level, times
 * this charm's per-level factor. currentDamageBonus records exactly what has been added to the
 * stat. ClearDamageBonus can then remove it before a recount whenever the effect is enabled,
 * disabled or refreshed, or the level changes. On the client, a visual object is parented to the
 * avatar's body while the effect is on and parked at x = -999 otherwise.
 */
using System;
using UnityEngine;

public class Charm_NearLevelDamage : Charm_StatusInstance
{
	/// <summary>
	/// Offsets for the four orthogonal and four diagonal neighbours of a grid cell.
	/// </summary>
	private static ItemPosition[] directions = new ItemPosition[8]
	{
		new ItemPosition(-1, 0),
		new ItemPosition(1, 0),
		new ItemPosition(0, -1),
		new ItemPosition(0, 1),
		new ItemPosition(-1, -1),
		new ItemPosition(1, -1),
		new ItemPosition(-1, 1),
		new ItemPosition(1, 1)
	};

	[Header("Visual")]
	public GameObject visualPrefab;

	public GameObject visualObject;

	public float[] allDamageBonusByLevel = new float[4] { 0f, 1f, 1f, 2f };

	public float localPosition = 0.375f;

	private UnitAvatar attached;

	private int currentDamageBonus;

	private void Start()
	{
		if (visualPrefab != null)
		{
			// Starts parked at x = -999 until Update_Client attaches it to an avatar.
			visualObject = UnityEngine.Object.Instantiate(visualPrefab, new Vector3(-999f, 0f), Quaternion.identity);
		}
	}

	private void OnDestroy()
	{
		if (visualObject != null)
		{
			UnityEngine.Object.Destroy(visualObject);
			visualObject = null;
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		if (visualObject == null)
		{
			return;
		}
		UnitAvatar unitAvatar = NetworkAvatar;
		if (!base.IsEffectEnabled)
		{
			unitAvatar = null;
		}
		// Reparents only when the target changes, raising the visual by localPosition on the body,
		// or sending it back to x = -999 when the effect is off.
		if (attached != unitAvatar)
		{
			attached = unitAvatar;
			if (attached != null)
			{
				visualObject.transform.SetParent(attached.TopdownActor.body, worldPositionStays: false);
				visualObject.transform.localPosition = new Vector3(0f, localPosition);
			}
			else
			{
				visualObject.transform.SetParent(null, worldPositionStays: false);
				visualObject.transform.localPosition = new Vector3(-999f, 0f);
			}
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = allDamageBonusByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0.#;-0.#");
		}
		else
		{
			string text2 = allDamageBonusByLevel.SafeRandomAccess(0).ToString("+0.#;-0.#");
			text = text2 + "→" + allDamageBonusByLevel.SafeRandomAccess(maxLevel).ToString("0.#");
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("DAMAGE", text, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		ClearDamageBonus();
		UpdateDamageBonus();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		ClearDamageBonus();
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		ClearDamageBonus();
		if (base.IsEffectEnabled)
		{
			UpdateDamageBonus();
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if (base.IsEffectEnabled)
		{
			UpdateDamageBonus();
		}
	}

	private void ClearDamageBonus()
	{
		if (currentDamageBonus != 0)
		{
			NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -currentDamageBonus);
			currentDamageBonus = 0;
		}
	}

	private void UpdateDamageBonus()
	{
		float damageBonus = 0f;
		ItemPosition myPos = new ItemPosition(base.Item.XIdx, base.Item.YIdx);
		ItemPosition[] array = directions;
		for (int i = 0; i < array.Length; i++)
		{
			ItemPosition offset = array[i];
			ItemPosition pos = myPos + offset;
			NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(pos);
			if (newItemOwnInstance != null && (bool)newItemOwnInstance.Charm)
			{
				Charm_Basic charm = newItemOwnInstance.Charm;
				int neighbourLevel = Mathf.Min(charm.DisplayedLevel, charm.maxLevel);
				// The factor comes from this charm's level, not the neighbour's. With factor 1,
				// neighbours at levels 2 and 3 add 5, and levels above a neighbour's maxLevel are
				// ignored.
				damageBonus += allDamageBonusByLevel.SafeRandomAccess(CurrentLevelToIdx()) * (float)neighbourLevel;
			}
		}
		// The float sum is floored, so a factor of 1.5 with one level-1 neighbour gives 1. The
		// stat is touched only when this whole-number bonus changes.
		int num3 = Mathf.FloorToInt(damageBonus);
		if (num3 != currentDamageBonus)
		{
			if (currentDamageBonus != 0)
			{
				NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -currentDamageBonus);
			}
			currentDamageBonus = num3;
			if (currentDamageBonus != 0)
			{
				NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, currentDamageBonus);
			}
		}
	}
}
