/*
 * Drives the great sword blade sprite from the sword's `isTransformed` flag. The blade goes from
 * IDLE to TRANSFORMED while the flag is set. When the flag clears, it goes through
 * TRANSFORM_TO_IDLE and then back to IDLE.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAnimationTransitionController_TransGreatSwordBladeSpriteAddon : MonoBehaviour
{
    public Animator2D_Basic animator2D;
    public WeaponSimple_GreatSword greatSword;

    protected virtual void Start()
    {
        animator2D.SetTransition(GetTransition(animator2D));
    }

    protected List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();

        list.Add(new FSMTransitionMetadata(
            nameOfSelf: "IDLE",
            nameOfDestination: "TRANSFORMED",
            transitionCriteria: new FSMTransitionCriteria(() => { return greatSword.isTransformed; })));

        list.Add(new FSMTransitionMetadata(
            nameOfSelf: "TRANSFORMED",
            nameOfDestination: "TRANSFORM_TO_IDLE",
            transitionCriteria: new FSMTransitionCriteria(() => { return !greatSword.isTransformed; })));

        // The criterion always returns true, so leaving TRANSFORM_TO_IDLE depends only on the
        // extra flag passed as the last argument.
        list.Add(new FSMTransitionMetadata(
            nameOfSelf: "TRANSFORM_TO_IDLE",
            nameOfDestination: "IDLE",
            transitionCriteria: new FSMTransitionCriteria(() => { return true; }), true));

        return list;
    }
}
