using System.Collections.Generic;

/// <summary>
/// Keeps the base's empty list, so this class adds no transitions to the bow animator.
/// </summary>
public class WeaponAnimationTransitionController_Bow : WeaponAnimationTransitionController
{
    protected override List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        return base.GetTransition(animator);
    }
}
