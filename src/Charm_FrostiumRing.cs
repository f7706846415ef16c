/*
 * Deals a fixed amount of elemental damage to a living target when the avatar hits it with a
 * direct attack or magic. It then waits out a cooldown before it can trigger again. The handler
 * stays attached for the whole connection, so it checks IsEffectEnabled itself, and OnUpdate
 * counts the cooldown down.
 */
using static Loc;
using UnityEngine;

public class Charm_FrostiumRing : Charm_Basic
{
	public EDamageElementalType elementalType = EDamageElementalType.Ice;

	public int[] damageByLevel = new int[3] { 10, 20, 30 };

	public string damageId = "";

	public Timer cooldownTimer = new Timer(0.33f);

	private bool isInCooldown;

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The timer runs only while cooling down. Once Update reports it has elapsed, the next
		// qualifying hit can trigger.
		if (isInCooldown && cooldownTimer.Update(Time.deltaTime))
		{
			isInCooldown = false;
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = damageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = damageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) + "→" + damageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		// TIME shows the cooldown in seconds, for example 0.33.
		return new Loc.KeywordValue[3]
		{
			new Loc.KeywordValue("ELEMENTAL", $"<tag={elementalType}Damage>"),
			new Loc.KeywordValue("DAMAGE", text, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("TIME", cooldownTimer.time.ToString("0.##"))
		};
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		NetworkAvatar.OnAttackUnit += HandleAttackUnit;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		NetworkAvatar.OnAttackUnit -= HandleAttackUnit;
	}

	private void HandleAttackUnit(UnitAvatar target, DamageInstance damageInstance)
	{
		// Hits from other source types are skipped. The extra damage below is tagged None, so it
		// cannot pass this filter itself.
		if (NetworkAvatar.IsDead || !IsEffectEnabled || isInCooldown || (damageInstance.fromType != EDamageFromType.DirectAttack && damageInstance.fromType != EDamageFromType.Magic) || target.IsDead)
		{
			return;
		}
		// The cooldown starts before the damage is applied, so each window yields one proc.
		isInCooldown = true;
		float damage = damageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		// Deals the level's flat value, such as 20 at index 1, as Slice damage at the target's
		// position. The elemental type is set afterward.
		DamageInstance ringDamage = DamageInstance.GetDamage(NetworkAvatar, damageId, target.transform.position, uint.MaxValue, damage, EDamageType.Slice, EDamageFromType.None, Vector2.zero, 0, 0f);
		ringDamage.elementalType = elementalType;
		target.ApplyDamage(ringDamage);
	}
}
