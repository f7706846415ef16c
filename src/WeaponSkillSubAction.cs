using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A weapon skill's action that stands in for the legacy weapon's attacks while it lasts: the
/// controller spawns it when the sub action starts; attack input sets the owner's SkillAttack
/// trigger and each swing fires the skill's fire data with the owner's standard damage. Released,
/// it stops and the controller ends it.
/// </summary>
public class WeaponSkillSubAction : NetworkBehaviour
{
    [SyncVar] public WeaponController controller;
    public NewWeaponFireData[] fireData = new NewWeaponFireData[0];

    public int Level { get; private set; }

    public WeaponController Networkcontroller { get => controller; set => controller = value; }

    public void SetLevel(int level)
    {
        Level = level;
    }

    public virtual void BeginSubAction()
    {
    }

    public virtual void EndSubAction()
    {
    }

    public void StartAttackInput()
    {
        controller.animator.SetTrigger(AnimHashContainer.Instance.SkillAttackHash);
    }

    public void StopAttackInput()
    {
        controller.animator.ResetTrigger(AnimHashContainer.Instance.SkillAttackHash);
    }

    public void Fire(int swingId, Vector3 position, Vector3 eulerAngles, List<CombatBehaviour> sharedTargets, float scale)
    {
        if (swingId < 0 || swingId >= fireData.Length || !fireData[swingId])
        {
            return;
        }

        UnitAvatar avatar = controller.UnitAvatar;
        fireData[swingId].CreateAttack(EDamageFromType.DirectAttack, avatar.RequestStandardDamage(), "SkillAttack", true, avatar, position, controller.aimedPosition, 0f, null, sharedTargets, scale);
    }

    /// <summary>The sub action stops on every client: the controller ends it and the server removes it.</summary>
    [ClientRpc]
    public void RpcStop()
    {
        controller.EndSubAction();
        controller.EndSubActionAnimation();
    }
}
