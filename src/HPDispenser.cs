/*
 * Runs a single-use healing station driven by an Interactable. HandleInteractive turns away a used
 * dispenser or a full-health actor, then marks it used and hides the gem at once. It heals
 * directly on the server, or from a client through CmdHeal, which rechecks the used flag.
 * LocalHeal heals by healPercent and broadcasts RpcHeal so every client marks it used and plays
 * effects. It then marks the minimap icon used, either locally for a server-side avatar or through
 * TargetHealFx on the healed player's client.
 */
using FMODUnity;
using UnityEngine;
using Mirror;
using UnityEngine.InputSystem;

public class HPDispenser : NetworkBehaviour
{
    [Header("Minimap Element")]
    public string minimapElementName = "";

    [Header("Heal")]
    public int healPercent = 60;
    public GameObject healFxPrefab;

    public Animator2D_Basic hpDispenserGem;
    public Interactable interactable;
    public StudioEventEmitter healSound;
    public bool used;

    private void Awake()
    {
        interactable.OnInteraction += HandleInteractive;
        interactable.InteractionString += GetInteractionString;
        // Stops offering the prompt once used is set.
        interactable.CheckInteractable += () =>
        {
            return !used;
        };
    }

    // Start is called before the first frame update
    void Start()
    {
        if (UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
        {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteractive;
        interactable.InteractionString -= GetInteractionString;
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    void HandleInteractive(GameObject actor)
    {
        if (used)
        {
            return;
        }

        UnitAvatar avatar = actor.GetComponent<UnitAvatar>();
        // Interacting at full health does nothing and leaves the dispenser available.
        if (Mathf.Abs(avatar.hp - avatar.MaxHp) <= float.Epsilon)
        {
            return;
        }

        // Set before the network round trip, so repeated presses on a client cannot send a second
        // command.
        used = true;
        hpDispenserGem.gameObject.SetActive(false);

        if (isServer)
        {
            LocalHeal(avatar);
        }
        else
        {
            CmdHeal(avatar);
        }
    }

    /// <summary>
    /// Any client may call this, so the server checks used again in case another player claimed the
    /// dispenser first.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdHeal(UnitAvatar avatar)
    {
        if (used || avatar == null)
        {
            return;
        }

        used = true;
        LocalHeal(avatar);
    }

    [Server]
    void LocalHeal(UnitAvatar avatar)
    {
        avatar.HealPercent(healPercent, true);
        RpcHeal(avatar);
        
        // A null client connection means the avatar is local to the server, so its icon is updated
        // here and not through a TargetRpc.
        if(avatar.connectionToClient == null)
        {
            if(UIManager.Instance)
            {
                UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
            }
        }
        else
        {
            TargetHealFx(avatar.connectionToClient);
        }
    }

    [ClientRpc]
    void RpcHeal(UnitAvatar avatar)
    {
        // Clients set used themselves, because the field is not a SyncVar.
        used = true;
        hpDispenserGem.gameObject.SetActive(false);

        if (healFxPrefab)
        {
            SpriteFx.Pool.Spawn(healFxPrefab, avatar.transform.position, null);
        }

        if (healSound)
        {
            healSound.Play();
        }
    }

    [TargetRpc]
    void TargetHealFx(NetworkConnectionToClient conn)
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
        }
    }
    string GetInteractionString()
    {
        // Fills the HEAL_PERCENT placeholder of the prompt text with healPercent.
        return Loc.Convert(interactable.interactionDescription.ToString(), "HEAL_PERCENT", healPercent.ToString());
    }
}
