/*
 * Lets players raise their maximum HP by interacting with a dispenser. The interacting machine
 * marks the dispenser used and hides the gem. It then heals on the server directly or asks the
 * server through CmdHeal. LocalHeal adds a MAX_HP_NORATIO status and an equal heal, then plays or
 * sends the effects for the healed player. A minimap icon is added in Start, marked used on heal,
 * and removed on destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Mirror;

public class MaxHPDispenser : NetworkBehaviour
{
    public GameObject healFxPrefab;
    public Animator2D_Basic hpDispenserGem;
    public Interactable interactable;
    public StudioEventEmitter healSound;

    [Header("Minimap Element")]
    public string minimapElementName = "";

    [Header("Hp")]
    public int increaseHp = 20;
    public bool used;

    private readonly HashSet<UnitAvatar> healedAvatars = new HashSet<UnitAvatar>();

    private void Awake()
    {
        interactable.OnInteraction += HandleInteractive;
        interactable.InteractionString += GetInteractionString;
        // used is a plain field set only on the machine where the interaction happens, and it is
        // not synced.
        interactable.CheckInteractable += () => !used;
    }

    private void Start()
    {
        if (UIManager.Instance!=null && !string.IsNullOrEmpty(minimapElementName))
        {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteractive;
        interactable.InteractionString -= GetInteractionString;

        if (UIManager.Instance != null)
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
    }

    private void HandleInteractive(GameObject actor)
    {
        if (used == true)
        {
            return;
        }

        UnitAvatar avatar = actor.GetComponent<UnitAvatar>();

        // not applied when dead
        if (avatar.IsDead == true)
        {
            return;
        }

        // The gem is hidden as soon as the interaction is accepted locally, before the server has
        // healed anyone.
        used = true;
        hpDispenserGem.gameObject.SetActive(false);

        // A host is the server, so it heals directly. A pure client has to go through the command.
        if (isServer)
        {
            LocalHeal(avatar);
        }
        else
        {
            CmdHeal(avatar);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdHeal(UnitAvatar avatar)
    {
        // The server checks again because the avatar may be null or dead by the time the command
        // arrives.
        if (avatar == null || avatar.IsDead == true)
        {
            return;
        }

        LocalHeal(avatar);
    }

    [Server]
    private void LocalHeal(UnitAvatar avatar)
    {
        // HashSet.Add returns false for an avatar already healed here, so each avatar is healed at
        // most once per dispenser.
        if (avatar == null || healedAvatars.Add(avatar) == false)
        {
            return;
        }

        // The status and the heal use the same increaseHp, which is 20 for both by default.
        StatusInstance status = StatusDatabase.CreateStatusEntity("MAX_HP_NORATIO", increaseHp);

        avatar.AddOrphanedStatusInstance(status);
        avatar.Heal(increaseHp);

        // An avatar with no client connection gets its effects played here. Otherwise only the
        // owning client receives them.
        if (avatar.connectionToClient == null)
        {
            if (UIManager.Instance != null)
                UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);

            if (healFxPrefab != null)
            {
                SpriteFx.Pool.Spawn(healFxPrefab, avatar.transform.position);
            }

            if(healSound != null)
            {
                healSound.Play();
            }
        }
        else
        {
            TargetHealFx(avatar.connectionToClient, avatar.transform.position);
        }
    }

    [TargetRpc]
    private void TargetHealFx(NetworkConnectionToClient conn, Vector3 position)
    {
        if (UIManager.Instance != null)
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);

        if (healFxPrefab != null)
        {
            SpriteFx.Pool.Spawn(healFxPrefab, position);
        }

        if (healSound != null)
        {
            healSound.Play();
        }
    }

    private string GetInteractionString()
    {
        // The HP key in the description is filled with increaseHp.
        return Loc.Convert(interactable.interactionDescription.ToString(), "HP", increaseHp.ToString());
    }
}
