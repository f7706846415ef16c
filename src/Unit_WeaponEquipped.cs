/*
 * Drives a weapon-carrying unit's attacks, aim, animation states and attack warnings. Start builds
 * one trigger per named attack animation. SetAnimationTransition wires those triggers, a
 * held-attack flag and the weapon's upside aim into idle, move, attack and back-facing
 * transitions. RequestCustomSpriteAnimation sets those triggers and that flag, and the cancel
 * paths clear them. StartAttack and StopAttack pass press and release to the weapon controller,
 * and StartAttack may spawn a melee or range warning that Update keeps aimed. On the server, the
 * unit's damage and dash stats are registered and the weapon's begin and end swing callbacks are
 * relayed as events.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_WeaponEquipped : UnitAvatar
{
    [Header( "Weapon Equipped Unit" )]
    public bool canLookBack = false;

    public enum AttackType
    {
        Melee,
        Range
    }

    [System.Serializable]
    public struct AttackAnimationData
    {
        public string name;
        public bool canLookBack;
        public bool isLoopAnimation;
    }
    /// <summary>
    /// Each name must be unique and must match an FSM state. When look-back applies, name_BACK must
    /// also exist, and name_STOP plus name_STOP_BACK for looping entries. The inspector may replace
    /// these defaults.
    /// </summary>
    public List<AttackAnimationData> attackAnimationDatas = new List<AttackAnimationData>()
    {
        new AttackAnimationData(){name = "GREATSWORDSWING", canLookBack = true, isLoopAnimation = false},
        new AttackAnimationData(){name = "WHIRLWINDREADY", canLookBack = false, isLoopAnimation = true},
    };
    /// <summary>
    /// Keyed by attack name, plus name_STOP for looping attacks. It is filled in Start, so before
    /// that CheckAttackAnimation returns false for every name.
    /// </summary>
    Dictionary<string, Trigger> attackAnimationTriggers = new Dictionary<string, Trigger>();
    void InitializeAttackAnimationTriggers()
    {
        foreach(var data in attackAnimationDatas)
        {
            // Dictionary.Add throws on a duplicate key, so two entries with one name fail here.
            // Running this method twice fails the same way. With the defaults the keys are
            // GREATSWORDSWING, WHIRLWINDREADY and WHIRLWINDREADY_STOP.
            attackAnimationTriggers.Add(data.name, new Trigger(false));

            if (data.isLoopAnimation == true)
            {
                attackAnimationTriggers.Add(data.name + "_STOP", new Trigger(false));
            }
        }
    }

    [Header( "Dash" )]
    public int dashCount = 2;

    [Header( "Weapon" )]
    public WeaponControllerSimple weaponController;
    public AttackType attackType = AttackType.Melee;

    /// <summary>
    /// Held-attack flag for the ATTACK states. "Attack_Start" sets it and "Attack_Stop" or the
    /// cancel RPC clears it.
    /// </summary>
    private bool attackingAnimationRequest = false;

    public bool CheckAttackAnimation(string name)
    {
        // The ContainsKey check makes an unknown name return false instead of throwing
        // KeyNotFoundException.
        return attackAnimationTriggers.ContainsKey(name) && attackAnimationTriggers[name].IsTriggered();
    }

    public event System.Action onBeginAttackAnimation;
    public event System.Action onEndAttackAnimation;
    /// <summary>
    /// These flags make repeated press or release calls no-ops, so the weapon controller sees each
    /// button edge once.
    /// </summary>
    private bool isAttackButtonDown = false;
    private bool isSubAttackButtonDown = false;

    [Header( "Warning" )]
    public bool showAttackWarning = true;
    public AttackType attackWarningType = AttackType.Melee;
    private UI_ObjectPoolable warningInstance;
    private UI_AOEWarning_MeleeAttackLine meleeWarning;
    private UI_AOEWarning_RangeAttackLine rangeWarning;
    [Header( "MeleeWarning" )]
    public float meleeWarningTime = 1.5f;
    public Vector2 meleeWarningArea = new Vector2(2f, 3f);

    [Header( "RangeWarning" )]
    public float rangeWarningDistance = 3f;

    protected override void Start()
    {
        base.Start();

        InitializeAttackAnimationTriggers(); //override Start을 안하게 되면 충돌날 수 있음.
    }

    protected override void Update()
    {
        base.Update();

        // Unity's object bool is false for null or destroyed objects, so this covers both cases.
        if (warningInstance == true)
        {
            var warningSpawned = warningInstance.IsSpawned;

            if (warningSpawned == true)
            {
                // Aims at the current look position. For a melee warning only the angle is
                // refreshed, so the warning turns with the unit each frame.
                var toTarget = (Vector3)CurrentLookingPosition - transform.position;
                switch (attackWarningType)
                {
                    case Unit_WeaponEquipped.AttackType.Melee:
                        meleeWarning.SetAngle(BratavexUtility.GetAngle(toTarget));
                        break;
                    case Unit_WeaponEquipped.AttackType.Range:
                        // Redraws the line from the unit's current position, three units toward
                        // the target. That matches the length used when StartAttack created it.
                        rangeWarning.SetFromTo(transform.position, transform.position + toTarget.normalized * 3f);
                        break;
                }
            }
            else
            {
                // The pooled warning has gone back to the pool, so the references are dropped.
                // Later frames then stop steering an instance that may already be reused
                // elsewhere.
                warningInstance = null;
                meleeWarning = null;
                rangeWarning = null;
            }
        }

        // Pushes the aim to the weapon every frame, whether or not a warning is shown.
        weaponController.aimedPositionClientside = (Vector3)CurrentLookingPosition;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // All four damage stats get the same attack value.
        AddCustomStat(ECustomStat.PhysicalDamage, attack);
        AddCustomStat(ECustomStat.FireDamage, attack);
        AddCustomStat(ECustomStat.IceDamage, attack);
        AddCustomStat(ECustomStat.LightningDamage, attack);
        AddCustomStat(ECustomStat.DashCount, dashCount);

        // The handlers are subscribed only on the server, so the weapon's swing callbacks reach
        // the begin and end events only there. OnStopServer removes the same handlers, which keeps
        // a restarted server from firing them twice.
        weaponController.OnEndAttackAnimation += OnEndAttackAnimation;
        weaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        weaponController.OnEndAttackAnimation -= OnEndAttackAnimation;
        weaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
    }

    public void EquipWeapon(WeaponEntity weapon)
    {
        weaponController.EquipWeapon(false, weapon.id, false);
    }

    /// <summary>
    /// Adds this unit's transitions to the base list. When canLookBack is set, the weapon's
    /// isUpsideAimed splits every state into a front and a _BACK variant. Otherwise only front
    /// states are entered from idle and move.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();

        if(canLookBack == true)
        {
            list.Add(new FSMTransitionMetadata("IDLE_BACK", "IDLE", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed), false));
            list.Add(new FSMTransitionMetadata("IDLE", "IDLE_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed), false));

            list.Add(new FSMTransitionMetadata("MOVE_BACK", "MOVE", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed), false));
            list.Add(new FSMTransitionMetadata("MOVE", "MOVE_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed), false));

            list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));
            list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && !IsAvailableMoveByInput), false));

            list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => attackingAnimationRequest == false), false));

            list.Add(new FSMTransitionMetadata("IDLE_BACK", "MOVE_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));
            list.Add(new FSMTransitionMetadata("MOVE_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && !IsAvailableMoveByInput), false));

            list.Add(new FSMTransitionMetadata("IDLE_BACK", "ATTACK_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("MOVE_BACK", "ATTACK_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("ATTACK_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => attackingAnimationRequest == false), false));


            // Each foreach iteration captures its own data, so every criterion lambda checks its
            // own entry's trigger.
            foreach (var data in attackAnimationDatas)
            {
                if (data.canLookBack == true)
                {
                    list.Add(new FSMTransitionMetadata("IDLE", data.name, new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("MOVE", data.name, new FSMTransitionCriteria(() => !weaponController.isUpsideAimed && CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("IDLE_BACK", data.name + "_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("MOVE_BACK", data.name + "_BACK", new FSMTransitionCriteria(() => weaponController.isUpsideAimed && CheckAttackAnimation(data.name)), false));

                    // A non-looping attack leaves with an always-true criterion and the last
                    // argument true, unlike the input-driven transitions that pass false. A
                    // looping attack stays in place until its _STOP trigger fires, then passes
                    // through the _STOP state.
                    if (data.isLoopAnimation == false)
                    {
                        list.Add(new FSMTransitionMetadata(data.name, "IDLE", new FSMTransitionCriteria(() => true), true));
                        list.Add(new FSMTransitionMetadata(data.name + "_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => true), true));
                    }
                    else
                    {
                        list.Add(new FSMTransitionMetadata(data.name, data.name + "_STOP", new FSMTransitionCriteria(() => CheckAttackAnimation(data.name + "_STOP")), false));
                        // The back-facing loop has no trigger of its own and shares name_STOP with
                        // the front one. Setting "WHIRLWINDREADY_STOP" therefore stops whichever
                        // facing is playing.
                        list.Add(new FSMTransitionMetadata(data.name + "_BACK", data.name + "_STOP_BACK", new FSMTransitionCriteria(() => CheckAttackAnimation(data.name + "_STOP")), false));
                        list.Add(new FSMTransitionMetadata(data.name + "_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));
                        list.Add(new FSMTransitionMetadata(data.name + "_STOP_BACK", "IDLE_BACK", new FSMTransitionCriteria(() => true), true));
                    }
                }
                else
                {
                    // An attack without look-back is entered from both front and back states, and
                    // it always returns to the front IDLE.
                    list.Add(new FSMTransitionMetadata("IDLE", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("MOVE", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("IDLE_BACK", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                    list.Add(new FSMTransitionMetadata("MOVE_BACK", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));

                    if (data.isLoopAnimation == false)
                    {
                        list.Add(new FSMTransitionMetadata(data.name, "IDLE", new FSMTransitionCriteria(() => true), true));
                    }
                    else
                    {
                        list.Add(new FSMTransitionMetadata(data.name, data.name + "_STOP", new FSMTransitionCriteria(() => CheckAttackAnimation(data.name + "_STOP")), false));
                        list.Add(new FSMTransitionMetadata(data.name + "_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));
                    }
                }
            }
        }
        else
        {
            list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));
            list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false));

            list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => attackingAnimationRequest == true), false));
            list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => attackingAnimationRequest == false), false));

            foreach (var data in attackAnimationDatas)
            {
                list.Add(new FSMTransitionMetadata("IDLE", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                list.Add(new FSMTransitionMetadata("MOVE", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                list.Add(new FSMTransitionMetadata("IDLE_BACK", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));
                list.Add(new FSMTransitionMetadata("MOVE_BACK", data.name, new FSMTransitionCriteria(() => CheckAttackAnimation(data.name)), false));

                if (data.isLoopAnimation == false)
                {
                    list.Add(new FSMTransitionMetadata(data.name, "IDLE", new FSMTransitionCriteria(() => true), true));
                }
                else
                {
                    list.Add(new FSMTransitionMetadata(data.name, data.name + "_STOP", new FSMTransitionCriteria(() => CheckAttackAnimation(data.name + "_STOP")), false));
                    list.Add(new FSMTransitionMetadata(data.name + "_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Removes any warning first. Then it releases both attack inputs, which do nothing if not
    /// held, so the call is harmless when idle. Last it raises onEndAttackAnimation, so listeners
    /// see the attack end even if the weapon never reported it.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
            meleeWarning = null;
            rangeWarning = null;
        }

        steeringSpeed = 1f;
        StopAttack();
        StopSpecialAttack();
        onEndAttackAnimation?.Invoke();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clearing the hold flag and every trigger removes what drives the ATTACK and named-attack
        // transitions. Looping attacks and held attacks would otherwise keep playing.
        attackingAnimationRequest = false;

        foreach(var kv in attackAnimationTriggers)
        {
            kv.Value.SetValue(false);
        }
    }

    /// <summary>
    /// "Attack_Start" and "Attack_Stop" toggle the held-attack flag. Any other request must be a
    /// registered trigger name, such as "WHIRLWINDREADY_STOP" for the default loop. Unregistered
    /// names only log a warning.
    /// </summary>
    public override void RequestCustomSpriteAnimation(string request)
    {
        switch (request)
        {
            case "Attack_Start":
                attackingAnimationRequest = true;
                break;
            case "Attack_Stop":
                attackingAnimationRequest = false;
                break;
            default:
                if (attackAnimationTriggers.ContainsKey(request) == true)
                {
                    attackAnimationTriggers[request].SetValue(true);
                }
                else
                {
                    Debug.LogWarning("커스텀 스프라이트 애니메이션 지정되지 않음 : " + request);
                }
                break;
        }
    }

    public void StartAttack(float expectedReleaseTriggerTime)
    {
        if(isAttackButtonDown == true)
        {
            return;
        }

        isAttackButtonDown = true;
        attackPhase = EMonsterAttackPhase.Ready;
        // Passes the unnormalized 2D offset from the unit to the look position, with 0 as the
        // second argument.
        weaponController.AttackButtonDown(CurrentLookingPosition - (Vector2)transform.position, 0);

        if (showAttackWarning == true)
        {
            // A warning left from an earlier press is despawned, so at most one warning belongs to
            // this unit.
            if (warningInstance != null)
            {
                warningInstance.Despawn();
                warningInstance = null;
            }

            // With no CombatManager present the warning is always shown. Otherwise the manager
            // decides for this unit.
            if(CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this) == true)
            {
                Vector3 toTarget = (Vector3)CurrentLookingPosition - transform.position;
                switch (attackWarningType)
                {
                    case AttackType.Melee:
                        // The warning uses meleeWarningArea, the angle toward the target,
                        // meleeWarningTime and 0.5f. With the defaults that is a 2 by 3 area
                        // lasting 1.5 time units.
                        warningInstance = meleeWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, meleeWarningArea, BratavexUtility.GetAngle(toTarget), meleeWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);

                        break;
                    case AttackType.Range:
                        // expectedReleaseTriggerTime is used only here. If the target sits on the
                        // unit, normalized returns zero and the line collapses to a point.
                        warningInstance = rangeWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + toTarget.normalized * 3f, AOEWarningFactory.HostileWarningColor, expectedReleaseTriggerTime);

                        break;
                }
            }
        }
    }

    /// <summary>
    /// Only a held attack is released. That lets CancelCurrentAction call this unconditionally.
    /// </summary>
    public void StopAttack()
    {
        if(isAttackButtonDown == false)
        {
            return;
        }

        isAttackButtonDown = false;
        attackPhase = EMonsterAttackPhase.None;
        weaponController.AttackButtonUp();
    }

    /// <summary>
    /// Mirrors StartAttack for the secondary button but shows no warning. Both buttons write the
    /// same attackPhase, so releasing either one sets it to None.
    /// </summary>
    public void StartSpecialAttack()
    {
        if (isSubAttackButtonDown == true)
        {
            return;
        }

        isSubAttackButtonDown = true;
        attackPhase = EMonsterAttackPhase.Ready;
        weaponController.SubAttackButtonDown(CurrentLookingPosition - (Vector2)transform.position);
    }

    public void StopSpecialAttack()
    {
        if (isSubAttackButtonDown == false)
        {
            return;
        }

        isSubAttackButtonDown = false;
        attackPhase = EMonsterAttackPhase.None;
        weaponController.SubAttackButtonUp();
    }

    /// <summary>
    /// Relays the weapon's swing start. The swing id is not passed on.
    /// </summary>
    public void OnBeginAttackAnimation(int swingId)
    {
        onBeginAttackAnimation?.Invoke();
    }

    public void OnEndAttackAnimation()
    {
        onEndAttackAnimation?.Invoke();
    }

    public override void UpdateFollowerTransparency(int ownerIndex)
    {
        base.UpdateFollowerTransparency(ownerIndex);

        // Index 0 reads PartyMemberFX, with 1 when unset. Index 1 reads MyFX, with 0 when unset.
        // Any other index keeps 0, so the weapon stays opaque.
        var setting = 0;

        if (ownerIndex == 0)
        {
            setting = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        }
        else if(ownerIndex == 1)
        {
            setting = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
        }

        // Unity's object bool makes a missing or destroyed link anywhere in the chain skip the
        // tint.
        if (weaponController && weaponController.currentWeapon && weaponController.currentWeapon.mainWeaponBody && weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer)
        {
            // Setting 1, 2 and 3 give alpha 0.5, 0.15 and 0. For example, a party member with no
            // saved option reads 1 and is drawn at half alpha.
            switch (setting)
            {
                case 1:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new Color(1, 1, 1, 0.5f);
                    return;
                case 2:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new Color(1, 1, 1, 0.15f);
                    return;
                case 3:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new Color(1, 1, 1, 0);
                    return;
            }

            // Settings outside 1 to 3 fall through to full opacity. This also undoes an earlier
            // fade.
            weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new Color(1, 1, 1, 1);
        }
    }
}
