using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Base of the player's weapons. The server spawns a weapon's prefab and sets its owner (the
/// WeaponControllerSimple); on every peer the weapon then hangs under the owner's weapon parent
/// and becomes its current weapon. The controller forwards input and animation events here;
/// subclasses override the input and animation hooks. Attacks are the fire data of each
/// swing: the projectile created for the owner with its standard damage, the swing effect and
/// the attack dash. Each hit of a basic, dash or special attack goes to OnAttack_Basic/Dash/Special
/// and the controller's events; each creation to onBasicAttackCreated, OnCreateDashAttackServerside
/// or OnSpecialAttackCreated.
/// </summary>
public class WeaponSimple : NetworkBehaviour
{
    [SyncVar(hook = nameof(HookOwner))]
    public WeaponControllerSimple owner;
    public WeaponControllerSimple Networkowner
    {
        get => owner;
        set
        {
            WeaponControllerSimple old = owner;
            owner = value;
            if (old != value)
            {
                HookOwner(old, value);
            }
        }
    }

    [SyncVar] public int entityId = -1;
    [SyncVar] public float attackSpeedAmplify;
    public float NetworkattackSpeedAmplify
    {
        get => attackSpeedAmplify;
        set => attackSpeedAmplify = value;
    }
    public bool isRangedWeapon;
    /// <summary>A counter: the weapon has a dash attack while it is at least 1.</summary>
    public int isDashAttackAvailable = 1;
    /// <summary>How much one swing weighs for the effects that proc per swing (1: a plain swing).</summary>
    public float attackWeightPerSwing = 1f;
    public List<WeaponAddon> addons = new List<WeaponAddon>();
    /// <summary>Raised on the server for each basic attack projectile: (index, projectile).</summary>
    public Action<int, ProjectileBase> onBasicAttackCreated;
    /// <summary>Raised on the server as a basic attack animation starts: its swing index.</summary>
    public Action<int> OnStartAttackServerside;
    /// <summary>The weapon actions an add-on changed, by name: the add-on and its parameter.</summary>
    public readonly Dictionary<string, (WeaponAddon source, string parameter)> changedWeaponActions = new Dictionary<string, (WeaponAddon, string)>();
    /// <summary>The owner's animator layer this weapon's motions are on (0: the base layer).</summary>
    public int animationLayer;

    [Header("Attacks")]
    public NewWeaponFireData[] basicAttacks = new NewWeaponFireData[0];
    public NewWeaponFireData[] dashAttacks = new NewWeaponFireData[0];
    public NewWeaponFireData[] specialAttacks = new NewWeaponFireData[0];
    /// <summary>The basic attack that ends the combo: the last one.</summary>
    public int finalComboIdx => basicAttacks.Length - 1;

    [Header("Renderers")]
    public WeaponBody mainWeaponBody;
    public SpriteRenderer mainWeaponRenderer;
    public SpriteRenderer subWeaponRenderer;

    public virtual bool CanCast => true;
    public virtual float AttackWeightPerSwing => attackWeightPerSwing;
    public virtual bool HasReloadInput => false;

    protected virtual void Awake()
    {
    }

    /// <summary>The add-ons end with the weapon, taking back what they gave its owner.</summary>
    protected virtual void OnDestroy()
    {
        if (Networkowner)
        {
            addons.ForEach(addon => addon.DisableAddon());
        }
    }

    public void SetEntity(int id)
    {
        entityId = id;
    }

    private void HookOwner(WeaponControllerSimple oldOwner, WeaponControllerSimple newOwner)
    {
        if (newOwner)
        {
            transform.SetParent(newOwner.mainWeaponParent ? newOwner.mainWeaponParent : newOwner.transform, false);
            transform.localPosition = Vector3.zero;
            newOwner.currentWeapon = this;
            newOwner.SetWeaponAnimationLayer(animationLayer);
        }
        OnInitialized(newOwner);
        if (newOwner && isServer)
        {
            addons.ForEach(addon => addon.EnableAddon());
        }
    }

    protected virtual void OnInitialized(WeaponControllerSimple controller)
    {
    }

    /// <summary>A named value of the weapon's state for add-ons and charms (0 when it has none).</summary>
    public virtual int GetWeaponParameter(string parameterName)
    {
        return 0;
    }

    public void ChangeWeaponActionFromServer(string actionName, WeaponAddon source, string parameter)
    {
        changedWeaponActions[actionName] = (source, parameter);
    }

    public void ResetWeaponActionFromServer(string actionName)
    {
        changedWeaponActions.Remove(actionName);
    }

    public void ChangeWeaponFormOnServer(string form)
    {
        Networkowner.currentWeaponForm = form;
    }

    #region Input
    public virtual void AttackButtonDown(int dashAttack)
    {
    }

    /// <summary>
    /// Starts the owner's dash attack when a dash attack is asked for and available and no swing
    /// plays, else its attack when no swing plays or the swing buffers the next attack.
    /// </summary>
    protected void TriggerAttack(int dashAttack)
    {
        if (dashAttack > 0 && isDashAttackAvailable >= 1 && Networkowner.currentWeaponSwing == -1)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
        }
        else if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }

    public virtual void AttackButtonUp()
    {
    }

    public virtual void SubAttackButtonDown()
    {
    }

    public virtual void SubAttackButtonUp()
    {
    }

    public virtual void ReloadButtonDown()
    {
    }

    public virtual void ReloadButtonUp()
    {
    }

    public virtual void CancelWeaponAction()
    {
    }
    #endregion

    #region Animation events
    public virtual void StartBasicAttackAnimation(int idx)
    {
    }

    public virtual void StartDashAttackAnimation(int idx)
    {
    }

    public virtual void StartSpecialAttackAnimation(int idx)
    {
    }

    public virtual void EndAttackAnimation()
    {
    }

    public void ReceiveMessage(string message)
    {
        OnServerReceivedMessage(message);
    }

    public void ReceiveMessageClientside(string message)
    {
        OnClientsideReceivedMessage(message);
    }

    protected virtual void OnServerReceivedMessage(string message)
    {
    }

    protected virtual void OnClientsideReceivedMessage(string message)
    {
    }
    #endregion

    #region Attacks
    public virtual NewWeaponFireData GetBasicAttack(int idx)
    {
        return idx >= 0 && idx < basicAttacks.Length ? basicAttacks[idx] : null;
    }

    public virtual NewWeaponFireData GetSpecialAttack(int idx)
    {
        return idx >= 0 && idx < specialAttacks.Length ? specialAttacks[idx] : null;
    }

    public virtual Vector3 FirePosition()
    {
        return Networkowner.shoulder.swingPoint.position;
    }

    public virtual Vector3 FirePosition_DashAttack()
    {
        return FirePosition();
    }

    public virtual Vector3 FirePosition_SpecialAttack()
    {
        return FirePosition();
    }

    public void CreateBasicAttackSwingFx(int idx)
    {
        ShowSwingFx(GetBasicAttack(idx), Networkowner.shoulder.swingPoint.position, Networkowner.shoulder.transform.eulerAngles);
    }

    public void CreateBasicAttackSwingFxFullyManual(NewWeaponFireData data)
    {
        ShowSwingFx(data, Networkowner.shoulder.swingPoint.position, Networkowner.shoulder.transform.eulerAngles);
    }

    /// <summary>The swing effect of data at the swing point, turned by eulerAngles, following the owner when followOwner.</summary>
    public void CreateSwingFx(NewWeaponFireData data, bool followOwner, Vector3 eulerAngles)
    {
        if (data != null)
        {
            data.CreateSwingFx(Networkowner.attackDirection.x < 0f, followOwner ? Networkowner.transform : null,
                Networkowner.shoulder.swingPoint.position, eulerAngles, 1f);
        }
    }

    public void CreateDashSwingFx(int idx, Vector3 position, Vector3 eulerAngles)
    {
        ShowSwingFx(idx >= 0 && idx < dashAttacks.Length ? dashAttacks[idx] : null, position, eulerAngles);
    }

    public void CreateSpecialSwingFx(int idx, Vector3 position, Vector3 eulerAngles)
    {
        ShowSwingFx(GetSpecialAttack(idx), position, eulerAngles);
    }

    /// <summary>Aimed to the left, the swing is mirrored so its top stays up.</summary>
    private void ShowSwingFx(NewWeaponFireData data, Vector3 position, Vector3 eulerAngles)
    {
        if (data != null)
        {
            bool flip = Networkowner.attackDirection.x < 0f;
            data.CreateSwingFx(flip, Networkowner.transform, position, eulerAngles, 1f);
        }
    }

    public void CreateBasicAttackProjectile(int idx, Vector3 direction, List<CombatBehaviour> sharedTargets, float attackDashScale, int mpConsumed)
    {
        CreateBasicAttackProjectileFullyManual(GetBasicAttack(idx), idx, Networkowner.shoulder.swingPoint.position, direction, sharedTargets, attackDashScale, mpConsumed);
    }

    public void CreateBasicAttackProjectileFullyManual(NewWeaponFireData data, int idx, Vector3 position, Vector3 direction,
        List<CombatBehaviour> sharedTargets, float attackDashScale, int mpConsumed)
    {
        CreateAttack(data, "BasicAttack", position, direction, sharedTargets, attackDashScale, 1f, 0,
            Networkowner.unitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus),
            (target, damage, projectile) =>
            {
                OnAttack_Basic(target, damage, projectile);
                Networkowner.OnBasicAttack?.Invoke(target, damage, projectile);
            },
            projectile =>
            {
                onBasicAttackCreated?.Invoke(idx, projectile);
                Networkowner.OnSwingCreated?.Invoke(idx == finalComboIdx, projectile);
            });
    }

    public void CreateDashAttackProjectile(int idx, Vector3 position, Vector3 direction, List<CombatBehaviour> sharedTargets,
        float attackDashScale, float damageScale, int mpConsumed)
    {
        CreateAttack(idx >= 0 && idx < dashAttacks.Length ? dashAttacks[idx] : null, "DashAttack", position, direction, sharedTargets,
            attackDashScale, damageScale, 0, Networkowner.unitAvatar.GetCustomStat(ECustomStat.DashAttackDamageBonus),
            (target, damage, projectile) =>
            {
                OnAttack_Dash(target, damage, projectile);
                Networkowner.OnDashAttack?.Invoke(target, damage, projectile);
            },
            projectile =>
            {
                OnDashAttackCreated(idx, projectile);
                Networkowner.OnSwingCreated_Dash?.Invoke(projectile);
            });
        OnCreateDashAttackServerside(idx, position, direction);
    }

    public void CreateSpecialAttackProjectile(int idx, Vector3 position, Vector3 direction, List<CombatBehaviour> sharedTargets,
        float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        CreateSpecialAttack(GetSpecialAttack(idx), idx, position, direction, sharedTargets, attackDashScale, bonusDamage, bonusDamagePercent);
    }

    public void CreateSpecialAttackProjectileFullyManual(NewWeaponFireData data, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTargets,
        float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        CreateSpecialAttack(data, -1, position, aimedDelta, sharedTargets, attackDashScale, bonusDamage, bonusDamagePercent);
    }

    private void CreateSpecialAttack(NewWeaponFireData data, int idx, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTargets,
        float attackDashScale, int bonusDamage, int bonusDamagePercent)
    {
        CreateAttack(data, "SpecialAttack", position, aimedDelta, sharedTargets, attackDashScale, 1f, bonusDamage,
            bonusDamagePercent + Networkowner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus),
            (target, damage, projectile) =>
            {
                OnAttack_Special(target, damage, projectile);
                Networkowner.OnSpecialAttack?.Invoke(target, damage, projectile);
            },
            projectile =>
            {
                OnSpecialAttackCreated(idx, projectile);
                Networkowner.OnSwingCreated_Special?.Invoke(projectile);
            });
    }

    protected virtual void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
    }

    protected virtual void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
    }

    protected virtual void OnAttack_Special(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
    }

    protected virtual void OnDashAttackCreated(int idx, ProjectileBase projectile)
    {
    }

    protected virtual void OnSpecialAttackCreated(int idx, ProjectileBase projectile)
    {
    }

    protected virtual void OnCreateDashAttackServerside(int idx, Vector3 position, Vector3 aimedDelta)
    {
    }

    /// <summary>
    /// The owner's standard damage × damageScale, raised by its WeaponDamageBonus percent, then by
    /// bonusDamagePercent (the owner's bonus for the attack's kind with the caller's), toward
    /// position + direction; each hit raises onHit on the controller. Then the attack dash pushes the owner along the direction.
    /// </summary>
    private void CreateAttack(NewWeaponFireData data, string damageId, Vector3 position, Vector3 direction, List<CombatBehaviour> sharedTargets,
        float attackDashScale, float damageScale, int bonusDamage, int bonusDamagePercent,
        Action<CombatBehaviour, DamageInstance, ProjectileBase> onHit, Action<ProjectileBase> onCreated)
    {
        if (data == null)
        {
            return;
        }

        UnitAvatar avatar = Networkowner.unitAvatar;
        data.CreateAttack(EDamageFromType.DirectAttack, avatar.RequestWeaponDamage() * damageScale, damageId, true, avatar,
            position, position + direction, avatar.TopdownActor.CenterYPos, (i, projectile) =>
            {
                projectile.additionalDamage += bonusDamage;
                projectile.additionalDamagePercent += bonusDamagePercent;
                projectile.AddAttackEvent((target, damage, p) => onHit?.Invoke(target, damage, p));
                onCreated(projectile);
            }, sharedTargets);

        if (data.attackDashSpeed > 0f && direction != Vector3.zero)
        {
            avatar.SetAttackDash(direction.normalized * data.attackDashSpeed * attackDashScale, EAttackDashCurveType.Deceleration, data.attackDashTime);
        }
    }
    #endregion

    public void SetSortingOrder_MainWeapon(int order)
    {
        if (mainWeaponRenderer)
        {
            mainWeaponRenderer.sortingOrder = order;
        }
    }

    public void SetSortingOrder_SubWeapon(int order)
    {
        if (subWeaponRenderer)
        {
            subWeaponRenderer.sortingOrder = order;
        }
    }
}
