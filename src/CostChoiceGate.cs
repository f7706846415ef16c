/*
 * Sells passage through one of two doors, one priced in gold and one in sapphires, for a single
 * shared payment. Awake hooks both Interactables to this component and prebuilds the PRICE keyword
 * used in their prompts. Using a door opens a yes/no box, and confirming checks the local player's
 * balance. It then runs the server handler directly on a host, or through a Command on a client.
 * The server handler powers every IPower collider under the chosen door and sets the synced
 * isPaid, which closes off further purchases on both doors.
 */
using UnityEngine;
using Mirror;

public class CostChoiceGate : NetworkBehaviour
{
    public Interactable goldDoorInteractable;
    public Interactable sapphireDoorInteractable;

    public LocalizedString goldDoorInteractionMessage = new LocalizedString("");
    public LocalizedString sapphireDoorInteractionMessage = new LocalizedString("");
    public LocalizedString notEnoughGoldMessage = new LocalizedString("");
    public LocalizedString notEnoughSapphireMessage = new LocalizedString("");
    public LocalizedString goldPrice = new LocalizedString("");
    public LocalizedString sapphirePrice = new LocalizedString("");

    public int goldCost;
    public int sapphireCost;

    /// <summary>
    /// Synced from the server; both doors read it through CheckPaid, so paying at either door
    /// settles the gate for every client.
    /// </summary>
    [SyncVar] public bool isPaid;

    /// <summary>
    /// Built once in Awake from the costs at that moment, so a cost changed later is not reflected
    /// in the prompt; with goldCost 50 the PRICE keyword becomes "50".
    /// </summary>
    private Loc.KeywordValue[] goldPriceKeywordValues;
    private Loc.KeywordValue[] sapphirePriceKeywordValues;

    void Awake()
    {
        goldDoorInteractable.OnInteraction += HandleGoldDoorInteraction;
        goldDoorInteractable.InteractionString += GetGoldDoorInteractionString;
        goldDoorInteractable.CheckInteractable += CheckPaid;
        
        sapphireDoorInteractable.OnInteraction += HandleSapphireDoorInteraction;
        sapphireDoorInteractable.InteractionString += GetSapphireDoorInteractionString;
        sapphireDoorInteractable.CheckInteractable += CheckPaid;

        goldPriceKeywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PRICE", goldCost.ToString())
        };

        sapphirePriceKeywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PRICE", sapphireCost.ToString())
        };
    }

    void OnDestroy()
    {
        // Detaches the same handlers Awake attached, so the Interactables keep no references to
        // this destroyed gate.
        goldDoorInteractable.OnInteraction -= HandleGoldDoorInteraction;
        goldDoorInteractable.InteractionString -= GetGoldDoorInteractionString;
        goldDoorInteractable.CheckInteractable -= CheckPaid;
        
        sapphireDoorInteractable.OnInteraction -= HandleSapphireDoorInteraction;
        sapphireDoorInteractable.InteractionString -= GetSapphireDoorInteractionString;
        sapphireDoorInteractable.CheckInteractable -= CheckPaid;
    }

    /// <summary>
    /// Returns true only while unpaid, and serves as the CheckInteractable test for both doors.
    /// </summary>
    private bool CheckPaid() { return !isPaid; }

    private string GetGoldDoorInteractionString()
    {
        return Loc.Convert(goldPrice.ToString(), goldPriceKeywordValues);
    }

    private string GetSapphireDoorInteractionString()
    {
        return Loc.Convert(sapphirePrice.ToString(), sapphirePriceKeywordValues);
    }

    private void HandleGoldDoorInteraction(GameObject actor)
    {
        if(actor.TryGetComponent(out PlayerAvatar player))
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(goldDoorInteractionMessage.ToString(), goldPriceKeywordValues), () =>
            {
                // Checked again inside the callback because the gate may have been paid while the
                // box was open.
                if (isPaid) return;

                // This local check only decides whether to show the message; the server handler
                // repeats it before taking money.
                if(player.Money < goldCost)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughGoldMessage.ToString(), 2.75f, false);
                    return;
                }
                
                if (isServer)
                {
                    ServerHandleGoldDoorInteraction(player);
                }
                else
                {
                    CmdHandleGoldDoorInteraction(player);
                }
            });
        }
    }

    private void HandleSapphireDoorInteraction(GameObject actor)
    {
        if (actor.TryGetComponent(out PlayerAvatar player))
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(sapphireDoorInteractionMessage.ToString(), sapphirePriceKeywordValues), () =>
            {
                if (isPaid) return;

                bool isSuccess = false;
                // If either component is missing, the purchase counts as failed and the not-enough
                // message is shown.
                if (player.TryGetComponent(out PlayerLocalDataStorage storage) && player.TryGetComponent(out PlayerSpawner spawner))
                {
                    // The sapphire spend is recorded on this client in sapphireUseInRun; the
                    // Command sends no player or amount, and the server handler only opens the
                    // door.
                    if(storage.GetSapphire() >= sapphireCost)
                    {
                        // 던전 안에서 건넬 최종 사파이어 사용량
                        storage.sapphireUseInRun += sapphireCost;

                        isSuccess = true;
                    }
                }

                if (!isSuccess)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughSapphireMessage.ToString(), 2.75f, false);
                    return;
                }

                if (isServer)
                {
                    ServerHandleSapphireDoorInteraction();
                }
                else
                {
                    CmdHandleSapphireDoorInteraction();
                }
            });
        }
    }

    [Command (requiresAuthority = false)]
    private void CmdHandleGoldDoorInteraction(PlayerAvatar player, NetworkConnectionToClient sender = null)
    {
        // Mirror fills sender with the calling connection; the request is dropped unless the named
        // player belongs to that connection.
        if (player == null || player.connectionToClient != sender) return;
        ServerHandleGoldDoorInteraction(player);
    }

    [Command(requiresAuthority = false)]
    private void CmdHandleSapphireDoorInteraction()
    {
        ServerHandleSapphireDoorInteraction();
    }

    [Server]
    private void ServerHandleGoldDoorInteraction(PlayerAvatar player)
    {
        // Repeats the isPaid and balance checks on the server, since the client's checks ran
        // against its own copy of the state.
        if (player == null) return;
        if (isPaid) return;
        if (player.Money < goldCost) return;

        player.SubMoney(goldCost);

        // 해당 문을 비추는 라이트를 킨다.
        Collider2D[] cols = Physics2D.OverlapPointAll(goldDoorInteractable.transform.position);
        // Collects every collider at the door's position and switches on any that has an IPower
        // component, lighting that door.
        foreach (Collider2D col in cols)
        {
            if(col.transform.TryGetComponent(out IPower power))
            {
                power.SetPowerByLever(true);
            }
        }

        // Set last, after the money is taken and the lights are on; the SyncVar then carries it to
        // clients.
        isPaid = true;
    }

    [Server]
    private void ServerHandleSapphireDoorInteraction()
    {
        // 해당 문을 비추는 라이트를 킨다.
        Collider2D[] cols = Physics2D.OverlapPointAll(sapphireDoorInteractable.transform.position);
        foreach (Collider2D col in cols)
        {
            if (col.transform.TryGetComponent(out IPower power))
            {
                power.SetPowerByLever(true);
            }
        }

        // Sets the shared flag, which disables both doors through CheckPaid.
        isPaid = true;
    }
}
