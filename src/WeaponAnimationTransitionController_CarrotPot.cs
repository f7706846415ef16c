/*
 * Alternates the pot's fire animations. Each time the weapon fires, a trigger is set; the trigger
 * moves the animator from IDLE to FIRE1 and then back and forth between FIRE1 and FIRE2.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class WeaponAnimationTransitionController_CarrotPot : WeaponAnimationTransitionController
{
    public GameObject fire1Fx;
    public GameObject fire2Fx;

    Trigger fireTrigger = new Trigger();

    void Awake()
    {
        // Subscribed in Awake, so firing is already hooked up before Start installs the
        // transitions.
        weapon.onFire += OnFireBullet;
    }

    protected override List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        List<FSMTransitionMetadata> list = base.GetTransition(animator);

        list.Add(new FSMTransitionMetadata("IDLE", "FIRE1", new FSMTransitionCriteria(fireTrigger.IsTriggered)));
        list.Add(new FSMTransitionMetadata("FIRE1", "FIRE2", new FSMTransitionCriteria(fireTrigger.IsTriggered)));
        list.Add(new FSMTransitionMetadata("FIRE2", "FIRE1", new FSMTransitionCriteria(fireTrigger.IsTriggered)));

        return list;
    }

    public void CreateFireFx1()
    {
    }

    public void CreateFireFx2()
    {
    }

    void OnFireBullet(int fireId)
    {
        fireTrigger.SetValue(true);
    }
}
