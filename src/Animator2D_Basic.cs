using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite state machine of an actor or effect. SetTransition takes the named transitions of a
/// SetAnimationTransition; the entry state is the first one a transition leaves ("ANY" stands for
/// every state). Each frame the first transition out of the current state whose criteria holds is
/// taken (one marked on-end once the state's clip on the Animator beside it has played through, or
/// after a frame for a state without a clip), the state is played on that Animator, and reaching
/// "EXIT" raises onExit.
/// </summary>
public class Animator2D_Basic : MonoBehaviour
{
    private const string AnyState = "ANY";
    private const string ExitState = "EXIT";

    public Action onExit;

    private List<FSMTransitionMetadata> transitions;
    private readonly Dictionary<string, Func<float>> speeds = new Dictionary<string, Func<float>>();
    private string entryState;
    private int framesInState;

    public bool IsReady => transitions != null;

    public string CurrentStateName { get; private set; } = "";

    public void SetTransition(List<FSMTransitionMetadata> transitionList)
    {
        transitions = transitionList;
        entryState = transitionList.Find(t => t.fromState != AnyState)?.fromState ?? "IDLE";
        SetEntryState();
    }

    public void SetEntryState()
    {
        ChangeState(entryState ?? "IDLE");
    }

    public void SetAnimationSpeed(string state, Func<float> speed)
    {
        speeds[state] = speed;
    }

    public void SetColor(Color color)
    {
        if (TryGetComponent(out SpriteRenderer spriteRenderer))
        {
            spriteRenderer.color = color;
        }
    }

    private void Update()
    {
        if (transitions == null)
        {
            return;
        }

        framesInState++;
        foreach (FSMTransitionMetadata transition in transitions)
        {
            if ((transition.fromState == CurrentStateName || transition.fromState == AnyState)
                && transition.toState != CurrentStateName
                && (!transition.transitionOnEnd || StateEnded())
                && (transition.transitionCriteria == null || transition.transitionCriteria()))
            {
                ChangeState(transition.toState);
                break;
            }
        }
    }

    /// <summary>The current state has played its clip through (a state without a clip, one frame).</summary>
    private bool StateEnded()
    {
        if (TryGetComponent(out Animator unityAnimator) && unityAnimator.states.Exists(s => s.name == CurrentStateName))
        {
            return unityAnimator.GetPlayingState(0) != CurrentStateName;
        }
        return framesInState > 1;
    }

    private void ChangeState(string state)
    {
        CurrentStateName = state;
        framesInState = 0;
        if (TryGetComponent(out Animator unityAnimator))
        {
            unityAnimator.Play(state);
        }
        if (state == ExitState)
        {
            onExit?.Invoke();
        }
    }
}
