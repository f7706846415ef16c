/*
 * Adds a bonus to one elemental damage stat and a matching entry from oppositeStat to the other,
 * chosen by the item's column. An item at column index 2 or below boosts leftStatName, and one
 * further right boosts rightStatName. AddStat stores the exact amounts it applies and RemoveStat
 * subtracts those same amounts, so level changes and refreshes run the pair to re-evaluate
 * position and level. The added flag prevents a second application. GetCustomIcon shows the side's
 * icon for live instances.
 */
using UnityEngine;

public class Charm_FireIce : Charm_Basic
{
	[Header("UI Icon")]
	public Sprite leftIcon;

	public Sprite rightIcon;

	private bool added;

	private int leftStatAdded;

	private int rightStatAdded;

	public int[] mainStat = new int[6] { 2, 4, 6, 9, 11, 15 };

	/// <summary>
	/// Paired by index with mainStat; the defaults are its negatives, so the side that is not
	/// boosted loses the same amount.
	/// </summary>
	public int[] oppositeStat = new int[6] { -2, -4, -6, -9, -11, -15 };

	public ECustomStat leftStatName = ECustomStat.FireDamage;

	public ECustomStat rightStatName = ECustomStat.IceDamage;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = ArrayExtensions.SafeRandomAccess(mainStat, LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			// Here only the first figure gets a sign format, so the result reads like "+2→15".
			text = ArrayExtensions.SafeRandomAccess(mainStat, 0).ToString("+0;-#") + "→" + ArrayExtensions.SafeRandomAccess(mainStat, maxLevel);
		}
		string text2;
		if (!showAllLevel)
		{
			text2 = ArrayExtensions.SafeRandomAccess(oppositeStat, LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			text2 = ArrayExtensions.SafeRandomAccess(oppositeStat, 0).ToString("+0;-#") + "→" + ArrayExtensions.SafeRandomAccess(oppositeStat, maxLevel);
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("MAIN", text, GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("OPPOSITE", text2, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		AddStat();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		RemoveStat();
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		RemoveStat();
		AddStat();
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		if (IsEffectEnabled)
		{
			RemoveStat();
			AddStat();
		}
	}

	private void AddStat()
	{
		if (added)
		{
			return;
		}
		Debug.Log("아이템 위치 검사");
		bool isLeft;
		// Column indexes 0 to 2 count as left; 3 and above count as right.
		if (base.Item.XIdx <= 2)
		{
			isLeft = true;
		}
		else
		{
			isLeft = false;
		}
		added = true;
		Debug.Log("스탯 지정 : 방향은 " + (isLeft ? "왼쪽" : "오른쪽"));
		if (isLeft)
		{
			// For example, on the left side at level index 2 with default settings, fire damage
			// gets +6 and ice damage gets −6.
			leftStatAdded = ArrayExtensions.SafeRandomAccess(mainStat, CurrentLevelToIdx());
			rightStatAdded = ArrayExtensions.SafeRandomAccess(oppositeStat, CurrentLevelToIdx());
		}
		else
		{
			leftStatAdded = ArrayExtensions.SafeRandomAccess(oppositeStat, CurrentLevelToIdx());
			rightStatAdded = ArrayExtensions.SafeRandomAccess(mainStat, CurrentLevelToIdx());
		}
		NetworkAvatar.AddCustomStat(leftStatName, leftStatAdded);
		NetworkAvatar.AddCustomStat(rightStatName, rightStatAdded);
	}

	private void RemoveStat()
	{
		if (added)
		{
			added = false;
			// Subtracts the stored amounts instead of re-reading the arrays, so removal stays
			// exact even after the level has already changed.
			NetworkAvatar.AddCustomStat(leftStatName, -leftStatAdded);
			leftStatAdded = 0;
			NetworkAvatar.AddCustomStat(rightStatName, -rightStatAdded);
			rightStatAdded = 0;
		}
	}

	public override Sprite GetCustomIcon(ItemPosition pos, bool isIsntance)
	{
		if (!IsEffectEnabled || !isIsntance)
		{
			return base.GetCustomIcon(pos, isIsntance);
		}
		// Same column rule as AddStat, applied to the position passed in.
		if (pos.x <= 2)
		{
			return leftIcon;
		}
		return rightIcon;
	}

	public override bool Weaved()
	{
		return true;
	}
}
