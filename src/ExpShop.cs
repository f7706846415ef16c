/*
 * A stall that sells experience for gold, with a limited number of purchases per player. On server
 * start, a Random seeded by RandomID decides whether the stall appears; if it does not, the first
 * server Update sends RpcShopInactivate to hide it on all clients. Interacting opens a yes/no box,
 * and on confirm the player's peer checks level and money to give feedback. The server then checks
 * them again, counts down the player's remaining uses in the synced players dictionary, takes the
 * gold and spawns owned Exp pieces aimed at the buyer.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.U2D;
using FMODUnity;

public partial class ExpShop : NetworkBehaviour, IRandomID
{
    public int RandomID { get; private set; }
    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    public GameObject shopObject;

    public Interactable interactable;

    public UnityEngine.SpriteRenderer expPoolRenderer;

    public Sprite[] expPoolSprites = new Sprite[13];

    public LocalizedString notEnoughMoneyText = new LocalizedString("SystemMessage_NotEnoughMoney");
    public LocalizedString maxLevelText = new LocalizedString("SystemMessage_MaxLevel_ExpShop");
    public LocalizedString buyMessgeBoxText = new LocalizedString("");

    [Header("shop Info")]
    public int expPrice = 200;
    public int expAmount = 100;
    public bool useRatioExpAmount = false;
    public float expAmountRatio = 0.2f;

    public int shopUseCount = 3;

    /// <summary>
    /// Maps each buyer to the purchases left after their latest one; because it is synced, clients
    /// see the counts too.
    /// </summary>
    private readonly SyncDictionary<PlayerAvatar, int> players = new SyncDictionary<PlayerAvatar, int>();

    [Header("Random")]
    public float appearRate = 0.3f;

    public StudioEventEmitter coinInSound;

    public override void OnStartServer()
	{
        base.OnStartServer();
        // Seeding with RandomID makes the outcome repeat for the same id, so SetRandomID has to
        // run before the server starts; with appearRate 0.3, roughly 30 percent of ids show the
        // stall.
        if(new System.Random(RandomID).NextDouble() > appearRate)
		{
            // Update is what acts on this flag, so the RPC goes out on the first server frame
            // instead of during start-up.
            sendInactivate = true;
            return;
        }
    }

    private bool sendInactivate = false;

    [ClientRpc]
    public void RpcShopInactivate()
    {
        shopObject.SetActive(false);
        interactable.enabled = false;
    }


    private void Awake()
	{
        interactable.OnInteraction += HandleIneraction;

        players.Callback += Players_Callback;
	}

    private void Update()
	{
        if(isServer)
		{
            if(sendInactivate)
			{
                RpcShopInactivate();
                sendInactivate = false;
            }
		}
	}

    protected void OnDestroy()
	{
        interactable.OnInteraction -= HandleIneraction;

        players.Callback -= Players_Callback;
    }

	private void HandleIneraction(GameObject obj)
    {
        if(obj.TryGetComponent(out PlayerAvatar player))
        {
            // The message fills GOLD with the price and EXP with either the flat amount or the
            // ratio as a percentage, so 0.2 becomes 20%.
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(buyMessgeBoxText.ToString(),
                new Loc.KeywordValue("GOLD", expPrice.ToString()),
                new Loc.KeywordValue("EXP", useRatioExpAmount == false ? expAmount.ToString() : $"{expAmountRatio * 100}%")),
                () =>
                {
                    // These checks run on the interacting peer only to show a message; the server
                    // repeats them without any message.
                    if (player.GetComponent<LevelController>().currentLevel >= LevelController.ExpTableByLevel.Length)
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(maxLevelText.ToString());
                        return;
                    }

                    if(player.Money < expPrice)
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyText.ToString());
                        return;
                    }

                    if (isServer)
                    {
                        ServerCreateExp(player);
                    }
                    else
                    {
                        CmdCreateExp(player);
                    }
                });
        }
	}

    [Command(requiresAuthority = false)]
    private void CmdCreateExp(PlayerAvatar player, NetworkConnectionToClient sender = null)
    {
        // The sender must own the avatar it buys for, so one client cannot spend another player's
        // gold.
        if (player == null || player.connectionToClient != sender)
        {
            return;
        }
        ServerCreateExp(player);
    }

    [Server]
    private void ServerCreateExp(PlayerAvatar player)
    {
        if (player == null)
        {
            return;
        }

        if (player.GetComponent<LevelController>().currentLevel >= LevelController.ExpTableByLevel.Length)
        {
            return;
        }

        if (player.Money < expPrice)
        {
            return;
        }

        // The first purchase stores shopUseCount - 1; with 3, the stored count goes 2, 1, 0, so a
        // fourth attempt is refused.
        if(players.ContainsKey(player))
        {
            if(players[player] == 0)
            {
                Debug.Log($"ExpShop {player} 경험치 구매 횟수 초과", gameObject);
                return;
            }
            players[player]--;
        }
        else
        {
            players.Add(player, shopUseCount - 1); // 최초 3회
        }

        // Gold is taken before any piece is spawned.
        player.SubMoney(expPrice);
        

        GameObject expPrefab = Resources.Load<GameObject>("Exp");
        GameObject expMiniPrefab = Resources.Load<GameObject>("ExpMini");

        int expAmount = this.expAmount;
        if(useRatioExpAmount == true)
        {
            LevelController lv = player.GetComponent<LevelController>();
            // Ratio mode uses the current level's span, truncated by the cast: a span of 500 at
            // 0.2 gives 100, which is one full piece.
            expAmount = (int)((LevelController.ExpTableByLevel[lv.currentLevel] - LevelController.ExpTableByLevel[lv.currentLevel - 1]) * expAmountRatio);
        }

        for (int i = 0; i < expAmount; i += 100)
        {
            int rest = expAmount - i;
            int amount = rest >= 100 ? 100 : rest;
            
            GameObject prefab = amount < 100 ? expMiniPrefab : expPrefab;

            // The same unit direction places each piece one unit from the stall and pushes it
            // outward.
            Vector2 forceDirection = UnityEngine.Random.insideUnitCircle.normalized;

            var obj = Instantiate(prefab, transform.position + new Vector3(0, 0.125f) + (Vector3)forceDirection * 1f, Quaternion.identity);
            var exp = obj.GetComponent<Exp>();
            // With this set, Exp credits the full amount without splitting it by connection count.
            exp.ignoreAdjustment = true;
            exp.target = player;
            exp.amount = amount;

            // The buyer's object becomes the owner, so only the buyer sees the pieces.
            NetworkServer.Spawn(obj, player.gameObject);

            exp.AddPhysicalForce(forceDirection * UnityEngine.Random.Range(3.4f, 5f), UnityEngine.Random.Range(6f, 11f));
        }
    }

    private void CreatedFx()
    {
        if (coinInSound)
        {
            coinInSound.Play();
        }
    }
}
