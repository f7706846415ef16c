/*
 * Builds a barrier row of one to ten segments whose element, direction and length set its
 * collider, segment layout, animation and break effects. On the server the element may be picked
 * at random, seeded by RandomID. Length and direction reach clients through SetCustomSettings, or
 * are loaded by the IXml Import and saved by Export; each path then refreshes segment visibility,
 * collider size and positions. Successful hits raise a client trigger that re-enters the current
 * element state, and breaking spawns element-specific debris above each shown segment.
 */
using System;
using System.Xml.Linq;

using UnityEngine;
using System.Collections.Generic;

using Mirror;


public class BreakableProp_ElementalBarrier : BreakableProp, IXml
{
	public enum EDirection
	{
		Horizontal,
		Vertical
	}

	[Header("Elemental Barrier")]
	public bool isRandomElementalType				= true;

	public Transform barrierRoot;
    /// <summary>
    /// Only the first barrierLength entries are shown; Import clamps the length to this array's
    /// size.
    /// </summary>
    public GameObject[] barriers					= new GameObject[10];
	[Range(1, 10)]
	public int barrierLength						= 1;
	public EDirection direction;

	public BoxCollider2D barrierCollider;
	public BoxCollider2D hitboxCollider;


	private Animator2D_MultipleSpriteRenderer barrierAnimator;

	[Header("Barrier Destroy Fx")]
	public GameObject[] barrierDestroyFxs_Lightning;
	public GameObject[]	barrierDestroyFxs_Ice;
	public GameObject[]	barrierDestroyFxs_Fire;
	public GameObject[]	barrierDestroyFxs_Physical;
    
    
    /// <summary>
    /// Runs on each client and refreshes segments, collider and positions in the same order Import
    /// uses.
    /// </summary>
    [ClientRpc]
	public void RpcSetCustomSettings(int length, EDirection direction)
	{
		this.barrierLength	= length;
		this.direction		= direction;

		UpdateBarrierVisibility();
		UpdateColliderSize();
		UpdateBarrierPositions();
	}

	/// <summary>
	/// Set on clients by RpcSetHitTrigger and read by the element states' self-transitions.
	/// </summary>
	private Trigger hitTrigger	= new Trigger();




    public override void OnStartServer()
    {
        base.OnStartServer();

		// Seeding with RandomID makes the element depend only on that id; Next(0, 4) yields 0 to
		// 3, cast straight to EDamageElementalType.
		var rand	= new System.Random(this.RandomID);
		if (this.isBreakableByElemental && this.isRandomElementalType)
        {
			this.elementalType	= (EDamageElementalType)rand.Next(0, 4);
        }
	}
    
    public void SetCustomSettings(int length, EDirection direction)
    {
		if (!this.isServer)
			return;

		this.RpcSetCustomSettings(length, direction);
	}
    /// <summary>
    /// Only successful hits notify clients, so the element state re-enters once per landed hit.
    /// </summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
		var result	= base.ApplyDamage(instance);
		if (result == EApplyDamageResult.Success)
        {
			this.RpcSetHitTrigger();
        }

		return result;
	}
    
    [ClientRpc]
	private void RpcSetHitTrigger()
    {
		this.hitTrigger.SetValue(true);
	}
    
    [ClientRpc]
	protected override void RpcBreak()
	{
		base.RpcBreak();


		for (int barrierIndex = 0; barrierIndex < this.barrierLength; barrierIndex++)
        {
			GameObject[] effects	= null;

			switch(elementalType)
            {
				case EDamageElementalType.Lightning:
					effects	= barrierDestroyFxs_Lightning;
					break;
				case EDamageElementalType.Ice:
					effects = barrierDestroyFxs_Ice;
					break;
				case EDamageElementalType.Fire:
					effects = barrierDestroyFxs_Fire;
					break;
				case EDamageElementalType.Physical:
					effects = barrierDestroyFxs_Physical;
					break;
			}

			// An element outside the four cases, or an empty list, gives that segment no effects.
			if (effects == null || effects.Length == 0)
				continue;

			List<int> effectIndexList	= null;
			if (UnityEngine.Random.Range(0, 2) == 0)
            {
                effectIndexList = new List<int>()
                {
                    0, 2, 4
                };
            }
            else
            {
                effectIndexList = new List<int>()
                {
                    1, 3, 5
                };
            }


            for (int effectIndex = 0; effectIndex < effectIndexList.Count; effectIndex++)
            {
				int index	= effectIndexList[effectIndex];

				// Stops at the first index past the list: with four effects the odd set spawns
				// indices 1 and 3 and stops at 5.
				if (index >= effects.Length)
                    break;

				var fx	= SpriteFx.Pool.Spawn(effects[index], this.barriers[barrierIndex].transform.position + new Vector3(0, 1.5f, 0));
                fx.animationSpeed	= UnityEngine.Random.Range(0.75f, 1.5f);
            }
			

        }
		
	}
    

    private void UpdateBarrierVisibility()
	{
		if (barrierRoot == null)
			return;

		for (int i = 0; i < this.barriers.Length; i++)
		{
			if (this.barriers[i] != null)
			{
				this.barriers[i].SetActive(i < barrierLength);
			}
		}
	}

	private void UpdateColliderSize()
	{
		if (barrierCollider != null && hitboxCollider != null)
		{
			// Horizontal spans barrierLength along x, Vertical along y, and the hitbox is 0.375
			// larger on each axis; length 3 horizontal gives 3 by 1 and 3.375 by 1.375.
			barrierCollider.size = direction == 0 ? new Vector2(this.barrierLength, 1) : new Vector2(1, this.barrierLength);
			hitboxCollider.size = barrierCollider.size + new Vector2(0.375f, 0.375f);
		}
	}

	private void UpdateBarrierPositions()
	{

		if (barrierRoot == null)
			return;

		for (int i = 0; i < barrierLength && i < this.barriers.Length; i++)
		{
			if (this.barriers[i] != null)
			{
				Vector3 fixedPos;

				// Segments are centred on the root along the axis: horizontal length 3 gives x of
				// -1, 0, 1 at y -0.5; vertical length 3 gives y of -1.5, -0.5, 0.5.
				if ((int)this.direction == 0)
				{
					float _offsetX		= (barrierLength - 1) * 0.5f;
					fixedPos	= new Vector3(i - _offsetX, -0.5f, 0);
				}
				else
				{
					float _offsetY		= (barrierLength - 1) * 0.5f;
					fixedPos	= new Vector3(0, i - _offsetY - 0.5f, 0);
				}

				this.barriers[i].transform.localPosition	= fixedPos;
			}
		}
	}

	/// <summary>
	/// From IDLE, direction and element choose one of eight states, and each state loops to itself
	/// when the hit trigger is read. The name check keeps ANY from re-entering BROKEN once there.
	/// This method adds no exit from IDLE for any other element.
	/// </summary>
	protected override List<FSMTransitionMetadata> GetTransition()
	{
		var transitions = base.GetTransition();

		transitions.Add(new FSMTransitionMetadata("IDLE", "LIGHTNING_H", () => this.direction == EDirection.Horizontal && this.elementalType == EDamageElementalType.Lightning));
        transitions.Add(new FSMTransitionMetadata("IDLE", "LIGHTNING_V", () => this.direction == EDirection.Vertical && this.elementalType == EDamageElementalType.Lightning));

		transitions.Add(new FSMTransitionMetadata("LIGHTNING_H", "LIGHTNING_H", () => this.hitTrigger.IsTriggered()));
		transitions.Add(new FSMTransitionMetadata("LIGHTNING_V", "LIGHTNING_V", () => this.hitTrigger.IsTriggered()));


		transitions.Add(new FSMTransitionMetadata("IDLE", "ICE_H", () => this.direction == EDirection.Horizontal && this.elementalType == EDamageElementalType.Ice));
		transitions.Add(new FSMTransitionMetadata("IDLE", "ICE_V", () => this.direction == EDirection.Vertical && this.elementalType == EDamageElementalType.Ice));

		transitions.Add(new FSMTransitionMetadata("ICE_H", "ICE_H", () => this.hitTrigger.IsTriggered()));
		transitions.Add(new FSMTransitionMetadata("ICE_V", "ICE_V", () => this.hitTrigger.IsTriggered()));

		transitions.Add(new FSMTransitionMetadata("IDLE", "FIRE_H", () => this.direction == EDirection.Horizontal && this.elementalType == EDamageElementalType.Fire));
		transitions.Add(new FSMTransitionMetadata("IDLE", "FIRE_V", () => this.direction == EDirection.Vertical && this.elementalType == EDamageElementalType.Fire));

		transitions.Add(new FSMTransitionMetadata("FIRE_H", "FIRE_H", () => this.hitTrigger.IsTriggered()));
		transitions.Add(new FSMTransitionMetadata("FIRE_V", "FIRE_V", () => this.hitTrigger.IsTriggered()));


		transitions.Add(new FSMTransitionMetadata("IDLE", "PHYSICAL_H", () => this.direction == EDirection.Horizontal && this.elementalType == EDamageElementalType.Physical));
		transitions.Add(new FSMTransitionMetadata("IDLE", "PHYSICAL_V", () => this.direction == EDirection.Vertical && this.elementalType == EDamageElementalType.Physical));

		transitions.Add(new FSMTransitionMetadata("PHYSICAL_H", "PHYSICAL_H", () => this.hitTrigger.IsTriggered()));
		transitions.Add(new FSMTransitionMetadata("PHYSICAL_V", "PHYSICAL_V", () => this.hitTrigger.IsTriggered()));

		transitions.Add(new FSMTransitionMetadata("ANY", "BROKEN", () => this.IsBroken && this.animator.CurrentStateName != "BROKEN"));

		return transitions;
	}

	protected override void Start()
	{
		base.Start();

		if (barrierAnimator == null)
		{
			barrierAnimator		= base.GetComponent<Animator2D_MultipleSpriteRenderer>();
			// The renderer list is built once, from the segments within barrierLength when Start
			// runs.
			this.barrierAnimator.spriteRenderers	= new List<SpriteRenderer>();



			for (int index = 0; index < this.barrierLength && index < this.barriers.Length; index++)
			{
				if (this.barriers[index] != null)
				{
					this.barrierAnimator.spriteRenderers.Add(this.barriers[index].GetComponent<SpriteRenderer>());
				}
			}

		}
	}

    /// <summary>
    /// A missing barrier child leaves everything unchanged, a missing field keeps its current
    /// value, and an unrecognised direction is ignored.
    /// </summary>
    public void Import(XElement element)
	{
		var barrierElement	= element.Element("barrier");
		if (barrierElement == null)
			return;
		
		var lengthElement	= barrierElement.Element("length");
		if (lengthElement != null)
		{
			// int.Parse throws on non-numeric text; clamping turns 15 into 10 and 0 into 1 with
			// the default ten-slot array.
			int parseLength		= int.Parse(lengthElement.Value);
			barrierLength	= Mathf.Clamp(parseLength, 1, barriers.Length);
		}

		var directionElement		= barrierElement.Element("direction");
		if (directionElement != null)
		{
			if (Enum.TryParse<EDirection>(directionElement.Value, out EDirection parseDirection))
			{
				direction	= parseDirection;
			}
		}

		UpdateBarrierVisibility();
		UpdateColliderSize();
		UpdateBarrierPositions();

	}
    
    /// <summary>
    /// Returns the barrier element itself, which Import expects to find as a child of its argument.
    /// </summary>
    public XElement Export()
    {
        var element			= new XElement("barrier");

		element.Add(new XElement("length", barrierLength));
		element.Add(new XElement("direction", direction.ToString()));
		
        return element;
    }
}
