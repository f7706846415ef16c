/*
 * Sells inventory storage slots to a player through a yes/no dialog, and the server may hide the
 * shop when it starts. OnStartServer hides it when a destiny switch is off or a roll seeded from
 * RandomID exceeds appearRate, and Update then sends the hide RPC to clients once. An interaction
 * opens the purchase dialog. Its yes callback checks the player's money, marks the shop acquired,
 * plays the effects, sends the slot status and subtracts the price.
 */
using Febucci.UI;
using FMODUnity;
using Mirror;
using System;
using UnityEngine;

public class InventoryShop : NetworkBehaviour, IRandomID
{
    public LocalizedString notEnoughMoneyText = new LocalizedString("SystemMessage_NotEnoughMoney");
    /// <summary>
    /// The template is filled with the GOLD and STORAGE keywords, which take price and storage in
    /// HandleIneraction.
    /// </summary>
    public LocalizedString buyMessgeBoxText = new LocalizedString("");
    public LocalizedString acquireText = new LocalizedString("InventoryOrb_Acquire");

    // Shop Info
    [Header("shop Info")]
    public int price = 200;
    public short storage = 1;

    // System Data
    private bool acquired;

    // Random ID
    public int RandomID { get; private set; }

    // Components
    public GameObject shopObject;
    public GameObject orbImage;
    public Interactable interactable;
    public GameObject acquireFxPrefab;
    public StudioEventEmitter acquireSound;

    // Random Event
    [Header("Random")]
    public float appearRate = 0.3f;
    /// <summary>
    /// Raised in OnStartServer and consumed by the next server Update, which sends the hide RPC and
    /// clears it so the RPC goes out only once.
    /// </summary>
    bool sendInactivate;

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (!SwitchManager.GetDestinySwitch("InventoryShop"))
        {
            sendInactivate = true;
            return;
        }
        // Seeding with RandomID makes the roll repeatable for the same ID. With appearRate 0.3, a
        // NextDouble of 0.45 hides the shop and 0.2 keeps it.
        System.Random seededRandom = new System.Random(RandomID);
        if ((seededRandom.NextDouble()) > appearRate)
        {
            sendInactivate = true;
            return;
        }
    }

    #region Mirror

    [ClientRpc]
    public void RpcShopInactivate()
    {
        shopObject.SetActive(false);
        interactable.enabled = false;
    }

    #endregion

    #region MonoBehaviour Callback

    private void Awake()
    {
        interactable.OnInteraction += HandleIneraction;
    }

    private void Update()
    {
        if (isServer)
        {
            if (sendInactivate)
            {
                RpcShopInactivate();
                sendInactivate = false;
            }
        }
    }

    protected void OnDestroy()
    {
        interactable.OnInteraction -= HandleIneraction;
    }

    #endregion

    #region Main Method

    private void HandleIneraction(GameObject obj)
    {
        if (acquired)
            return;

        if (obj.TryGetComponent<PlayerAvatar>(out PlayerAvatar player))
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(buyMessgeBoxText.ToString(), new Loc.KeywordValue("GOLD", price.ToString()), new Loc.KeywordValue("STORAGE", storage.ToString())),
                () =>     // yes
                {
                    // Money is checked only when the player confirms, not when the dialog opens.
                    // Failing the check shows the message and leaves the shop untouched, so it can
                    // be tried again.
                    if (player.Money < price)
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyText.ToString(), 2.0f);
                        return;
                    }

                    acquired = true;
                    interactable.enabled = false;
                    orbImage.SetActive(false);
                    uint id = SpriteFx.Pool.Spawn(acquireFxPrefab, this.transform.position).SetBodyYPos(orbImage.transform.localPosition.y);
                    UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.12f), 0.5f);
                    player.WriteLog(Loc.Convert(acquireText.ToString(), "STORAGE", storage.ToString()), Color.white);
                    player.ShowDamageParticle(this.transform.position, $"{"<sprite=\"Keyword\" name=Inventory>"} +{storage}", Color.white, 0);

                    player.CmdAddOrphanedStatusInstance("INVENTORY_SLOT/" + storage.ToString());
                    player.SubMoney(price);
                    if (acquireSound)
                        acquireSound.Play();
                },
                null,
                false);
        }
    }

    #endregion
}
