using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On Start, hands the animator the transition list built by `GetTransition`. The base list is
/// empty, so subclasses add their transitions to it.
/// </summary>
public class WeaponAnimationTransitionController : MonoBehaviour
{
    public Animator2D_Basic animator2D;
    public NewWeapon weapon;

    protected virtual void Start()
    {
        animator2D.SetTransition(GetTransition(animator2D));
    }

    protected virtual List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        return new List<FSMTransitionMetadata>();
    }
}
