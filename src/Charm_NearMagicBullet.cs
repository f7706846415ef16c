/*
 * Links this charm to every Charm_Magic in the same inventory column within five rows above or
 * below. Whenever a bullet from their spells hits, it adds one extra homing shot for each linked
 * charm. The handlers are chained: a linked charm's OnCreateMagic hands over its skill, and the
 * skill's OnCreateProjectile hands over each projectile. Bullets then get an attack event that
 * spawns the extra shots. connectedCharms is both the list of subscriptions that ClearMagic undoes
 * and the list walked on each hit, so a refresh clears it before searching again to avoid double
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Charm_NearMagicBullet : Charm_Basic
{
	public GameObject bulletPrefab;

	public Sprite magicCharmIconSprite;

	public string damageId = "Charm_NearMagicBullet";

	public int[] damagePercentByLevel = new int[4] { 20, 25, 30, 40 };

	private List<Charm_Magic> connectedCharms = new List<Charm_Magic>();

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		ClearMagic();
		SearchMagic();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		ClearMagic();
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			string text2 = damagePercentByLevel.SafeRandomAccess(0).ToString("+0;-#");
			text = text2 + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("DAMAGE", text + "%", GetPositiveColor(virtualLevelOffset))
		};
	}

	private void SearchMagic()
	{
		if (!base.IsEffectEnabled)
		{
			return;
		}
		// Every matching charm in the range is added, so one hit spawns one shot per linked charm.
		for (int i = -5; i <= 5; i++)
		{
			NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(base.Item.XIdx, base.Item.YIdx + i));
			if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic item)
			{
				connectedCharms.Add(item);
			}
		}
		foreach (Charm_Magic connectedCharm in connectedCharms)
		{
			if ((bool)connectedCharm)
			{
				connectedCharm.OnCreateMagic += AddCallback;
			}
		}
		Debug.Log($"Near Magic Bullet : Charm 연결 : {connectedCharms.Count}");
		Inventory.UpdatePing(base.Item.Position);
	}

	private void ClearMagic()
	{
		foreach (Charm_Magic connectedCharm in connectedCharms)
		{
			if ((bool)connectedCharm)
			{
				connectedCharm.OnCreateMagic -= AddCallback;
			}
		}
		connectedCharms.Clear();
	}

	private void AddCallback(IMagicCharm charm, ActiveSkill skill)
	{
		// Hooks each new skill from a linked charm so its projectiles pass through
		// AddBulletCallback. Only Bullet projectiles receive the attack event.
		skill.OnCreateProjectile += AddBulletCallback;
	}

	private void AddBulletCallback(ProjectileBase pbase)
	{
		if (pbase is Bullet bullet)
		{
			bullet.AddAttackEvent(AddBulletAttackCallback);
		}
	}

	private void AddBulletAttackCallback(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase pbase)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		foreach (Charm_Magic connectedCharm in connectedCharms)
		{
			if (!connectedCharm)
			{
				continue;
			}
			EDamageElementalType dmgElemType;
			float magicDamage;
			if ((bool)connectedCharm.ContainedMagic)
			{
				switch (connectedCharm.ContainedMagic.GetMajorClass())
				{
				case EMagicClass.Fire:
					dmgElemType = EDamageElementalType.Fire;
					// Damage is the avatar's matching element damage stat scaled by the level
					// percentage, so FireDamage 50 at 30% gives 15. Water maps to Ice and Air to
					// Lightning.
					magicDamage = (float)(NetworkAvatar.GetCustomStat(ECustomStat.FireDamage) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx())) / 100f;
					break;
				case EMagicClass.Water:
					dmgElemType = EDamageElementalType.Ice;
					magicDamage = (float)(NetworkAvatar.GetCustomStat(ECustomStat.IceDamage) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx())) / 100f;
					break;
				case EMagicClass.Air:
					dmgElemType = EDamageElementalType.Lightning;
					magicDamage = (float)(NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx())) / 100f;
					break;
				default:
					dmgElemType = EDamageElementalType.Physical;
					magicDamage = (float)(NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx())) / 100f;
					break;
				}
			}
			else
			{
				// A linked charm holding no magic still fires a physical shot with a fixed damage
				// of 1.
				dmgElemType = EDamageElementalType.Physical;
				magicDamage = 1f;
			}
			// Each shot leaves the avatar aimed at the struck object. A firework-homing bullet
			// also gets a fake target at a random point within 3 units of the avatar.
			Vector3 vector = NetworkAvatar.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 3f);
			if (Bullet.Pool.Spawn(bulletPrefab, NetworkAvatar.transform.position, useGlobalScale: true, EDamageFromType.None, damageId, magicDamage, 0, 0f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), 0.45f, NetworkAvatar.transform.position, behaviour.transform.position, null, null, 0f, dmgElemType).MoveModule is BulletMoveModule_FireworkHoming bulletMoveModule_FireworkHoming)
			{
				bulletMoveModule_FireworkHoming.TurnOnFakeTarget(vector);
			}
		}
	}
}
