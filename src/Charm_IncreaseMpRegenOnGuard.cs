/*
 * While a sword-and-shield guard animation is playing, grants extra MP regeneration, slows the
 * avatar and shows an orbiting spirit effect on clients. OnUpdate polls the guard state each tick
 * and uses onApplied so the bonus and slowdown are applied once when guarding starts and reversed
 * once when it ends. Disabling the charm or changing level while guarding keeps those totals
 * consistent. Spirit creation and removal go out as client RPCs, and Update_Client moves the
 * spawned effects along an orbit around the avatar.
 */
using Mirror;
using UnityEngine;

public class Charm_IncreaseMpRegenOnGuard : Charm_Basic
{
	public int[] addMapRegenByLevel = new int[0];

	public float moveSpeed = 0.5f;

	public float radius = 0.75f;

	public float angleSpeed = 720f;

	public Timer particleFxTimer = new Timer(0.2f);

	[Header("Spirit")]
	public GameObject spiritPrefab;

	public GameObject spiritCreateFxPrefab;

	public GameObject spiritParticleFxPrefab;

	/// <summary>
	/// True while the guard bonus is applied; every removal path checks it, so the bonus is never
	/// taken off more times than it was added.
	/// </summary>
	private bool onApplied;

	private float angle;

	private SpriteFx spirit;

	private SpriteFx spiritCreateFx;

	protected override void OnUpdate()
	{
		base.OnUpdate();
		int idx = CurrentLevelToIdx();
		if ((bool)WeaponController && (bool)WeaponController.currentWeapon)
		{
			if (WeaponController.currentWeapon is WeaponSimple_SwordAndShield weaponSimple_SwordAndShield)
			{
				if (weaponSimple_SwordAndShield.isGuardAnimationTurnedOn && !onApplied)
				{
					onApplied = true;
					NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMapRegenByLevel[idx]);
					// The slowdown is subtracted from the multiplier here and added back by the
					// same amount when guarding ends, e.g. 1.0 becomes 0.5 and returns to 1.0.
					NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeed;
					RpcCreateSpirit();
				}
				if (!weaponSimple_SwordAndShield.isGuardAnimationTurnedOn && onApplied)
				{
					onApplied = false;
					NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, 0 - addMapRegenByLevel[idx]);
					NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeed;
					RpcDestroySpirit();
				}
			}
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		if (!NetworkAvatar)
		{
			return;
		}
		angle += angleSpeed * Time.deltaTime;
		Vector3 orbitOffset = BratavexUtility.GetVector3FromAngle(angle);
		// Halving the vertical component flattens the circle, so the orbit is squashed vertically.
		orbitOffset.y *= 0.5f;
		if (spiritCreateFx != null && spiritCreateFx.IsSpawned)
		{
			// Effects chase the orbit point at up to 5 units per second instead of snapping to it.
			spiritCreateFx.transform.position = Vector3.MoveTowards(spiritCreateFx.transform.position, NetworkAvatar.transform.position + orbitOffset * radius, 5f * Time.deltaTime);
		}
		if (spirit != null && spirit.IsSpawned)
		{
			spirit.transform.position = Vector3.MoveTowards(spirit.transform.position, NetworkAvatar.transform.position + orbitOffset * radius, 5f * Time.deltaTime);
			if (particleFxTimer.Update(Time.deltaTime))
			{
				SpriteFx spriteFx = SpriteFx.Pool.Spawn(spiritParticleFxPrefab, spirit.transform.position, null);
				if (spriteFx != null)
				{
					spriteFx.SetBodyYPos(0.25f);
				}
			}
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			arg = addMapRegenByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			arg = addMapRegenByLevel.SafeRandomAccess(0) + "→" + addMapRegenByLevel.SafeRandomAccess(maxLevel);
		}
		// "SPEED" shows moveSpeed as a percent, so 0.5 gives "50".
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("MP", arg.ToString(), GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("SPEED", (moveSpeed * 100f).ToString("#.#"))
		};
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		if (onApplied)
		{
			onApplied = false;
			NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, 0 - addMapRegenByLevel[idx]);
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeed;
			RpcDestroySpirit();
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if (!onApplied)
		{
			return;
		}
		// The swap only happens while the bonus is applied: the old level's entry is removed and
		// the new one added, so entries 2 then 5 net +3.
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMapRegenByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMapRegenByLevel[newIdx]);
	}

	[ClientRpc]
	private void RpcCreateSpirit()
	{
		// The spirit == null check keeps a second spirit from spawning if this RPC arrives while
		// one already exists.
		if (spiritPrefab != null && spirit == null && NetworkAvatar != null)
		{
			spirit = SpriteFx.Pool.Spawn(spiritPrefab, NetworkAvatar.transform.position, null);
			spirit.SetBodyYPos(0.25f);
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(spiritCreateFxPrefab, spirit.transform.position + Vector3.down * 1E-05f, null);
			spriteFx.SetParent(spirit.transform);
			spriteFx.SetBodyYPos(0.25f);
		}
	}

	[ClientRpc]
	private void RpcDestroySpirit()
	{
		if ((bool)spirit)
		{
			// The exit effect is kept in spiritCreateFx, so Update_Client keeps moving it along
			// the orbit after the spirit is despawned.
			spiritCreateFx = SpriteFx.Pool.Spawn(spiritCreateFxPrefab, spirit.transform.position + Vector3.down * 1E-05f, null);
			spiritCreateFx.SetBodyYPos(0.25f);
			spirit.Despawn();
			spirit = null;
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
