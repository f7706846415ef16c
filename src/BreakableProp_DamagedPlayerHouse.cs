/*
 * Drives a damaged house prop through build steps on the server and plays matching effects on
 * clients. While currentStep is 0 or 1, Update copies the run's wood delivery count into the
 * synced currentStep; at step 2 it advances the step once HP falls below half. The shadow
 * animator's transitions follow currentStep from IDLE to STEP4. ApplyDamage rejects every hit
 * before step 2, and any hit not from a unit avatar holding the target weapon; each successful hit
 * sends build particles to clients. Breaking sets a completion switch, shakes the camera and plays
 * the transform burst.
 */
using UnityEngine;

using System.Collections.Generic;

using Mirror;


public class BreakableProp_DamagedPlayerHouse : BreakableProp
{
	[Header("Player House")]
	public WeaponEntity targetWeapon;
	public GameObject fxPrefab;
	public Animator2D_SpriteRenderer shadowAnimator;

	[Header("mini Fx")]
	public GameObject buildFx_L_Prefab;

	public GameObject buildFx_M_Prefab;
	public GameObject buildFx_S_Prefab;

	/// <summary>
	/// Synced to clients for the shadow animator's transitions; only the server's Update writes it.
	/// </summary>
	[SyncVar] public int currentStep				= 0;

	private Timer delayTimer	= new Timer(0.1f);

	[Header("lore")]
	public DestinyQuestEntity relatedQuest;
	public Interactable loreObj;

	/// <summary>
	/// Gates the Attack_PlayerHouse switch in the damage handler; Update advances it on the server
	/// and the handler zeroes its Ratio after each use.
	/// </summary>
	private Timer hitSwitchDelay = new Timer(1.0f, false, false);

	/// <summary>
	/// Only consecutive steps are linked, so no transition skips a state: a step that jumps from 0
	/// to 2 still reaches STEP2 only through STEP1.
	/// </summary>
	protected override List<FSMTransitionMetadata> GetTransition()
    {
        var transitions = new List<FSMTransitionMetadata>();

		transitions.Add(
			new FSMTransitionMetadata(
				"IDLE", "STEP1",
				() => this.currentStep >= 1,
				false
			)
		);

		transitions.Add(
			new FSMTransitionMetadata(
				"STEP1", "STEP2",
				() => this.currentStep >= 2,
				false
			)
		);

		transitions.Add(
			new FSMTransitionMetadata(
				"STEP2", "STEP3",
				() => this.currentStep >= 3,
				false
			)
		);

		transitions.Add(
			new FSMTransitionMetadata(
				"STEP3", "STEP4",
				() => this.currentStep >= 4,
				false
			)
		);

        return transitions;
    }

    public override void OnStartServer()
    {
		base.OnStartServer();
		// Attached only on the server and removed in OnStopServer, so the two lists must stay
		// matched.
		this.OnDamaged	+= BreakableProp_DamagedPlayerHouse_OnDamaged;
		this.OnBreak	+= BreakableProp_DamagedPlayerHouse_OnBreak;

		this.loreObj.CheckInteractable	+= LoreObj_CheckInteractable;
	}

	/// <summary>
	/// The lore object is usable only while the camera observer's QuestController does not report
	/// relatedQuest as in progress.
	/// </summary>
	private bool LoreObj_CheckInteractable()
	{
		return !GameCamera.Instance.Observer.GetComponent<QuestController>().IsDoingQuest(this.relatedQuest.id);
	}

	public override void OnStopServer()
    {
		base.OnStopServer();
		this.OnDamaged	-= BreakableProp_DamagedPlayerHouse_OnDamaged;
		this.OnBreak	-= BreakableProp_DamagedPlayerHouse_OnBreak;

		this.loreObj.CheckInteractable	-= LoreObj_CheckInteractable;
	}

	protected override void Start()
	{
		base.Start();

		this.shadowAnimator.SetTransition(this.GetTransition());

		this.destroyTimer.SetTimer(0.5f);
	}

	/// <summary>
	/// The switch is set only when hitSwitchDelay passes its check; zeroing Ratio makes the check
	/// pass again before the next switch.
	/// </summary>
	private void BreakableProp_DamagedPlayerHouse_OnDamaged(DamageInstance obj)
	{
		if (hitSwitchDelay.Check())
        {
			SwitchManager.SetSwitch("Attack_PlayerHouse", true);
			hitSwitchDelay.Ratio = 0;
		}

	}

	private void BreakableProp_DamagedPlayerHouse_OnBreak(BreakableProp obj)
	{
		this.RpcBreakEffect();

		this.RpcSetTransformEffect();
	}
    
    [ClientRpc]
	private void RpcBreakEffect()
	{
		SwitchManager.SetSwitch("RebuildDone", true);

		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, Vector2.right * 0.1875f, 0.2f, 1);
	}

	protected override void Update()
	{
		base.Update();

		if (this.isServer)
        {
			this.hitSwitchDelay.AddTimer(Time.deltaTime);
			// Steps 3 and above have no case, so past step 2 Update no longer changes the step.
			switch(this.currentStep)
            {
				case 0:
				case 1:
                    {
						// The delivery count is copied as is and can jump ahead; a count of 3 sets
						// step 3 and skips the HP check of case 2.
						if (this.delayTimer.Update(Time.deltaTime))
                        {
							var woodDeliveryCount = SaveManager.CurrentRun.GetInt("WOOD_DELIVERY_COUNT");

							this.currentStep	= woodDeliveryCount;
						}
                    }
					break;
				case 2:
					{
						// The only place the step moves past what the delivery count set.
						if (this.HPRatio < 0.5f)
						{
							this.currentStep = this.currentStep + 1;
						}
					}
					break;
			}
		}

	}

	public override EApplyDamageResult ApplyDamage(DamageInstance instance)
	{
		if (!isServer || this.IsBroken)
			return EApplyDamageResult.Fail_Absolute;


		// Below step 2 the house takes no damage, which also keeps its HP above half until then.
		if (this.currentStep < 2)
			return EApplyDamageResult.Fail_Absolute;


		if (instance.origin == null)
			return EApplyDamageResult.Fail_Absolute;

		if (instance.origin is UnitAvatar)
        {
			var weapon	= (instance.origin as UnitAvatar).GetComponent<WeaponControllerSimple>();
			if (weapon == null || weapon.currentWeapon == null || weapon.currentWeapon.entityId != this.targetWeapon.id)
				return EApplyDamageResult.Fail_Absolute;
        }
		else
        {
			return EApplyDamageResult.Fail_Absolute;
		}



		var result	= base.ApplyDamage(instance);

		if (result == EApplyDamageResult.Success)
        {
			this.RpcCreateBuildFx(instance.damagePoint);
        }

		return result;
	}

	[ClientRpc]
	private void RpcCreateBuildFx(Vector3 point)
    {
		var fx		= SpriteFx.Pool.Spawn(this.buildFx_L_Prefab, point + Vector3.down * 0.0001f);
		var mover	= fx.GetComponent<SimpleMover>();
		fx.animationSpeed	= UnityEngine.Random.Range(4.5f, 5.5f);
		mover.moveAngle		= UnityEngine.Random.Range(0f, 360f);
		mover.moveSpeed		= UnityEngine.Random.Range(0.25f, 0.5f);

		for (int i = 0; i < 2; i++)
        {
			fx			= SpriteFx.Pool.Spawn(this.buildFx_M_Prefab, point + Vector3.down * 0.0001f);
			mover		= fx.GetComponent<SimpleMover>();
			fx.animationSpeed	= UnityEngine.Random.Range(2f, 3.25f);
			mover.moveAngle		= UnityEngine.Random.Range(0f, 360f);
			mover.moveSpeed		= UnityEngine.Random.Range(0.375f, 1.0f);
		}

		for (int i = 0; i < 3; i++)
		{
			fx			= SpriteFx.Pool.Spawn(this.buildFx_S_Prefab, point + Vector3.down * 0.0001f);
			mover		= fx.GetComponent<SimpleMover>();
			fx.animationSpeed	= UnityEngine.Random.Range(1.75f, 3.25f);
			mover.moveAngle		= UnityEngine.Random.Range(0f, 360f);
			mover.moveSpeed		= UnityEngine.Random.Range(0.5f, 1.5f);
		}
	}

	/// <summary>
	/// Lets server code replay the break burst without breaking the prop; on a client it does
	/// nothing.
	/// </summary>
	public void CreateTransformFx()
    {
		if (!this.isServer)
			return;

		this.RpcSetTransformEffect();
	}
    
    [ClientRpc]
	private void RpcSetTransformEffect()
    {
		var fx	= SpriteFx.Pool.Spawn(this.fxPrefab, base.transform.position + Vector3.down * 0.0001f);
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, Vector2.right * 0.1875f, 0.2f, 1.0f);

		// Build particles scatter around a point half a unit above the prop, and each is sent away
		// from it within 20 degrees either way.
		var center	= base.transform.position + Vector3.up * 0.5f;

		{
			int buildFxCount	= 1;
			int buildMFxCount	= 2;
			// Random.Range with int bounds excludes the upper bound, so this gives 3 or 4 small
			// pieces.
			int buildSFxCount	= 3 + UnityEngine.Random.Range(0, 2);


			int ccwFlag			= UnityEngine.Random.Range(0, 2);



			for (int i = 0; i < buildFxCount; i++)
			{
				var p	= (Vector3) UnityEngine.Random.insideUnitCircle;
				// Squashing y by 0.4 and scaling by 0.5 places the large piece within 0.5 across
				// and 0.2 up or down of center.
				p.y		*= 0.4f;

				fx			= SpriteFx.Pool.Spawn(this.buildFx_L_Prefab, center + p * 0.5f);
				fx.animationSpeed	= 3.5f + UnityEngine.Random.Range(-0.5f, 0.5f);
				var mv		= fx.GetComponent<SimpleMover>();

				var torwardV	= fx.transform.position - center;
				mv.moveAngle		= BratavexUtility.GetAngle(torwardV) + UnityEngine.Random.Range(-20f, 20f);
				mv.moveSpeed		= UnityEngine.Random.Range(0.25f, 0.5f);
			}

			for (int i = 0; i < buildMFxCount; i++)
			{
				var p	= BratavexUtility.GetVector3FromAngle(90f * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) + UnityEngine.Random.Range(-15f, 15f));
				p.y		*= 0.4f;

				fx			= SpriteFx.Pool.Spawn(this.buildFx_M_Prefab, center + p * 0.5f);
				fx.animationSpeed	= 3f + UnityEngine.Random.Range(-0.5f, 0.5f);
				var mv		= fx.GetComponent<SimpleMover>();

				var torwardV	= fx.transform.position - center;
				mv.moveAngle		= BratavexUtility.GetAngle(torwardV) + UnityEngine.Random.Range(-20f, 20f);
				mv.moveSpeed		= UnityEngine.Random.Range(0.375f, 0.75f);
			}
				
			for (int i = 0; i < buildSFxCount; i++)
			{
				// Small pieces alternate sides by index: with ccwFlag 1, i 0 gives +90, i 1 gives
				// -90, i 2 gives +90, so the flag only picks the first side.
				var p	= BratavexUtility.GetVector3FromAngle(90f * ((ccwFlag + i) % 2 == 0 ? -1 : 1) + UnityEngine.Random.Range(-30f, 30f));
				p.y		*= 0.4f;

				fx			= SpriteFx.Pool.Spawn(this.buildFx_S_Prefab, center + p * 1.25f);
				fx.animationSpeed	= 2.5f + UnityEngine.Random.Range(-0.5f, 0.5f);
				var mv		= fx.GetComponent<SimpleMover>();

				var torwardV	= fx.transform.position - center;
				mv.moveAngle		= BratavexUtility.GetAngle(torwardV) + UnityEngine.Random.Range(-20f, 20f);
				mv.moveSpeed		= UnityEngine.Random.Range(0.75f, 1f);
			}
		}
	}


}
