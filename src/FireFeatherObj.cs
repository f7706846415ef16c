/*
 * Gives the sprite animator a single transition from IDLE to LOOP whose criteria always returns
 * true, so the animation leaves IDLE at its first check.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireFeatherObj : MonoBehaviour
{
    public Animator2D_SpriteRenderer animator;

    public void Start()
    {
        animator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(
            () =>
            {
                return true;
            }),true)
        });
    }
}
