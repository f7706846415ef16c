/*
 * Pays the owner money the first time they start a trade with each partner, identified by a social
 * ID. The handler is attached to the server-side trade-begin event while the effect is enabled.
 * For a player, the trade partner is recorded in `savableParameters`, so repeat trades with the
 * same partner pay nothing. The payout is scaled by the MoneyDrop custom stat, and the client is
 * told the amount.
 */
using UnityEngine;

public class Charm_TradeMoney : Charm_StatusInstance
{
	public int[] addMoneyByLevel = new int[4] { 100, 100, 100, 200 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = addMoneyByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = addMoneyByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + addMoneyByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("VALUE", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnTradeBeginServerside += HandleTradeBegin;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnTradeBeginServerside -= HandleTradeBegin;
	}

	private void HandleTradeBegin(string socialID)
	{
		if (string.IsNullOrEmpty(socialID))
		{
			return;
		}
		if (NetworkAvatar is PlayerAvatar playerAvatar)
		{
			// This key marks the partner as already paid. For avatars that are not players, no
			// record is kept, so every trade pays.
			if (playerAvatar.savableParameters.Contains("HaveTraded/" + socialID))
			{
				return;
			}
			playerAvatar.savableParameters.Add("HaveTraded/" + socialID);
		}
		int money = addMoneyByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		// For example, 100 base with MoneyDrop 50 gives 100 + 50 = 150. The float-to-int cast
		// truncates the fraction.
		money += (int)((float)money * (NetworkAvatar.GetCustomStat(ECustomStat.MoneyDrop) / 100f));
		NetworkAvatar.AddMoney(money);
		if (NetworkAvatar is PlayerAvatar)
		{
			// A failed message to the client is logged, and the money already added stays added.
			try
			{
				NetworkAvatar.TargetSendCustomMessage(NetworkAvatar.connectionToClient, "TradeMoneyAdded/" + money);
			}
			catch (System.Exception exception)
			{
				Debug.LogError(exception);
			}
		}
	}
}
