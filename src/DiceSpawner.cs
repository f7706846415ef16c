/*
 * Hands each player a one-time batch of dice from this prop. An interaction creates the dice on
 * the server directly when hosting, or through a Command from a client. The interacting player
 * then sees the spawn effect and hears the sound. The server records each recipient in the synced
 * players list, so a returning player gets nothing more, and marks the map element as used.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;

public partial class DiceSpawner : NetworkAreaProp
{
    public Interactable interactable;
    public SpriteRenderer diceRenderer;

    /// <summary>
    /// Synced to clients; changes to it are reported through Players_Callback.
    /// </summary>
    private readonly SyncList<PlayerAvatar> players = new SyncList<PlayerAvatar>();

    [Header("Create Dice")]
    public GameObject diceFxPrefab;
    public StudioEventEmitter diceSound;

    public int diceAmount = 2;

    private void Awake()
    {
        interactable.OnInteraction += HandleIneraction;
        players.Callback += Players_Callback;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        interactable.OnInteraction -= HandleIneraction;
        players.Callback -= Players_Callback;
    }

    private void HandleIneraction(GameObject obj)
    {
        if (obj.TryGetComponent(out PlayerAvatar player))
        {
            if (isServer)
            {
                ServerCreateDice(player);
                ClientDiceCreatedFx();
            }
            else
            {
                CmdCreateDice(player);
            }
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdCreateDice(PlayerAvatar player)
    {
        ServerCreateDice(player);
        // The effect is sent only to the requesting player's client.
        TargetHandleDiceCreated(player.connectionToClient);
    }

    [Server]
    private void ServerCreateDice(PlayerAvatar player)
    {
        if (players.Contains(player))
        {
            Debug.Log($"DiceSpawner : {player}는 이미 주사위를 획득한 플레이어임", gameObject);
            return;
        }

        players.Add(player);

        GameObject go = Resources.Load<GameObject>("Dice");
        for(int i = 0; i < diceAmount; ++i)
        {
            GameObject instance = Instantiate(go, transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 2f), Quaternion.identity);
            Dice d = instance.GetComponent<Dice>();
            
            d.target = player;
            d.amount = 1;
            // Launches each die with a horizontal speed of up to 5.4 and an upward speed between 6
            // and 11.
            d.AddPhysicalForce(UnityEngine.Random.insideUnitCircle * 5.4f, UnityEngine.Random.Range(6f, 11f));

            // Spawned with the player's connection as owner; with diceAmount 2, two dice appear
            // within 2 units of the spawner, each worth 1.
            NetworkServer.Spawn(instance, player.gameObject);
        }

        isMapElementUsed = true;
    }

    [TargetRpc]
    private void TargetHandleDiceCreated(NetworkConnectionToClient conn)
    {
        ClientDiceCreatedFx();
    }

    [Client]
    private void ClientDiceCreatedFx()
    {
        if (diceFxPrefab)
        {
            SpriteFx.Pool.Spawn(diceFxPrefab, diceRenderer.transform.position, null);
        }

        if (diceSound)
        {
            diceSound.Play();
        }
    }
}
