using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon of the legacy WeaponController. Equipped, it hangs from its owner's shoulder and
/// turns with its aim; attack input sets the owner's Attack trigger, whose motions (the wield
/// entity's controller) call the controller back, and each swing fires the fire data of its
/// swing id from the owner toward the aim. Its sub weapon follows it.
/// </summary>
public class WeaponBasic : MonoBehaviour
{
    public Transform firePoint;
    public WeaponBody[] weaponBodies = new WeaponBody[0];
    public SubWeapon subWeapon;
    public bool useSubWeaponAim;
    public float subWeaponAngelAimOffset;
    public WeaponSkillSubAction subActionPrefab;
    public NewWeaponFireData[] fireData = new NewWeaponFireData[0];
    /// <summary>What charms add to the ends of the weapon's damage range.</summary>
    public float additionalMinimumDamage, additionalMaximumDamage;

    public WeaponEntity Entity { get; private set; }
    public WeaponController Owner { get; private set; }

    public void ConnectEntity(WeaponEntity entity)
    {
        Entity = entity;
    }

    public void Equip(WeaponController owner)
    {
        Owner = owner;
        transform.SetParent(owner.shoulder.transform, false);
        if (subWeapon)
        {
            subWeapon.SetMainWeapon(this);
        }
    }

    public void Unequip()
    {
        if (subWeapon)
        {
            subWeapon.Unequip();
        }
        Owner = null;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        if (subWeapon)
        {
            subWeapon.Activate();
        }
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        if (subWeapon)
        {
            subWeapon.Deactivate();
        }
    }

    public void Aim(Vector2 position)
    {
    }

    public void StartAttack()
    {
        Owner.animator.SetTrigger(AnimHashContainer.Instance.AttackHash);
    }

    /// <summary>A released button leaves no attack waiting.</summary>
    public void StopAttack()
    {
        Owner.animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
    }

    public virtual void BeginAttackAnimation()
    {
    }

    public virtual void EndAttackAnimation()
    {
    }

    /// <summary>Stops what the weapon does when its owner is stopped.</summary>
    public virtual void Stuck()
    {
    }

    public virtual void OnCreateSubAction(WeaponSkillSubAction subAction)
    {
    }

    /// <summary>The swing's fire data from position toward the owner's aim, with the owner's standard damage raised by its WeaponDamageBonus percent; hits raise OnBasicAttack.</summary>
    public void Fire(int swingId, Vector3 position, List<CombatBehaviour> sharedTargets, float scale)
    {
        if (swingId < 0 || swingId >= fireData.Length || !fireData[swingId])
        {
            return;
        }

        UnitAvatar avatar = Owner.UnitAvatar;
        fireData[swingId].CreateAttack(EDamageFromType.DirectAttack, avatar.RequestWeaponDamage(), "BasicAttack", true, avatar,
            position, Owner.aimedPosition, avatar.TopdownActor ? avatar.TopdownActor.CenterYPos : 0f,
            (i, projectile) => projectile.AddAttackEvent((target, damage, p) => Owner.OnBasicAttack?.Invoke(target, damage, p)), sharedTargets, scale);
    }

    public void SetSortingOrderOfWeapon_InFrontOfOwner(int bodyIdx)
    {
        SetSortingOrder(bodyIdx, 1);
    }

    public void SetSortingOrderOfWeapon_BehindOwner(int bodyIdx)
    {
        SetSortingOrder(bodyIdx, -1);
    }

    private void SetSortingOrder(int bodyIdx, int order)
    {
        if (bodyIdx >= 0 && bodyIdx < weaponBodies.Length && weaponBodies[bodyIdx].weaponSpriteRenderer)
        {
            weaponBodies[bodyIdx].weaponSpriteRenderer.sortingOrder = order;
        }
    }
}
