/// <summary>
/// Adds one point to one of two named custom stats, depending on whether the item sits at column
/// index 2 or less (left) or further right. CheckPosition and RemoveStat are paired on enable,
/// disable, level change and refresh, and isEffectActivated prevents a second add. The icon for a
/// live instance follows the same column rule.
/// </summary>
public class Charm_FireIceWeapon : Charm_StatusInstance
{
	public LocalizedString currentString = new LocalizedString("");

	private bool isEffectActivated;

	private bool isLeft;

	[UnityEngine.Header("UI Icon")]
	public UnityEngine.Sprite leftIcon;

	public UnityEngine.Sprite rightIcon;

	public override string GetEffectString(int idx, int level, int virtualLevelOffset, bool showAllLevel)
	{
		return base.GetEffectString(idx, level, virtualLevelOffset, showAllLevel);
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		CheckPosition();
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
		CheckPosition();
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		if (IsEffectEnabled)
		{
			RemoveStat();
			CheckPosition();
		}
	}

	private void CheckPosition()
	{
		if (isEffectActivated)
		{
			return;
		}
		UnityEngine.Debug.Log("아이템 위치 검사");
		bool flag;
		if (base.Item.XIdx <= 2)
		{
			flag = true;
		}
		else
		{
			flag = false;
		}
		isEffectActivated = true;
		// RemoveStat reads this rather than the current column, so it undoes the stat that was
		// actually added.
		isLeft = flag;
		if (flag)
		{
			NetworkAvatar.AddCustomStat("FROSTRELICFLAME", 1);
		}
		else
		{
			NetworkAvatar.AddCustomStat("FLAMESWORDFROST", 1);
		}
	}

	private void RemoveStat()
	{
		if (isEffectActivated)
		{
			isEffectActivated = false;
			if (isLeft)
			{
				NetworkAvatar.AddCustomStat("FROSTRELICFLAME", -1);
			}
			else
			{
				NetworkAvatar.AddCustomStat("FLAMESWORDFROST", -1);
			}
		}
	}

	public override UnityEngine.Sprite GetCustomIcon(ItemPosition pos, bool isIsntance)
	{
		if (!IsEffectEnabled || !isIsntance)
		{
			return base.GetCustomIcon(pos, isIsntance);
		}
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
