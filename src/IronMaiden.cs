/*
 * Trades a percentage of a player's HP for a spawned sephirite reward. It works once, and only
 * while a nearby vampire bat owner is alive and out of battle. Update polls on searchOwnerTimer,
 * first to find an owner within 8 units and then to mark the device used once that owner dies.
 * OnInteract checks the owner and HP, then fades the screen and applies the HP cost. It starts a
 * coroutine that shows the loss and creates the reward, directly for a server-side avatar and
 * through a command otherwise.
 */
using Febucci.UI;
using FMODUnity;
using FSM;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IronMaiden : NetworkBehaviour, IRandomID
{
    private bool used;

    public int RandomID
    {
        get;
        set;
    }

    // Components
    public StudioEventEmitter createRewardSoundEvent;
    public Animator2D_SpriteRenderer animator;
    public Interactable interactable;

    // IronMaiden Info
    public LocalizedString notEnoughHpMessageString = new LocalizedString();
    public LocalizedString noOwnerMessageString = new LocalizedString();
    /// <summary>
    /// Percentage of MaxHp that is charged. With MaxHp 150 and hpCost 33 the cost is 49.5, and the
    /// popup shows 49 after the int cast.
    /// </summary>
    public int hpCost = 33;

    // Reward
    [Header("Reward")]
    public string sephiritePrefabName = "Sephirite_Charm";
    public Vector3 rewardPosition = new Vector3(0, -2.0f);

    // Owner Data
    [Header("Owner Vampier")]
    public Timer searchOwnerTimer = new Timer(1.0f);
    public Unit_VampireBat ownerVampireBat;

    // Players that already received a reward from this IronMaiden (server side)
    private readonly HashSet<uint> rewardedOwners = new HashSet<uint>();

    #region MonoBehaviour Callback
    bool isOpen;

    private void Awake()
    {
        interactable.OnInteraction += OnInteract;

        interactable.InteractionString += GetInteractionString;
        interactable.CheckInteractable += OnCheckInteractable;
    }

    private bool OnCheckInteractable()
    {
        return !used;
    }

    private void Start()
    {
        // IDLE moves to OPEN while isOpen is true, and OPEN moves to CLOSE once it is false. CLOSE
        // always returns to IDLE. OnInteract sets isOpen and the fade callback clears it, so one
        // use plays the open-close sequence.
        animator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "OPEN", new FSMTransitionCriteria(()=>{ return isOpen; })),
            new FSMTransitionMetadata("OPEN", "CLOSE", new FSMTransitionCriteria(()=>{ return !isOpen; })),
            new FSMTransitionMetadata("CLOSE", "IDLE", new FSMTransitionCriteria(()=>{ return true; }), true),
        });
    }

    private void Update()
    {
        if (used)
            return;

        if (!ownerVampireBat)
        {
            // The scan over all creatures runs only on frames where the timer update returns true.
            // The first bat found closer than 8 units becomes the owner.
            if (searchOwnerTimer.Update(Time.deltaTime))
            {
                foreach (var creature in CombatManager.Instance.AllCreatures)
                {
                    Unit_VampireBat vampireBat = creature as Unit_VampireBat;
                    if (vampireBat != null)
                    {
                        float distance = Vector3.Distance(transform.position, vampireBat.transform.position);
                        if (distance < 8)
                        {
                            ownerVampireBat = vampireBat;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            if (searchOwnerTimer.Update(Time.deltaTime))
            {
                // A dead owner marks the device used, which also makes OnCheckInteractable report
                // it as unusable and stops this polling.
                if (ownerVampireBat.IsDead)
                    used = true;
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position + rewardPosition, 0.5f);
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= OnInteract;

        interactable.InteractionString -= GetInteractionString;
        interactable.CheckInteractable -= OnCheckInteractable;
    }

    #endregion

    #region Main Method
    public void OnInteract(GameObject player)
    {
        if (used)
            return;
        if (!ownerVampireBat)
            return;
        if (ownerVampireBat.IsInBattle || ownerVampireBat.IsDead)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(noOwnerMessageString.ToString(), 2.5f);
            return;
        }

        if (player.TryGetComponent<PlayerAvatar>(out PlayerAvatar playerAvatar))
        {
            if (playerAvatar.IsInBattle)
                return;

            // Uses the same cost as the damage below. With MaxHp 100 and hpCost 33, hp 33 is
            // refused, while hp 34 is allowed and leaves 1.
            if (playerAvatar.hp <= (playerAvatar.MaxHp * (hpCost / 100f)))
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughHpMessageString.ToString(), 2.5f);
                return;
            }

            used = true;

            isOpen = true;
            ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () =>
            {
                float hpDamage = playerAvatar.MaxHp * (hpCost / 100f);
                playerAvatar.SetHp(playerAvatar.hp - hpDamage);
                StartCoroutine(IronMaidenCoroutine(playerAvatar, (int)hpDamage));
                SaveManager.Current.SetInt("Used_IronMaiden", SaveManager.Current.GetInt("Used_IronMaiden", 0) + 1);
                isOpen = false;
            }, true, 0.5f, 1.0f, 0f);
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdCreateReward(PlayerAvatar owner)       // Mirror 동기화
    {
        LocalCreateReward(owner);
    }

    public void LocalCreateReward(PlayerAvatar owner)
    {
        // HashSet.Add returns false for a netId already present, so a repeated call for the same
        // player spawns nothing. A null owner is ignored.
        if (owner == null || !rewardedOwners.Add(owner.netId))
            return;

        int randomID = owner.RandomID;
        var prefab = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabName);
        if (prefab)
        {
            GameObject sephirite = Instantiate(prefab, transform.position + rewardPosition, Quaternion.identity);
            // Seeded with the sum of this device's RandomID and the owner's, giving each owner a
            // different seed. For IDs 1000 and 7 it receives 1007.
            sephirite.GetComponent<Sephirite>().Initialize(RandomID + randomID);
            // Passing the owner's object to Mirror's Spawn gives that player's connection
            // ownership of the reward.
            NetworkServer.Spawn(sephirite, owner.gameObject);
        }
        if (createRewardSoundEvent != null)
        {
            createRewardSoundEvent.Play();
        }
    }
    private IEnumerator IronMaidenCoroutine(PlayerAvatar targetAvatar, int value)
    {
        yield return new WaitForSeconds(0.25f);
        var obj = UIManager.Pool.Spawn<UI_DamageParticle>(targetAvatar.transform.position + new Vector3(1, 0.5f));
        obj.SetDamage($"<sprite=\"Keyword\" name=HP>-{value}", Color.red);
        yield return new WaitForSeconds(1.0f);

        // A server-side avatar creates the reward directly. Otherwise the command asks the server
        // to do it, which needs no authority.
        if (targetAvatar.isServer)
        {
            LocalCreateReward(targetAvatar);
        }
        else
        {
            CmdCreateReward(targetAvatar);
        }
    }

    #endregion

    #region Interactable
    private string GetInteractionString()
    {
        return Loc.Convert(interactable.interactionDescription.ToString(), "HPCOST", hpCost.ToString());
    }
    #endregion

    public void SetRandomID(int id)
    {
        RandomID = id;
    }
}
