/*
 * Keeps a floating hammer trailing the owning avatar. Each time the attached ChargingCharm fires,
 * it throws a series of pooled bullets at the nearest hostile unit in range. While the
 * FROSTRELICFLAME stat is positive it uses fire prefabs, fire damage and the flame model instead
 * of ice. Enabling the effect wires ChargingCharm.OnFire and the avatar's dash and reposition
 * events, and disabling unwires the same handlers. The synced attackState shows the hammer body
 * once a charge is ready and hides it when a dash spends the charge, while the last dash direction
 * is kept as the aim point for when no target is found.
 */
using System.Collections;
using UnityEngine;
using Mirror;
using FMODUnity;

public class Charm_IceHammer : Charm_StatusInstance
{
	[Header("Damage")]
	public string damageId = "Charm_IceHammer";
	public float defaultDamage = 10f;	
	/// <summary>
	/// Percent of the chosen damage-power stat added to defaultDamage, indexed by level; e.g. index
	/// 2 with a power of 50 gives 10 + 50 * 0.9 = 55.
	/// </summary>
	public float[] damagePercentByLevel = new float[] { 30f, 60f, 90f, 120f, 150f, 190f, 230f, 280f, 330f, 400f };

	public ChargingCharm chargingCharm;
	/// <summary>
	/// A value of 1 shows hammerBody on every client through HookAttackState, and 0 hides it.
	/// </summary>
	[SyncVar(hook = nameof(HookAttackState))] public int attackState;
	public int NetworkattackState
	{
		get => attackState;
		set { int old = attackState; attackState = value; if (old != value) HookAttackState(old, value); }
	}

	public GameObject hammerBody;
	public GameObject hammer;
	public GameObject hammer_Flame;

	public GameObject bulletPrefab;
	public GameObject bullet75Prefab;
	public GameObject bulletPrefab_Flame;
	public GameObject bullet75Prefab_Flame;

	public StudioEventEmitter throwSound; 

	/// <summary>
	/// Fixed buffer for SearchTarget; the box cast reports at most 15 hits, so any further
	/// colliders are not considered.
	/// </summary>
	RaycastHit2D[] cachedSearchHits = new RaycastHit2D[15];

	// track the direction of the avatar's movement
	Vector2 lastDashDirection = Vector2.zero;

	/// <summary>
	/// Supplies tooltip values. With an avatar whose status is wanted, damage uses its live stats
	/// and charge timer; otherwise it shows ice tags, the default charge timer and bare
	/// defaultDamage. With showAllLevel the percent label joins the first entry and the entry at
	/// maxLevel with an arrow.
	/// </summary>
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
        string damageLabel;

        if (showAllLevel == false)
            damageLabel = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
        else
            damageLabel = damagePercentByLevel.SafeRandomAccess(0).ToString("#.#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();

        if (avatar && !ignoreAvatarStatus)
        {
            var isFlame = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            var damage = defaultDamage + avatar.GetCustomStat(isFlame ? ECustomStat.FireDamagePower : ECustomStat.SpellDamagePower) * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
            return new Loc.KeywordValue[] {
					new Loc.KeywordValue("ELEMENTALDAMAGE", isFlame ? "<tag=FireDamage>" : "<tag=IceDamage>"),
                    new Loc.KeywordValue("TIME", chargingCharm.GetChargeTimer().ToString("0.#")),
					new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
					new Loc.KeywordValue("ICE_DMG", damageLabel, GetPositiveColor(virtualLevelOffset)),
					new Loc.KeywordValue("DAMAGE", damage.ToString("#"), GetPositiveColor(virtualLevelOffset))
            };            
        }
        else
        {
            return new Loc.KeywordValue[] {
					new Loc.KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
                    new Loc.KeywordValue("TIME", chargingCharm.defaultChargeTimer.ToString("0.#")),
                    new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
					new Loc.KeywordValue("ICE_DMG", damageLabel, GetPositiveColor(virtualLevelOffset)),
					new Loc.KeywordValue("DAMAGE", defaultDamage.ToString("#"), GetPositiveColor(virtualLevelOffset))
            };
        }
    }

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// Each frame the hammer closes 5 * deltaTime of the gap to a point offset horizontally by
		// the avatar's localScale.x, so it eases in rather than snapping.
		Vector3 dir = (NetworkAvatar.transform.position - transform.position + new Vector3(NetworkAvatar.transform.localScale.x, 0f, 0f));
		transform.position += dir * 5f * Time.deltaTime;
		// Raising the state only from 0 keeps the synced value from being rewritten every frame
		// while a charge waits.
		if(attackState == 0 && chargingCharm.isAvailable)
		{
			NetworkattackState = 1;
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();      
        
		if(IsEffectEnabled == false)
		{
			return;
		}

		// The flame stat can change while the effect is active, so the visible model is chosen
		// again each frame the body is shown.
		if(hammerBody.activeSelf)
		{
			bool isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
			hammer.gameObject.SetActive(!isFlame);
			hammer_Flame.gameObject.SetActive(isFlame);
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);

		chargingCharm.SetAvatar(NetworkAvatar);
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();

		// Starts within one unit of the avatar so the follow motion begins from nearby.
		transform.position = NetworkAvatar.transform.position + (Vector3)Random.insideUnitCircle;
		chargingCharm.EnableEffect();
		// These subscriptions are removed one for one in OnDisabledEffect; without the removal,
		// handlers left behind would fire twice after re-enabling.
		chargingCharm.OnFire += Hammer;
		NetworkAvatar.OnDashServerside += OnBeginDash;
		NetworkAvatar.OnSetPositionServerside += OnSetPositionServerside;
		
		if (WeaponController)
		{
			WeaponController.OnBeginDashAttackAnimation += OnBeginDashAttackAnimation;
		}

		bool isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
		hammer.gameObject.SetActive(!isFlame);
		hammer_Flame.gameObject.SetActive(isFlame);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();

		chargingCharm.DisableEffect();
		chargingCharm.OnFire -= Hammer;
		NetworkAvatar.OnDashServerside -= OnBeginDash;
		NetworkAvatar.OnSetPositionServerside -= OnSetPositionServerside;
		if (WeaponController)
		{
			WeaponController.OnBeginDashAttackAnimation -= OnBeginDashAttackAnimation;
		}
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();

		if(isServer)
		{
			chargingCharm.UpdateChargeTime();
		}
	}

	/// <summary>
	/// Only teleports move the hammer at once; ordinary moves are followed gradually by OnUpdate.
	/// </summary>
	void OnSetPositionServerside(Vector3 position, bool teleport)
	{
		if(teleport)
		{
			transform.position = position + (Vector3)Random.insideUnitCircle;
		}
	}

	void OnBeginDashAttackAnimation()
	{
	}

	void Hammer(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{
		StartCoroutine(HammerCoroutine(fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
	}

	/// <summary>
	/// Throws fireCount bullets 0.25 s apart, reading the hammer's position and nearest target
	/// again before each throw, with the flame choice fixed at the start. Damage is the level base,
	/// plus the FROSTRELICDAMAGE percent, plus flat mpDamage_MaxMP, then times damageMultiplier and
	/// mpBonus; e.g. 55 with 20 percent is 66, plus 4 is 70, and times 0.75 and 1 is 52.5.
	/// </summary>
	IEnumerator HammerCoroutine(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{		
		bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
		for (int i = 0; i < fireCount; i++)
		{
			var _position = transform.position;
			var _targetAvatar = SearchTarget();
			// With no target it aims one dash-direction step past the hammer; before any dash that
			// vector is zero.
			var _targetPosition = _targetAvatar ? (Vector2)_targetAvatar.transform.position : (Vector2)_position + lastDashDirection;
			float damage = defaultDamage + NetworkAvatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamagePower : ECustomStat.SpellDamagePower) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f);

			damage += (damage * NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100);
			damage += mpDamage_MaxMP;
			
			GameObject prefabToUse = isFameRelic ? bulletPrefab_Flame : bulletPrefab;
			// Multipliers of 0.75 or less swap in the 75 prefab variant.
			if(damageMultiplier <= 0.75f)
			{
				prefabToUse = isFameRelic ? bullet75Prefab_Flame : bullet75Prefab;
			}
			
			damage *= damageMultiplier;
			damage *= mpBonus;

			var bullet = Bullet.Pool.Spawn(
				prefabToUse,
				_position,
				true,
				EDamageFromType.None,
				damageId,
				damage, 
				25, 
				2,
				NetworkAvatar,
				NetworkAvatar.GetHostileFactionLayers(),
				0.5f,
				_position,
				_targetPosition,
				null,
				null,
				0f,
				isFameRelic ? EDamageElementalType.Fire : EDamageElementalType.Ice,
				true
			); 
			bullet.swingId = "FROSTRELIC";

			// Every client plays the throw sound through the RPC, once per throw.
			RpcCreateHammer();
			yield return new WaitForSeconds(0.25f);
		}		
	}

	[ClientRpc]
	void RpcCreateHammer()
	{
		throwSound.Play();
    }

	void OnBeginDash(Vector2 direction, bool isDashCostPaid)
	{
		// store the direction
		lastDashDirection = direction;

		// With DASHATTACKICEHAMMER and a paid dash, the hammer snaps to the weapon swing point and
		// triggers a charge through ActivateChargingCharmNoCount with 0.6, whether or not a normal
		// charge is ready.
		if (NetworkAvatar.GetCustomStatUnsafe("DASHATTACKICEHAMMER") > 0 ) //dash cost paid, boosted ice hammer
		{
			if (isDashCostPaid == true)
			{
				transform.position = WeaponController.shoulder.swingPoint.position;
				chargingCharm.ActivateChargingCharmNoCount(0.6f);				
			}

		}
		
		// The regular throw only happens when a charge is ready; it then consumes the charge and
		// hides the hammer body by resetting attackState.
		if (chargingCharm.isAvailable == false)
			return;

		chargingCharm.ActivateChargingCharm(1);
		NetworkattackState = 0;
	}

	/// <summary>
	/// A zero direction and distance make the box cast an overlap test of an 18 by 18 box centred
	/// on the avatar. Candidates need a Hitbox whose behaviour is a UnitAvatar that is alive, is
	/// not the owner and belongs to a faction the owner can attack. The closest to the avatar wins,
	/// and the result is null if none qualifies.
	/// </summary>
	UnitAvatar SearchTarget()
	{
		Vector2 range = new Vector2(18, 18);
		int numberOfHits = Physics2D.BoxCastNonAlloc(NetworkAvatar.transform.position, range, 0f,
			Vector2.zero, cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);

		UnitAvatar closestTarget = null;
		for (int i = 0; i < numberOfHits; i++)
		{
			Hitbox hitbox = cachedSearchHits[i].transform.GetComponent<Hitbox>();

			if (hitbox == null)
				continue;

			CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);

			if (combatBehaviour == false)
				continue;

			var ally = combatBehaviour as UnitAvatar;
			if (ally == false || ally.IsDead || ally == NetworkAvatar || CombatManager.ContainsAttackableFaction(ally.GetHostileFactionLayers(), NetworkAvatar.faction) == false)
				continue;

			if (closestTarget == false)
			{
				closestTarget = ally;
				continue;
			}

			float distance = Vector3.Distance(closestTarget.transform.position, NetworkAvatar.transform.position);
			if (Vector3.Distance(ally.transform.position, NetworkAvatar.transform.position) < distance)
				closestTarget = ally;
		}
		return closestTarget;
	}

	void HookAttackState(int oldState, int newState)
	{
		// Runs on clients when attackState syncs; NetworkAvatar may not be set yet, so the model
		// choice is skipped in that case.
		hammerBody.gameObject.SetActive(newState == 1);
		if (NetworkAvatar != null)
		{
			var isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
			hammer.gameObject.SetActive(!isFlame);
			hammer_Flame.gameObject.SetActive(isFlame);
		}
	}
}
