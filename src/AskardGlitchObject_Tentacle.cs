using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A glitch copy of Askard standing where its glitch patterns put it: it faces the way it is set,
/// plays the boss's attack-ready, attack and range-attack motions when the boss plays them, and
/// vanishes when the pattern ends or is cancelled.
/// </summary>
public class AskardGlitchObject_Tentacle : NetworkBehaviour
{
    public Animator2D_Basic animator;
    /// <summary>The body that turns to face SetDir's side.</summary>
    public Transform body;

    private Trigger attackReadyTrigger = new();
    private Trigger attackTrigger = new();
    private Trigger rangeAttackTrigger = new();

    void Start()
    {
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK",
            new FSMTransitionCriteria(() => { return attackTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("IDLE", "RANGEATTACK",
            new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("RANGEATTACK", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        animator.SetTransition(list);
    }

    /// <summary>1 faces right, -1 left.</summary>
    public void SetDir(float dir)
    {
        RpcSetDir(dir);
    }

    [ClientRpc]
    void RpcSetDir(float dir)
    {
        body.localScale = new Vector3(dir, 1f, 1f);
    }

    public void PlayAttackReadyAnimation()
    {
        RpcPlayAnimation(0);
    }

    public void PlayAttackAnimation()
    {
        RpcPlayAnimation(1);
    }

    public void PlayRangeAttackAnimation()
    {
        RpcPlayAnimation(2);
    }

    [ClientRpc]
    void RpcPlayAnimation(int idx)
    {
        (idx == 0 ? attackReadyTrigger : idx == 1 ? attackTrigger : rangeAttackTrigger).SetValue(true);
    }

    public void Destroy()
    {
        NetworkServer.Destroy(gameObject);
    }
}
