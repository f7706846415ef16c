/*
 * Runs a feather that appears beside the avatar after a cooldown, checks for nearby hostile units
 * every half-second of update time, and then fires fire bullets at up to a level-dependent number
 * of distinct random targets before vanishing until the cooldown runs again. The synced flag
 * isFeatherEnabled drives this. OnUpdate sets it through the NetworkisFeatherEnabled setter, whose
 * change hook creates or destroys the visual featherObject, and that object's position is the
 * bullets' origin. Update_Client eases the feather toward a rest point beside the avatar, and a
 * teleport snaps it there. OnAttackFeather is the bullet hit callback and applies the burn debuff
 * prefab.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Charm_FireFeather : Charm_StatusInstance
{
	[Header("Bullet")]
	public int[] numberOfTargetByLevel = new int[3] { 1, 2, 3 };

	public Timer featherEnableTimer = new Timer(3f);

	public Timer searchEnemyTimer = new Timer(0.5f);

	[SyncVar(hook = "OnFeatherEnabledChanged")]
	public bool isFeatherEnabled;

	/// <summary>
	/// Writes the flag and calls the hook only when the value actually changes, so setting true
	/// twice does not instantiate a second feather object.
	/// </summary>
	public bool NetworkisFeatherEnabled
	{
		get => isFeatherEnabled;
		set
		{
			bool old = isFeatherEnabled;
			isFeatherEnabled = value;
			if (old != value)
			{
				OnFeatherEnabledChanged(old, value);
			}
		}
	}

	public GameObject bulletPrefab;

	public float featherDamage;

	public CharacterDebuff_Burn debuffPrefab;

	[Header("Feather Visual Fx")]
	public GameObject featherPrefab;

	public GameObject featherObject;

	/// <summary>
	/// Reused buffer for SearchTarget's box cast, so one search reports at most 15 hits.
	/// </summary>
	private RaycastHit2D[] cachedSearchHits = new RaycastHit2D[15];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string replaceStr;
		if (!showAllLevel)
		{
			replaceStr = ArrayExtensions.SafeRandomAccess(numberOfTargetByLevel, LevelToIdx(level)).ToString();
		}
		else
		{
			// The all-levels form joins the first entry and the entry at index maxLevel with an
			// arrow, for example "1→3" when maxLevel indexes the last default value.
			replaceStr = ArrayExtensions.SafeRandomAccess(numberOfTargetByLevel, 0) + "→" + ArrayExtensions.SafeRandomAccess(numberOfTargetByLevel, maxLevel);
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("TIME", featherEnableTimer.time.ToString("0.#")),
			new Loc.KeywordValue("COUNT", replaceStr, GetPositiveColor(virtualLevelOffset))
		};
	}

	/// <summary>
	/// The feather is a separate scene object, so it is destroyed here; otherwise it would outlive
	/// the charm.
	/// </summary>
	private void OnDisable()
	{
		if (featherObject != null)
		{
			Object.Destroy(featherObject);
			featherObject = null;
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnSetPositionClientside += OnSetPositionClientside;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		// Clearing through the setter runs the hook, which destroys the feather object.
		NetworkisFeatherEnabled = false;
		NetworkAvatar.OnSetPositionClientside -= OnSetPositionClientside;
	}

	private void OnSetPositionClientside(Vector3 position, bool teleport)
	{
		if (teleport && NetworkAvatar != null && featherObject != null)
		{
			// Puts the feather straight at the rest offset, 0.6 left of the new position, so
			// Update_Client does not glide it across the whole teleport distance.
			featherObject.transform.position = position + new Vector3(-0.6f, 0f);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// While the avatar is dead or in peace mode, neither timer advances, so the cooldown
		// pauses instead of running.
		if (NetworkAvatar.IsDead || CombatManager.Instance.PeaceMode)
		{
			return;
		}
		if (!isFeatherEnabled)
		{
			if (featherEnableTimer.Update(Time.deltaTime))
			{
				NetworkisFeatherEnabled = true;
			}
		}
		else if (searchEnemyTimer.Update(Time.deltaTime))
		{
			List<UnitAvatar> list = SearchTarget();
			if (list.Count <= 0)
			{
				return;
			}
			// The origin is read before the flag is cleared because clearing it runs the hook,
			// which destroys the feather object.
			Vector3 position = featherObject.transform.position;
			// Once at least one target exists, the feather is spent even if fewer targets are
			// found than the level allows, and the next updates advance featherEnableTimer again.
			NetworkisFeatherEnabled = false;
			int targetCount = ArrayExtensions.SafeRandomAccess(numberOfTargetByLevel, CurrentLevelToIdx());
			// Each shot removes its target from the list, so no unit is hit twice in one volley.
			// For example, with 3 targets allowed and 2 found, 2 bullets fire and the loop breaks.
			for (int i = 0; i < targetCount; i++)
			{
				if (list.Count <= 0)
				{
					break;
				}
				int index = Random.Range(0, list.Count);
				UnitAvatar target = list[index];
				list.RemoveAt(index);
				// Fired from the feather toward the target's position at the moment of firing, as
				// fire damage against the avatar's hostile faction layers, with OnAttackFeather as
				// the hit callback.
				Bullet.Pool.Spawn(bulletPrefab, position, useGlobalScale: true, EDamageFromType.None, "Charm_FireFeather", featherDamage, 0, 0f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), 0f, (Vector2)position, (Vector2)target.transform.position, null, OnAttackFeather, 0f, EDamageElementalType.Fire, true);
			}
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		if ((bool)featherObject && (bool)NetworkAvatar)
		{
			// Each frame the feather moves 3×deltaTime of the remaining gap to the rest point. At
			// 60 fps that is about 5% per frame, so it trails the avatar and slows as it closes
			// in.
			Vector3 toRestPoint = (Vector3)((Vector2)NetworkAvatar.transform.position + new Vector2(-0.6f, 0f) - (Vector2)featherObject.transform.position);
			featherObject.transform.position += 3f * Time.deltaTime * toRestPoint;
		}
	}

	private void OnFeatherEnabledChanged(bool oldValue, bool newValue)
	{
		if (newValue)
		{
			// Without an avatar, the feather is spawned at the world origin.
			if ((bool)NetworkAvatar)
			{
				featherObject = Object.Instantiate(featherPrefab, NetworkAvatar.transform.position, Quaternion.identity);
			}
			else
			{
				featherObject = Object.Instantiate(featherPrefab, Vector3.zero, Quaternion.identity);
			}
		}
		else if (featherObject != null)
		{
			Object.Destroy(featherObject);
			featherObject = null;
		}
	}

	private List<UnitAvatar> SearchTarget()
	{
		Vector2 size = new Vector2(18f, 18f);
		// A box cast with zero distance acts as an 18×18 overlap test centred on the avatar, on
		// CombatManager.Topdown1FLayerMask.
		int hitCount = Physics2D.BoxCastNonAlloc(NetworkAvatar.transform.position, size, 0f, Vector2.zero, cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);
		List<UnitAvatar> list = new List<UnitAvatar>();
		for (int i = 0; i < hitCount; i++)
		{
			Hitbox hitbox = cachedSearchHits[i].transform.GetComponent<Hitbox>();
			if (hitbox == null)
			{
				continue;
			}
			CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour();
			if (!combatBehaviour)
			{
				continue;
			}
			UnitAvatar unitAvatar = combatBehaviour as UnitAvatar;
			// Keeps living, targetable units other than the owner whose hostile faction layers
			// include the owner's faction, with rigidbody height at most 1, z at most 10, and
			// distance strictly under 7. A 7-unit circle fits inside the 18-unit box, so the box
			// only prefilters.
			if (!unitAvatar || unitAvatar.IsDead || (bool)unitAvatar.TopdownRigidbody && unitAvatar.TopdownRigidbody.YPosition > 1f || unitAvatar == NetworkAvatar || unitAvatar.transform.position.z > 10f || unitAvatar.canBeTarget.IsFalse() || !CombatManager.ContainsAttackableFaction(unitAvatar.GetHostileFactionLayers(), NetworkAvatar.faction) || !(Vector3.Distance(unitAvatar.transform.position, NetworkAvatar.transform.position) < 7f))
			{
				continue;
			}
			list.Add(unitAvatar);
		}
		return list;
	}

	private void OnAttackFeather(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase @base)
	{
		// No debuff when the hit object is not a unit avatar or the damage instance ignores
		// debuffs.
		if (behaviour is UnitAvatar unitAvatar && !instance.ignoreDebuff)
		{
			unitAvatar.ApplyDebuff(debuffPrefab, NetworkAvatar);
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
