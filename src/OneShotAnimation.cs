/*
 * Plays an Animator2D_Basic animation once and deactivates its GameObject when the animator
 * signals exit. Start installs a single IDLE to EXIT on-end transition and subscribes HandleExit,
 * and OnEnable restarts from the entry state when the object is reused.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class OneShotAnimation : MonoBehaviour
{
    public Animator2D_Basic animator;

    void Start()
    {
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();
        transitions.Add(new FSMTransitionMetadata("IDLE", "EXIT", new FSMTransitionCriteria(delegate() { return true; }), true));
        animator.SetTransition(transitions);

        animator.onExit += HandleExit;
    }

    private void OnDestroy()
    {
        // Unsubscribing here keeps the animator from holding a handler for a destroyed component.
        animator.onExit -= HandleExit;
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so on the first enable the animator is not ready yet.
        // Only later re-enables reset to the entry state.
        if (animator.IsReady)
        {
            animator.SetEntryState();
        }
    }

    private void HandleExit()
    {
        this.gameObject.SetActive(false);
    }
}
