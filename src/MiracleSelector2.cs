/*
 * Runs a networked (Mirror) shrine that offers each player their own set of miracles to choose
 * from. Interacting calls HandleInteraction. On the server, LocalRequestMiracle opens the panel
 * directly. A client instead sends CmdRequestMiracle, and the server generates the choices and
 * returns them with a TargetRpc. GenerateMiracles caches each player's offer in currentMiracles,
 * keyed by NetworkIdentity, so repeated requests return the same set. A reroll spends a die,
 * raises that player's rerolledCount and drops the cached offer, which changes the seed for the
 * next roll. Acquiring adds the controller to the synced acquired list, which blocks that player's
 * later requests and rerolls, and it also hides the fruit and marks the minimap icon as used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;

public partial class MiracleSelector2 : NetworkBehaviour, IRandomID
{
    /// <summary>
    /// A synced seed part. GenerateMiracles adds the avatar's RandomID and the reroll count to it.
    /// </summary>
    [SyncVar]
    public int randomID = -1;
    public readonly SyncList<MiracleController> acquired = new SyncList<MiracleController>();

    [Header("Interactable")]
    public StudioEventEmitter acquireSoundEvent;
    public Interactable interactable;

    [Header("Fruit")]
    public GameObject fruitObj;

    [Header("Minimap Element")]
    public string minimapElementName = "";

    private System.Random rand;

    /// <summary>
    /// currentMiracles holds the offer shown now. requestedMiracles holds every miracle offered to
    /// that player since the last pool reset.
    /// </summary>
    private Dictionary<NetworkIdentity, List<Miracle>> currentMiracles = new Dictionary<NetworkIdentity, List<Miracle>>();
    private Dictionary<NetworkIdentity, List<Miracle>> requestedMiracles = new Dictionary<NetworkIdentity, List<Miracle>>();

    private Dictionary<NetworkIdentity, int> rerolledCount = new Dictionary<NetworkIdentity, int>();
    private Dictionary<Miracle, ItemMetadata[]> currentItems = new Dictionary<Miracle, ItemMetadata[]>();

    public int RandomID => randomID;

    /// <summary>
    /// These handlers are subscribed here and removed in OnDestroy.
    /// </summary>
    void Awake()
    {
        interactable.OnInteraction += HandleInteraction;
        acquired.Callback += acquired_Callback;
    }

    void Start()
    {
        if (UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
        {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
        acquired.Callback -= acquired_Callback;

        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    public void SetRandomID(int id)
    {
        randomID = id;
    }

    public void HandleMiracleAcquired(MiracleController miracleController)
    {
        // On the host, the feedback and the recording both happen locally. A remote client sends a
        // Command, and the server then records the acquisition and plays the feedback only on that
        // player's client.
        if (isServer)
        {
            if (acquireSoundEvent)
                acquireSoundEvent.Play();

            if (UIManager.Instance)
            {
                UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
            }

            fruitObj.SetActive(false);
            LocalHandleMiracle(miracleController);
        }
        else
        {
            CmdHandleMiracleAcquired(miracleController);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdHandleMiracleAcquired(MiracleController miracleController)
    {
        LocalHandleMiracle(miracleController);
        TargetHandleMiracleAcquired(miracleController.connectionToClient);
    }

    
    [Server]
    private void LocalHandleMiracle(MiracleController miracleController)
    {
        acquired.Add(miracleController);
    }

    [TargetRpc]
    private void TargetHandleMiracleAcquired(NetworkConnectionToClient conn)
    {
        if (acquireSoundEvent)
            acquireSoundEvent.Play();

        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
        }

        fruitObj.SetActive(false);
    }

    private void HandleInteraction(GameObject actor)
    {
        Debug.Log("HandleInteraction");
        MiracleController miracleController = actor.GetComponent<MiracleController>();
        // A player who already acquired is ignored here. The Commands check this again on the
        // server.
        if (acquired.Contains(miracleController))
            return;

        if (isServer)
        {
            LocalRequestMiracle(miracleController);
        }
        else
        {
            Debug.Log("CmdRequestMiracle");
            CmdRequestMiracle(miracleController);
        }
    }

    public void RequestReroll(MiracleController miracleController)
    {
        if (isServer)
        {
            // A reroll needs at least one die. The die is spent before the new offer is built.
            var player = miracleController.GetComponent<PlayerAvatar>();
            if(player.rerollDice <= 0)
            {
                return;
            }

            player.AddDice(-1);
            // The first reroll stores 1 and later ones add to it. This count changes the seed in
            // GenerateMiracles.
            if (!rerolledCount.ContainsKey(miracleController.netIdentity)) 
            {
                rerolledCount[miracleController.netIdentity] = 1;
            }
            else
            {
                rerolledCount[miracleController.netIdentity]++;
            }

            Debug.Log("Reroll Success");
            // Dropping the cached offer forces a new roll. requestedMiracles is kept, so the
            // previous choices are left out.
            currentMiracles.Remove(miracleController.netIdentity);
            LocalRequestMiracle(miracleController);
        }
        else
        {
            CmdRequestReroll(miracleController);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdRequestReroll(MiracleController miracleController)
    {
        if (acquired.Contains(miracleController))
            return;

        Debug.Log("Reroll");
        var player = miracleController.GetComponent<PlayerAvatar>();
        if (player.rerollDice <= 0)
        {
            return;
        }

        player.AddDice(-1);
        if (!rerolledCount.ContainsKey(miracleController.netIdentity))
        {
            rerolledCount[miracleController.netIdentity] = 1;
        }
        else
        {
            rerolledCount[miracleController.netIdentity]++;
        }

        Debug.Log("Reroll Success");
        currentMiracles.Remove(miracleController.netIdentity);
        // A remote caller gets the new offer through a TargetRpc to its own connection, rather
        // than having the panel opened on the server.
        TargetHandleMiracleRequest(
            miracleController.connectionToClient,
            miracleController, 
            GenerateMiracles(miracleController.netIdentity, miracleController.UnitAvatar.RandomID, miracleController.UnitAvatar));
    }

    [Command(requiresAuthority = false)]
    private void CmdRequestMiracle(MiracleController miracleController)
    {
        Debug.Log("CmdRequestMiracle");
        if (acquired.Contains(miracleController))
            return;

        Debug.Log("TargetHandleMiracleRequest");
        TargetHandleMiracleRequest(
            miracleController.connectionToClient,
            miracleController,
            GenerateMiracles(miracleController.netIdentity, miracleController.UnitAvatar.RandomID, miracleController.UnitAvatar));
    }

    [Server]
    private void LocalRequestMiracle(MiracleController miracleController)
    {
        if (acquired.Contains(miracleController))
            return;

        miracleController.OpenMiraclePanel(
            GenerateMiracles(miracleController.netIdentity, miracleController.UnitAvatar.RandomID, miracleController.UnitAvatar)
            , this);
    }

    [TargetRpc]
    private void TargetHandleMiracleRequest(NetworkConnectionToClient conn, MiracleController miracleController, MiracleMetadata[] miracleID)
    {
        Debug.Log("TargetHandleMiracleRequest");
        miracleController.OpenMiraclePanel(miracleID, this);
    }

    [Server]
    private MiracleMetadata[] GenerateMiracles(NetworkIdentity identity, int controllerOwnerInstanceID, UnitAvatar avatar)
    {
        // A missing identity yields an empty offer.
        if (!identity)
            return new MiracleMetadata[0];

        int rerollCount = 0;
        // TryGetValue leaves 0 for a player who has never rerolled.
        rerolledCount.TryGetValue(identity, out rerollCount);

        // The seed is the sum of the three parts. For example, randomID 100, owner ID 7 and 1
        // reroll give seed 108.
        rand = new System.Random(randomID + controllerOwnerInstanceID + rerollCount);

        // An offer is built only when none is cached. Otherwise the cached list is returned again.
        if (!currentMiracles.ContainsKey(identity))
        {
            currentMiracles[identity] = new List<Miracle>();
            if (!requestedMiracles.ContainsKey(identity))
                requestedMiracles[identity] = new List<Miracle>();

            // This works on a copy of the Tier1 list.
            List<Miracle> candidate = new List<Miracle>(MiracleDatabase.FindMireclesByTier(Miracle.ETier.Tier1));
            var miracleSelector = new WeightedEntitySelector<Miracle>();

            foreach (var miracle in candidate)
            {
                // Miracles already offered to this player since the last reset are skipped.
                if(!requestedMiracles[identity].Contains(miracle)) 
                {
                    // The weight stays 0 without an avatar and inventory, which leaves the miracle
                    // out. A miracle with no categories gets the defaultItemDropWeight constant.
                    // Otherwise it gets the highest weight among its categories.
                    int weight = 0;
                    if(avatar && avatar.Inventory)
                    {
                        if(miracle.categories.Length == 0)
                        {
                            weight = KeywordDatabase.GetConstValue("defaultItemDropWeight");
                        }
                        else
                        {
                            foreach (var category in miracle.categories)
                            {
                                int w = avatar.Inventory.GetCurrentCategoryItemDropWeight(category, 0, false, false, true);
                                weight = Mathf.Max(weight, w);
                            }
                        }
                    }

                    if(weight > 0)
                    {
                        Debug.Log($"MiracleSelector2: AddItem {miracle.id} weight:{weight}");
                        miracleSelector.AddItem(new WeightedEntitySelector<Miracle>.WeightedObject(miracle, weight));
                    }
                }
            }

            // The base of 3 choices is raised by the EXTRAMIRACLECHOICES stat. For example, a stat
            // of 1 gives 4 choices.
            int maxCount = 3;
            if (avatar)
            {
                maxCount += avatar.GetCustomStatUnsafe("EXTRAMIRACLECHOICES");
            }

            for (int i = 0; i < maxCount; i++)
            {
                // When the pool runs dry, the history is cleared and the pool is refilled with
                // every Tier1 miracle not already in this offer. Weights start at 2 here, so
                // categories with a weight of 0 still qualify.
                if(miracleSelector.Count == 0)
                {
                    Debug.Log($"MiracleSelector2: No candidates (netId:{identity.netId})");
                    requestedMiracles[identity].Clear();
                    foreach (var miracle in candidate)
                    {
                        if (!currentMiracles[identity].Contains(miracle))
                        {
                            int weight = 2;
                            if(avatar && avatar.Inventory)
                            {
                                foreach (var category in miracle.categories)
                                {
                                    int w = avatar.Inventory.GetCurrentCategoryItemDropWeight(category, 0, false, false, true);
                                    weight = Mathf.Max(weight, w);
                                }
                            }
                            miracleSelector.AddItem(new WeightedEntitySelector<Miracle>.WeightedObject(miracle, weight));
                        }
                    }
                }
                
                // The draw uses the seeded generator, so the same seed and the same pool give the
                // same picks.
                var selected = miracleSelector.GetRandom(rand); 
                currentMiracles[identity].Add(selected.item);
                requestedMiracles[identity].Add(selected.item);
                
                // Removing by id keeps a miracle from appearing twice in one offer.
                miracleSelector.RemoveItem(item => item.id == selected.item.id);
            }
        }

        // Re-seeding with the same value makes the instance IDs depend only on the seed and the
        // order of the list. A cached offer therefore gets the same instance IDs as when it was
        // first built.
        rand = new System.Random(randomID + controllerOwnerInstanceID + rerollCount);
        List<MiracleMetadata> retval = new List<MiracleMetadata>();
        foreach (Miracle miracle in currentMiracles[identity])
        {
            retval.Add(new MiracleMetadata()
            {
                instanceID=rand.Next(), 
                id=miracle.id, 
            });
        }

        return retval.ToArray();
    }
}
