/*
 * Plays a one-shot sprite effect through an Animator2D_Basic and hides the object again when the
 * animator reports exit. Start registers an IDLE-to-EXIT transition whose criteria always return
 * true. Activate shows the object and restarts the animator at its entry state, and the onExit
 * subscription made in Awake deactivates it.
 */
using UnityEngine;

public class UI_ReusableSpriteFX : MonoBehaviour
{
    public Animator2D_Basic animator;

    private void Awake()
    {
        animator = GetComponent<Animator2D_Basic>();
        // The handler only hides the object, so the same instance can be reused by calling
        // Activate again.
        animator.onExit += Deactivate;
    }

    private void OnDestroy()
    {
        animator.onExit -= Deactivate;
    }

    private void OnDisable()
    {
        // Disabling just this component also deactivates the whole GameObject.
        gameObject.SetActive(false);
    }

    private void Start()
    {
        var transitions = new System.Collections.Generic.List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "EXIT", new FSMTransitionCriteria(() => true), true)
        };
        animator.SetTransition(transitions);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        animator.SetEntryState();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
