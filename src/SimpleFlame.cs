/*
 * Short-lived hazard that scatters flame sprites. Once it is given an owner, it damages nearby
 * grounded units other than that owner at a fixed interval until its life timer runs out, then
 * destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleFlame : MonoBehaviour
{
	
	public float attackRange = 0.25f;
	public Timer lifeTimer = new Timer(3f, false);
	public Timer attackIntervalTimer = new Timer(0.5f);
	
	public List<GameObject> flameFxPrefabs = new List<GameObject>();
	public Timer flameFxTimer = new Timer(0.2f);
	public int startFlameCount = 3;
	
	private UnitAvatar owner;
	/// <summary>
	/// Reused hit buffer for the spatial-hash query; each tick reads only the first entries, up to
	/// the returned count.
	/// </summary>
	private TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];
	private float damage;

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, this.attackRange);
	}

	/// <summary>
	/// Until this is called the owner is null, so Update only plays effects and deals no damage.
	/// </summary>
	public void TurnOnAttack(UnitAvatar owner, float damage)
	{
		this.owner = owner;
		this.damage = damage;
	}

	public void End()
	{
		this.lifeTimer.Ratio = 1f;
		GameObject.Destroy(this.gameObject);
	}

	public void Start()
	{
		for (int i = 0; i < startFlameCount; i++)
		{
			// The initial burst spreads sprites over 1.5 times the attack radius; with a range of
			// 0.25 they land within 0.375 units.
			SpriteFx.Pool.Spawn(this.flameFxPrefabs.GetRandom(), transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * (this.attackRange * 1.5f));
		}
	}

	public void Update()
	{
		if (this.lifeTimer.Update(Time.deltaTime) == false)
		{
			if (this.owner && this.attackIntervalTimer.Update(Time.deltaTime))
			{
				int rigidbodyCount = TopdownSpatialHash.CircleCastNonAlloc(transform.position, this.attackRange, this.rigidbodies);
				if (rigidbodyCount > 0)
				{
					for (int i = 0; i < rigidbodyCount; i++)
					{
						// Skips destroyed entries, airborne bodies and the owner itself; bodies
						// without a CombatBehaviour are ignored just below.
						if (this.rigidbodies[i] && this.rigidbodies[i].IsGrounded && this.rigidbodies[i].GetComponent<UnitAvatar>() != this.owner)
						{
							CombatBehaviour cb = this.rigidbodies[i].GetComponent<CombatBehaviour>();
							
							if (cb)
							{
								DamageInstance dmg = DamageInstance.GetDamage(this.owner, "BasicAttack", this.rigidbodies[i].transform.position,  this.owner.GetHostileFactionLayers(), this.damage, EDamageType.Projectile);
								cb.ApplyDamage(dmg);
							}
						}
					}
				}
				
			}
			
			if (this.flameFxTimer.Update(Time.deltaTime))
			{
				// Restarting the timer at a random ratio of up to 0.3 staggers the next spawn, so
				// the flicker stays irregular.
				this.flameFxTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
				SpriteFx.Pool.Spawn(this.flameFxPrefabs.GetRandom(), transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * (this.attackRange));
			}
			

			
			
		}
		else
		{
			this.End();
		}
		
	}
}
