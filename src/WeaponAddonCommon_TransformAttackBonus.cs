/*
 * Adds flat plus stat-scaled damage to great-sword melee swings while the sword is transformed.
 * Enabling hooks the parent's onBasicAttackCreated and caches the parent when it is a
 * WeaponSimple_GreatSword. Each basic attack created afterward has its additionalDamage raised.
 */
using UnityEngine;

public class WeaponAddonCommon_TransformAttackBonus : WeaponAddon
{
	public int transformAttackBonusDamage = 15;
	public string relatedStatUnsafe = "DAMAGEREDUCTION";
	public string relatedStatKeyword = "Defense";
	public int relatedStatBonusPercent = 50;

	private WeaponSimple_GreatSword greatSword;

	public override Loc.KeywordValue[] BuildKeywords()
	{
		// STAT_NAME falls back to UNKNOWN_STAT when the keyword has no entry.
		KeywordEntity entity = KeywordDatabase.GetEntity(relatedStatKeyword);
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("STAT_NAME", entity ? entity.Name : "UNKNOWN_STAT"),
			new Loc.KeywordValue("DEFAULT_DAMAGE", transformAttackBonusDamage.ToString()),
			new Loc.KeywordValue("STAT_DAMAGE", $"{relatedStatBonusPercent}%"),
		};
	}

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.onBasicAttackCreated += OnBasicAttackCreated;
		WeaponSimple_GreatSword weapon = parent as WeaponSimple_GreatSword;
		if (weapon != null)
		{
			greatSword = weapon;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.onBasicAttackCreated -= OnBasicAttackCreated;
	}

	void OnBasicAttackCreated(int idx, ProjectileBase projectile)
	{
		// Without a cached great sword, the handler does nothing.
		if (parent && greatSword)
		{
			// Applies when the weapon parameter IsTransformed equals 1, or when the sword is
			// marked always transformed. Only MeleeCollision projectiles receive the bonus.
			if (parent.GetWeaponParameter("IsTransformed") == 1 || greatSword.isAlwaysTransformed)
			{
				if (projectile)
				{
					MeleeCollision mc = projectile as MeleeCollision;
					if (mc != null)
					{
						float value = transformAttackBonusDamage;
						if (parent.Networkowner)
						{
							// For example, DAMAGEREDUCTION 40 at 50% adds 20, giving 15 + 20 = 35
							// extra damage.
							float stat = (float)parent.Networkowner.unitAvatar.GetCustomStatUnsafe(relatedStatUnsafe) * (float)relatedStatBonusPercent / 100.0f;
							value += stat;
						}
						Debug.Log($"Add Damage: {value}");
						// Adds to any bonus already on the collision rather than replacing it.
						mc.additionalDamage += value;
					}
				}
			}
		}
	}
}
