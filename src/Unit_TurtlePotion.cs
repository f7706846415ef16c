/*
 * Controls a turtle unit that walks between IDLE and MOVE and retreats into a shell through the
 * synced isInShell flag. While it is in its shell, ThrowPotion starts a coroutine that throws
 * throwCount potions 0.1 seconds apart. Each potion uses a randomly chosen entry of attacks and is
 * aimed near the look position. isThrowing blocks a second volley until the current one finishes.
 */
using Mirror;

using System.Collections;

using UnityEngine;

using Heathen.SteamworksIntegration.API;
using Steamworks;
using static FMODHelper;
using static UnityEngine.UI.Image;

public class Unit_TurtlePotion : UnitAvatar
{
    bool isThrowing = false;

    [Header("Shell")]
    [SyncVar] public bool isInShell = false;
    /// <summary>
    /// Wraps the isInShell SyncVar as a plain property.
    /// </summary>
    public bool NetworkisInShell { get => isInShell; set => isInShell = value; }
    public BoingToHit bth;

    //Attack
    [Header("Throw Potion")]
    public NewWeaponFireData[] attacks = new NewWeaponFireData[0];
    /// <summary>
    /// Number of potions thrown per ThrowPotion call.
    /// </summary>
    public int throwCount = 3;

    public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
    {
        System.Collections.Generic.List<FSMTransitionMetadata> customTransitionList = base.SetAnimationTransition();
        //무브 트리거
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));
        //제자리에서 쉘 들어가기
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "SHELL", new FSMTransitionCriteria(() => { return isInShell == true; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "SHELL", new FSMTransitionCriteria(() => { return isInShell == true; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("SHELL", "IDLE", new FSMTransitionCriteria(() => { return isInShell == false; }), false));
        return customTransitionList;
    }

    public void ThrowPotion()
    {
        // Ignored outside the shell or while a volley is already running.
        if (!isInShell || isThrowing)
            return;

        isThrowing = true;
        StartCoroutine(ThrowPotionCoroutine());
    }

    private IEnumerator ThrowPotionCoroutine()
    {
        for (int i = 0; i < throwCount; i++)
        {
            // Each throw also calls RpcBoing on bth.
            bth.RpcBoing();
            // The target is the look position plus a random offset within radius 2. The spawn
            // height is half the actor's height plus the rigidbody's Y position.
            attacks.GetRandom().CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(),"BasicAttack", false,this, transform.position, CurrentLookingPosition + Random.insideUnitCircle * 2, TopdownActor.size.y * 0.5f + TopdownRigidbody.YPosition);

            yield return new WaitForSeconds(0.1f);
        }

        // Reset only after the last throw, so a call made mid-volley is dropped, not queued.
        isThrowing = false;
    }
}
