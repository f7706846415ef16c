/*
 * A chest that SetRewards fills with item rewards and that removes itself with an effect once its
 * inventory has been empty long enough. Awake plays the creation effect and subscribes to the
 * Interactable. Update advances a one-second timer only on frames where the inventory is empty,
 * and when the timer reports done it spawns the destroy effect and destroys the chest.
 */
using System;
using UnityEngine;

public class QuestChest : MonoBehaviour, IRandomID
{
    public int RandomID { get; private set; }
    
    public GameObject createFxPrefab;
    public GameObject destroyFxPrefab;

    /// <summary>
    /// This field must be assigned in the inspector, since Awake subscribes to it directly.
    /// </summary>
    public Interactable interactable;
    public GridInventory inventory;
    
    // Owner
    private QuestController owner;

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    private void Awake()
    {
        interactable.OnInteraction += OpenChest;
        
        if (createFxPrefab)
        {
            SpriteFx.Pool.Spawn(createFxPrefab, transform.position);
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= OpenChest;
    }

    private void Update()
    {
        if (inventory.IsEmpty())
        {
            if (selfDestroyTimer.Update(Time.deltaTime))
            {
                if (destroyFxPrefab)
                {
                    SpriteFx.Pool.Spawn(destroyFxPrefab, transform.position);
                }
                Destroy(gameObject);
            }
        }
    }
    
    void OpenChest(GameObject actor)
    {
    }

    Timer selfDestroyTimer = new Timer(1f);

    private QuestReward[] rewards;
    
    public void SetRewards(QuestController owner, QuestReward[] rewards)
    {
        this.owner = owner;
        this.rewards = rewards;

        // Each Item reward becomes one inventory entry whose first ItemMetadata value comes from
        // this Random; other reward types add nothing here.
        System.Random rand = new System.Random();
        
        foreach (QuestReward reward in rewards)
        {
            switch (reward.type)
            {
                case EQuestRewardType.Item:
                    inventory.AddItem(new ItemMetadata(rand.Next(), reward.itemValue.id), 0);
                    break;
            }
        }
    }
}
