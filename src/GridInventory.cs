/*
 * Keeps one unit's item grid server-authoritative using Mirror: items live in synced dictionaries
 * keyed by ItemPosition. Grid slots are laid out row-major by Width, a potion belt sits in row
 * 100, and sub-bag slots, a temporary storage list and engraved tablets hold items outside the
 * grid. Most public entry points run their Local/Server method directly when called on the server
 * and otherwise forward to a [Command] that does the same on the server. Grid writes check
 * writePermission, which a Permission scope grants: taking it strips enchant levels, level
 * multipliers, fixed engravings, tablet effects and set effects from the level matrices, and
 * releasing it adds them back, recounts set effects and refreshes every charm, so edits always
 * happen against base values. Changes reach listeners through server-side events and ClientRpc
 * calls, and the class also turns set counts and drop bonuses into per-item drop weights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Code.GameContents;
using Heathen.SteamworksIntegration;
using UnityEngine;
using Mirror;
using Newtonsoft.Json;
using Random = System.Random;

public partial class GridInventory : NetworkBehaviour
{
    /// <summary>
    /// Inspector-editable drop bonus entry; AddItemDropWeight adds its weight into
    /// itemDropBonusByCategory under categoryName, summing onto any weight already stored for that
    /// category.
    /// </summary>
    [Serializable]
    public struct ItemDropBonusData
    {
        public string categoryName;
        public int weight;
    }

    public delegate void ItemAdditionDelegate(ItemAdditionResult result, ItemPosition pos);

    /// <summary>
    /// Used by OnItemUpdatedForClient; UpdatePing passes a null item when the position is empty, so
    /// handlers must accept null.
    /// </summary>
    public delegate void UpdateItemDelegate(NewItemOwnInstance item, ItemPosition pos);

    /// <summary>
    /// Records one duplicate artifact that was absorbed into an already-held copy while unique pair
    /// is active: enchantedInstanceID is the held copy that got enchanted, instanceID and entityID
    /// describe the absorbed one so it can be handed back later. One record is written per enchant
    /// step, so an absorbed item carrying an Enchant stat of 2 leaves three records pointing at the
    /// same held copy.
    /// </summary>
    public class UniquePairArtifactConvertData
    {
        public int enchantedInstanceID;
        public int instanceID;
        public int entityID;

        public UniquePairArtifactConvertData(int enchantedInstanceID, int instanceID, int entityID)
        {
            this.enchantedInstanceID = enchantedInstanceID;
            this.instanceID = instanceID;
            this.entityID = entityID;
        }
    }

    //====================================================================
    // 인벤토리 스토리지 설정
    //====================================================================
    [Header("Storage")]
    [SyncVar    ] public short CurrentInventoryStorage = 24;
    /// <summary>
    /// Row count derived from storage, not stored: with Width 6, storage 24 gives 4 rows and
    /// storage 25 gives 5 rows whose last row has one usable slot, which is why the grid loops skip
    /// any index at or past CurrentInventoryStorage.
    /// </summary>
    public byte Height => GetHeight(CurrentInventoryStorage);
    /// <summary>
    /// PosToIdx and IdxToPos divide and multiply by this value, so changing it reinterprets every
    /// stored slot index.
    /// </summary>
    [SyncVar] public byte Width = 6;

    /// <summary>
    /// Float division followed by a ceiling, so a partial row still counts: storage 13 with Width 6
    /// is 2.17, rounded up to 3 rows.
    /// </summary>
    public byte GetHeight(int storage)
    {
        return (byte)Mathf.CeilToInt((float)storage / Width);
    }

    public const int MaxSubBagCount = 20;
    public const int MaxWidth = 6;
    public const int MaxHeight = 7;

    //====================================================================
    // Avatar : 스텟 및 세트 효과 적용
    //====================================================================
    [Header("Avatar"            )]
    public UnitAvatar UnitAvatar;
    /// <summary>
    /// SearchSetEffectInInventory sends RpcBroadcastSetEffectChanged only while this is above zero;
    /// any value of zero or less silences those messages.
    /// </summary>
    public int canBroadcast = 1;

    [Header("Potion Belt"      )]
    [SyncVar(hook = nameof(HookPotionStorageCount))]
    public int numberOfPotionStorage = 0;
    /// <summary>
    /// Assigns the synced field and calls the hook itself only when the value actually changes, so
    /// server-side listeners of OnPotionStorageCountChanged hear about it without waiting for a
    /// sync.
    /// </summary>
    public int NetworknumberOfPotionStorage { get => numberOfPotionStorage; set { int old = numberOfPotionStorage; numberOfPotionStorage = value; if (old != value) HookPotionStorageCount(old, value); } }

    /// <summary>
    /// Staged belt size: LateUpdate copies it into the synced field on the server, so several
    /// additions in one frame turn into one change; from 2 slots, two ServerAddPotionStorage(1)
    /// calls raise this to 4 and the hook fires once with 4.
    /// </summary>
    private int pendingPotionStorage = 0;
    public event Action<int> OnPotionStorageCountChanged;

    [Header("Sub Bag")]
    [SyncVar(hook = nameof(HookSubBagStorageCount))]
    public int numberOfSubBagStorage = 0;
    /// <summary>
    /// Same pattern as the potion belt setter: writes the synced count and calls
    /// HookSubBagStorageCount only when the value differs.
    /// </summary>
    public int NetworknumberOfSubBagStorage { get => numberOfSubBagStorage; set { int old = numberOfSubBagStorage; numberOfSubBagStorage = value; if (old != value) HookSubBagStorageCount(old, value); } }

    public event Action<int> OnSubBagStorageCountChanged;

    //====================================================================
    // Charm : 참 효과 적용
    //====================================================================
    [Header("Inventory Attributes")]
    public bool UnlimitedStackCount = false;

    //====================================================================
    // Customize
    //====================================================================
    [Server]
    public void AddDungeonTempLevel(ItemPosition pos, int addLevel)
    {
        // Adds to the slot's level in levelMatrix (an absent slot counts as level 0) and records
        // the same delta in dungeonTempLevels so it can be taken back later; a slot at level 3
        // given +2 ends at 5 with 2 remembered.
        int originalLevel = 0;
        if (levelMatrix.TryGetValue(pos, out int result))
        {
            originalLevel = result;
        }

        originalLevel += addLevel;
        levelMatrix[pos] = originalLevel;
        if (!dungeonTempLevels.ContainsKey(pos))
        {
            dungeonTempLevels[pos] = 0;
        }

        dungeonTempLevels[pos] = dungeonTempLevels[pos] + addLevel;
    }

    /// <summary>
    /// Iterates a copy because each AddDungeonTempLevel call writes back into dungeonTempLevels,
    /// and changing a dictionary while enumerating it throws. Passing the negated total restores
    /// levelMatrix: a slot at 5 with 2 remembered drops back to 3, its temp entry reaches 0, and
    /// Clear then drops every entry.
    /// </summary>
    [Server] public void ClearDungeonTempLevels()
    {
        foreach (var pair in new Dictionary<ItemPosition, int>(dungeonTempLevels))
        {
            AddDungeonTempLevel(pair.Key, -pair.Value);
        }

        dungeonTempLevels.Clear();
    }

    /// <summary>
    /// True only between GetPermission and ReleasePermission; the grid-changing server methods log
    /// an error and do nothing while it is false.
    /// </summary>
    private bool writePermission = false;

    /// <summary>
    /// Scope object meant for a using block: construction takes write permission and strips derived
    /// bonuses, Dispose releases it and rebuilds them. Scopes are not meant to nest, because taking
    /// permission while it is held only logs an error and the first Dispose clears it for everyone.
    /// </summary>
    public class Permission : IDisposable
    {
        private GridInventory inventory;

        public Permission(GridInventory inventory)
        {
            this.inventory = inventory;
            inventory.GetPermission();
        }

        public void Dispose()
        {
            inventory.ReleasePermission();
        }
    }

    //====================================================================
    // Matrix : 인벤토리 그리드 관련 통계값, 설치된 참 효과, 세트 효과, Global Item Stats값 스냅샷 저장
    //====================================================================
    [Header("Matrix")] public readonly SyncDictionary<ItemPosition, int> levelMatrix = new SyncDictionary<ItemPosition, int>();
    /// <summary>
    /// Per-slot level cap: GetPermission sets every charm slot to -1 and ReleasePermission writes
    /// that charm's maxLevel back.
    /// </summary>
    public readonly SyncDictionary<ItemPosition, int> maxLevelMatrix                = new SyncDictionary<ItemPosition, int>();
    /// <summary>
    /// Kept as counts rather than flags: fixed engravings add their value on release and subtract
    /// it again when permission is taken, so overlapping sources stack and unwind independently.
    /// </summary>
    public readonly SyncDictionary<ItemPosition, int> disableMatrix                 = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> ignoreCriteriaMatrix          = new SyncDictionary<ItemPosition, int>();

    /// <summary>
    /// Bookkeeping for AddDungeonTempLevel, holding the running total added per slot so
    /// ClearDungeonTempLevels can subtract exactly that much.
    /// </summary>
    public readonly SyncDictionary<ItemPosition, int> dungeonTempLevels = new SyncDictionary<ItemPosition, int>();

    //====================================================================
    // Multiply Level Matrix
    //====================================================================
    [Header("Multiply Level")] public readonly SyncDictionary<ItemPosition, int> multiplyLevelMatrix = new SyncDictionary<ItemPosition, int>();
    /// <summary>
    /// Remembers the multiplier each slot received during ReleasePermission so GetPermission can
    /// divide it back out; with integer math, 3 times 2 gives 6 and 6 divided by 2 returns 3, exact
    /// as long as nothing else changed the level in between.
    /// </summary>
    private Dictionary<ItemPosition, int> multipliedLevel = new Dictionary<ItemPosition, int>();
    /// <summary>
    /// Filled once by GenerateServerMysticPositions and left alone after that.
    /// </summary>
    public readonly SyncList<ItemPosition> mysticPositions = new SyncList<ItemPosition>();

    //====================================================================
    // Item, Charm, Container Matrix 그리드에 배치된 아이템, 아이템 파괴, 이동, 수량 변경
    //====================================================================
    [Header("Items")] public int globalActiveValue = 1;
    /// <summary>
    /// Main item store, keyed by grid positions (x, y) with y below Height or by belt positions (x,
    /// 100). Quantity changes and moves replace the stored entry with a new NewItemOwnInstance,
    /// because a SyncDictionary only sends writes to its keys to clients, not edits made inside a
    /// stored object.
    /// </summary>
    public readonly SyncDictionary<ItemPosition, NewItemOwnInstance> inventoryMatrix = new SyncDictionary<ItemPosition, NewItemOwnInstance>();

    /// <summary>
    /// Spawned charm components keyed by the same position as their inventory entry; SetItem,
    /// ForceRemoveItem and LocalSwap keep this map, the inventory entry and the charm's own
    /// xIdx/yIdx in step.
    /// </summary>
    public readonly         SyncDictionary<ItemPosition, Charm_Basic> charms          = new SyncDictionary<ItemPosition, Charm_Basic>();
    public readonly         SyncDictionary<ItemPosition, StoneTablet> stoneTablets    = new SyncDictionary<ItemPosition, StoneTablet>();

    //====================================================================
    // Engraving
    //====================================================================
    [Header("Engraving")] public readonly SyncList<StoneTablet> engravings               = new SyncList<StoneTablet>();
    /// <summary>
    /// Server-only list; its level, ignore-criteria, disable and multiply values are subtracted
    /// from the matrices when permission is taken and added back on release.
    /// </summary>
    public                                List<FixedEngraving>  fixedEngravingsOnServer  = new List<FixedEngraving>();
    
    //====================================================================
    // SubBag : 서브백 태그에 있는 아이템
    //====================================================================
    public readonly SyncDictionary<sbyte, ItemMetadata> subBagMatrix = new SyncDictionary<sbyte, ItemMetadata>();
    
    //====================================================================
    // TemporaryStorage : 임시 스토리지 (아이템 이동 가능하지만 그리드 인벤토리에 있지 않음)
    //                    아이템의 Run-Delete는 이 공간에서만 가능
    //====================================================================
    public readonly           SyncList<ItemMetadata>                                  temporaryInventory                = new SyncList<ItemMetadata>();
    
    
    //====================================================================
    // Charm Attributes  : 참 효과를 비활성화 합니다. 던전 매니저에게 부착됨
    //====================================================================
    public bool enableCharmEffects = true;
    private NestedBoolean pickableCount = NestedBoolean.True;
    /// <summary>
    /// One applied charm per ItemEntity; RegisterUniqueEffect refuses a second charm of the same
    /// entity while one is registered.
    /// </summary>
    private Dictionary<ItemEntity, Charm_Basic> currentAppliedUniqueEffects = new Dictionary<ItemEntity, Charm_Basic>();

    public bool IsPickable
    {
        get => pickableCount.IsTrue();
        set => pickableCount.SetValue(value);
    }

    public IEnumerable<StoneTablet> CurrentStoneTablets => stoneTablets.Values;

    public int CurrentStoneTabletsCount => stoneTablets.Count;
    
    //====================================================================
    // Set Effect Processor
    //====================================================================
    [Header("Set Effect")] public readonly SyncDictionary<string, int>            currentSetEffectCount    = new SyncDictionary<string, int>();
    /// <summary>
    /// Filled with Add alongside currentSetEffectCount by SearchSetEffectInInventory, and Add
    /// throws on a duplicate key, so both rely on DisableCurrentSetEffect (called from
    /// GetPermission) having cleared them before ReleasePermission refills them.
    /// </summary>
    public readonly                        SyncDictionary<string, int>            currentAppliedSetEffect  = new SyncDictionary<string, int>();
    private                                List<StatusInstance>                   setEffectInstancesServer = new List<StatusInstance>();
    /// <summary>
    /// One spawned combo effect object per category, kept across permission cycles
    /// (DisableCurrentSetEffect only disables them) and destroyed only when the category stops
    /// being counted.
    /// </summary>
    public readonly                        SyncDictionary<string, ComboEffectBase> lastAppliedComboEffects  = new SyncDictionary<string, ComboEffectBase>{};

    //====================================================================
    // Starting Item : 가지고 있는 아이템을 보관합니다.
    //====================================================================
    [Header("Starting Item")] public readonly SyncList<ItemMetadata> startingItems = new SyncList<ItemMetadata>();
    
    /// <summary>
    /// Unique-pair conversion records; read by SearchSetEffectInInventory to add combo counts and
    /// consumed when items are removed or unique pair is turned off.
    /// </summary>
    public List<UniquePairArtifactConvertData> uniquePairArtifactConvertDataServerside = new List<UniquePairArtifactConvertData>();
    
    //====================================================================
    // Item Drop Bonus
    //====================================================================
    [Header("Item Drop Bonus")]
    public readonly SyncDictionary<string, int> itemDropBonusByCategory = new SyncDictionary<string, int>();
    /// <summary>
    /// Summed per key by AddItemDropBonusBySemantic; the only key GetItemDropWeight reads is
    /// "GRIMOIRE".
    /// </summary>
    public readonly SyncDictionary<string, int> itemDropBonusBySemantic = new SyncDictionary<string, int>();

    /// <summary>
    /// Events ending in ForServer are raised directly on the server, while the ForClient and
    /// Clientside ones are raised from ClientRpc methods on every client.
    /// </summary>
    public event Action OnItemUpdatedForServer;
    public event UpdateItemDelegate OnItemUpdatedForClient;
    public event Action<NewItemOwnInstance> OnItemAddedForServer;
    public event Action<NewItemOwnInstance> OnItemAddedForClient;
    public event Action<ItemMetadata> OnItemRewardAcquiredServerside;
    public event Action<ItemPosition> OnItemRemovedForServer;
    public event Action<ItemPosition> OnItemRemovedForClient;
    public event Action OnCharmEffectRefreshedForServer;
    public event Action OnCharmEffectRefreshedForClient;
    public event Action<int, int> OnInventoryStorageChangedClientside;
    public event Action<int, int> OnInventoryHeightChangedClientside;
    public event Action<string, int> OnComboEffectMessageReceivedClientside;
    public event Action<ItemPosition> OnUniquePairEnchantedClientside;
    public event Action<StoneTablet, int> OnTabletRotatedClientside;
    public event Action OnClear;
    public event Action<CannotThrowItemReason> CannotThrowItemEventClientsidce;
    /// <summary>
    /// While uniquePairCount is above zero, picking up another copy of a held charm enchants the
    /// held copy instead of adding it; the hook merges or unmerges duplicates when the count
    /// crosses zero.
    /// </summary>
    [Header("Unique Pair")]
    [SyncVar(hook = nameof(HookUniquePairCount))] 
    public int uniquePairCount = 0;
    
    /// <summary>
    /// When this drops from positive to zero, the hook turns every engraving and fixed engraving
    /// back into inventory items.
    /// </summary>
    [Header("Tablet Engraving")]
    [SyncVar(hook = nameof(HookTabletEngravingCount))]
    public int tabletEngravingCount;
    public event Action<int> OnTabletEngravingCountChangedClientside;

    public AltarOfIdentify BindedAltarOfIdentify { get; set; }
    [SyncVar] public int dimensionPocket;
    /// <summary>
    /// Per-piece weight in GetCurrentCategoryItemDropWeight: each counted set piece of a category
    /// contributes this much before caps and tier bonuses.
    /// </summary>
    [SyncVar] public int adaptiveItemDropBonus;
    public int NetworkadaptiveItemDropBonus { get => adaptiveItemDropBonus; set => adaptiveItemDropBonus = value; }
    
    /// <summary>
    /// Raised by Identify with the old stack position and the newly placed identified instance.
    /// </summary>
    public event Action<EItemIdentificationResult, Vector2Int, NewItemOwnInstance> OnItemIdentified;


    /// <summary>
    /// Subscribed here and removed in OnDestroy, so a destroyed component is no longer called when
    /// the dictionary changes.
    /// </summary>
    private void Awake()
    {
        inventoryMatrix.Callback += HandleInventoryMatrixChanged;
    }

    private void OnDestroy()
    {
        inventoryMatrix.Callback -= HandleInventoryMatrixChanged;
    }

    private void HookPotionStorageCount(int oldValue, int newValue)
    {
        OnPotionStorageCountChanged?.Invoke(newValue);
    }

    private void HookSubBagStorageCount(int oldValue, int newValue)
    {
        OnSubBagStorageCountChanged?.Invoke(newValue);
    }

    /// <summary>
    /// On the server the change runs at once; on a client it is sent as CmdAddStorage and the
    /// server does the same work.
    /// </summary>
    public void AddStorage(short add)
    {
        if (isServer)
        {
            LocalAddStorage(add);
        }
        else
        {
            CmdAddStorage(add);
        }
    }

    /// <summary>
    /// Runs on the server only ([ServerCallback] silently skips it elsewhere) and pushes the staged
    /// belt size into the synced field once per frame when they differ.
    /// </summary>
    [ServerCallback]
    private void LateUpdate()
    {
        if (pendingPotionStorage != numberOfPotionStorage)
        {
            NetworknumberOfPotionStorage = pendingPotionStorage;
        }
    }

    /// <summary>
    /// Clears the whole inventory so charm, tablet and engraving network objects are destroyed
    /// together with the stored items.
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();
        ForceRemoveAll();
    }

    [Command]
    private void CmdAddStorage(short add)
    {
        LocalAddStorage(add);
    }

    /// <summary>
    /// Changes storage by add slots and, when shrinking, moves every item out of the removed
    /// indices or drops it as loot; always runs inside its own Permission scope so effects are
    /// rebuilt afterward.
    /// </summary>
    private void LocalAddStorage(short add)
    {
        using (new Permission(this))
        {
            if (add == 0)
                return;

            if (!writePermission)
            {
                Debug.LogError("인벤토리 쓰기 권한 없음");
                return;
            }

            // The old values are kept to tell clients old and new storage and to decide whether
            // the row count changed.
            int oldStorage = CurrentInventoryStorage;
            int oldHeight = Height;
            // Lowered first, so an item moved out of the cut range only lands in a slot that stays.
            CurrentInventoryStorage = (short)(CurrentInventoryStorage + add);

            // Walks the removed indices from the top down; shrinking 24 to 20 with Width 6 visits
            // 23, 22, 21 and 20, that is (5,3), (4,3), (3,3) and (2,3).
            if (add < 0)
            {
                for (int i = oldStorage - 1; i >= CurrentInventoryStorage; i--)
                {
                    var pos = IdxToPos(i);
                    var itemInstance = FindItem(pos);
                    if (itemInstance != null)
                    {
                        // Metadata is copied before removal because ForceRemoveItem drops the
                        // entry and destroys any charm or tablet object it had.
                        ItemMetadata item = new ItemMetadata(itemInstance.InstanceID, itemInstance.EntityID, itemInstance.Quantity);
                        ForceRemoveItem(pos.x, pos.y);
                        // LocalAddItem either stacks onto a matching entity or takes the first
                        // empty slot, and HasEmptySlot now skips indices at or beyond the new
                        // storage size, so a removed slot is never picked.
                        if (!LocalAddItem(item.instanceID, item.entityID, item.quantity, 0, false, false))
                        {
                            // No room left (or the stack is full): it is put back and thrown.
                            SetItem(item.instanceID, itemInstance.Entity, item.quantity, pos.x, pos.y, 0);
                            // LocalThrowItem removes the re-placed entry again and spawns it as
                            // loot at a random point within a unit radius of this object.
                            LocalThrowItem(pos.x, pos.y, (Vector2)transform.position + UnityEngine.Random.insideUnitCircle);
                        }
                    }
                }
            }

            // Height is recomputed from the new storage; 24 to 20 stays at 4 rows so no height
            // message is sent, while 24 to 18 drops to 3 rows.
            int newHeight = Height;
            if (newHeight != oldHeight)
            {
                RpcChangeInventoryHeight(oldHeight, newHeight);
            }
            // Sent for every nonzero change, after the item moves, so clients see the final layout
            // when the event arrives.
            RpcChangeInventoryStorage(oldStorage, CurrentInventoryStorage);
        }
    }

    [ClientRpc]
    private void RpcChangeInventoryHeight(int oldHeight, int newHeight)
    {
        OnInventoryHeightChangedClientside?.Invoke(oldHeight, newHeight);
    }

    [ClientRpc]
    private void RpcChangeInventoryStorage(int oldStorage, int newStorage)
    {
        OnInventoryStorageChangedClientside?.Invoke(oldStorage, newStorage);
    }

    /// <summary>
    /// Accumulates per semantic key; a negative weight lowers an existing total rather than
    /// replacing it.
    /// </summary>
    public void AddItemDropBonusBySemantic(string semantic, int weight)
    {
        if (!itemDropBonusBySemantic.ContainsKey(semantic))
        {
            itemDropBonusBySemantic[semantic] = weight;
        }
        else
        {
            itemDropBonusBySemantic[semantic] += weight;
        }
    }

    /// <summary>
    /// Accumulates per category; a negative running total makes GetCurrentCategoryItemDropWeight
    /// use the minus scaling and drop the set-count part.
    /// </summary>
    public void AddItemDropWeight(ItemDropBonusData data)
    {
        if (!itemDropBonusByCategory.ContainsKey(data.categoryName))
        {
            itemDropBonusByCategory[data.categoryName] = data.weight;
        }
        else
        {
            itemDropBonusByCategory[data.categoryName] += data.weight;
        }
    }

    public void ClearItemDropBonus()
    {
        itemDropBonusByCategory.Clear();
        itemDropBonusBySemantic.Clear();
    }
    
    /// <summary>
    /// Returns the drop weight of one entity. Charm items take their candidate categories from the
    /// charm's GetPossibleCategory, other items from entity.categories. No categories gives the
    /// default weight; a normal item takes the highest single-category weight; a dual item either
    /// sums all its categories when each one has an active combo or takes the highest penalised
    /// weight when one is missing.
    /// </summary>
    public int GetItemDropWeight(ItemEntity entity)
    {
        // Starts below any ordinary result so the first category's weight becomes the maximum.
        int maxWeight = -999;
        int additionalWeight = 0;
        Charm_Basic charm = null;
        if(entity.resourcePrefab)
        {
            charm = entity.resourcePrefab.GetComponent<Charm_Basic>();
        }

        // The "GRIMOIRE" semantic bonus applies only when the item's prefab carries a Charm_Magic,
        // and it is added at the very end whichever branch ran.
        if (itemDropBonusBySemantic.TryGetValue("GRIMOIRE", out int bonus))
        {
            if (charm && charm is Charm_Magic)
            {
                Debug.Log($"마법서 드롭 확률 보너스 가중치: {bonus}");
                additionalWeight = bonus;
            }
        }
        
        
        if (charm)
        {
            List<string> possibleCategories = new List<string>(charm.GetPossibleCategory(entity));
            if (possibleCategories.Count == 0)
            {
                maxWeight = KeywordDatabase.GetConstValue("defaultItemDropWeight");
            }
            else if (entity.isDual)
            {
                // For charm items a category counts as acquired only when a combo effect object
                // exists for it with lastAppliedComboEffectCount above zero; the non-charm branch
                // checks GetSetEffectCount instead.
                bool allBondCategoryAcquired = true;
                foreach (string category in entity.categories)
                {
                    if (!lastAppliedComboEffects.TryGetValue(category, out var effect))
                    {
                        allBondCategoryAcquired = false;
                        break;
                    }

                    if (effect.lastAppliedComboEffectCount <= 0)
                    {
                        allBondCategoryAcquired = false;
                        break;
                    }
                }
                
                // With a bond category missing, each category is weighed with the bond penalty;
                // with default weight 10 and no category bonus that is -9 plus 10, so weight 1. A
                // category with a negative drop bonus returns -999, which forces the whole weight
                // to 0 and ends the loop.
                if (!allBondCategoryAcquired)
                {
                    foreach (string category in possibleCategories)
                    {
                        int weight = GetCurrentCategoryItemDropWeight(category, 0, true, allBondCategoryAcquired, true);
                        if (weight <= -999)
                        {
                            maxWeight = 0;
                            break;
                        }
                        maxWeight = Mathf.Max(maxWeight, weight);
                    }
                }
                else
                {
                    // All bond categories active: the weights are summed and each is scaled by the
                    // multiplier (anything at or below zero counts as 1), with the default weight
                    // added only for the first category. With default 10, multiplier 2, adaptive
                    // bonus 5, two categories at 4 pieces and a 4-combo bonus of 3, that gives
                    // (20+3+10)*2 + (20+3)*2 = 112.
                    int weightMultiplier = KeywordDatabase.GetConstValue("bondArtifactBonusMultiplier");
                    if(weightMultiplier <= 0)
                        weightMultiplier = 1;
                    int sum = 0;
                    bool defaultWeightAdded = false;
                    foreach (string category in entity.categories)
                    {
                        sum += GetCurrentCategoryItemDropWeight(category, 0, true, allBondCategoryAcquired, !defaultWeightAdded) * weightMultiplier;
                        defaultWeightAdded = true;
                    }
                    maxWeight = sum;
                }
                Debug.Log($"<color=blue>Bond Artifact {entity.name} Drop Weight: {maxWeight}</color>");
            }
            else
            {
                // Normal items take the best single category, each capped at
                // maxSameComboItemDropWeight before the default weight is added.
                foreach (string category in possibleCategories)
                {
                    int weight = GetCurrentCategoryItemDropWeight(category, 0, false, false, true);
                    maxWeight = Mathf.Max(maxWeight, weight);
                }
            }
        }
        else
        {
            // Same decision tree as the charm branch, but categories come straight from the entity
            // and the acquired test uses GetSetEffectCount.
            var categories = entity.categories;
            if (categories.Count == 0)
            {
                maxWeight = KeywordDatabase.GetConstValue("defaultItemDropWeight");
            }
            else if (entity.isDual)
            {
                bool allBondCategoryAcquired = true;
                foreach (string category in categories)
                {
                    var setEffectCount = GetSetEffectCount(category);
                    if(setEffectCount <= 0)
                    {
                        allBondCategoryAcquired = false;
                        break;
                    }
                }
                
                if (!allBondCategoryAcquired)
                {
                    foreach (string category in categories)
                    {
                        int weight = GetCurrentCategoryItemDropWeight(category, 0, true, allBondCategoryAcquired, true);
                        if (weight <= -999)
                        {
                            maxWeight = 0;
                            break;
                        }

                        maxWeight = Mathf.Max(maxWeight, weight);
                    }
                }
                else
                {
                    int weightMultiplier = KeywordDatabase.GetConstValue("bondArtifactBonusMultiplier");
                    if(weightMultiplier <= 0)
                        weightMultiplier = 1;
                    int sum = 0;
                    bool defaultWeightAdded = false;
                    foreach (string category in entity.categories)
                    {
                        sum += GetCurrentCategoryItemDropWeight(category, 0, true, allBondCategoryAcquired, !defaultWeightAdded) * weightMultiplier;
                        defaultWeightAdded = true;
                    }
                    
                    maxWeight = sum;
                    Debug.Log($"<color=blue>Bond Artifact {entity.name} Drop Weight: {maxWeight}</color>");
                }
            }
            else
            {
                foreach (string category in categories)
                {
                    int weight = GetCurrentCategoryItemDropWeight(category, 0, false, false, true);
                    maxWeight = Mathf.Max(maxWeight, weight);
                }
            }
        }

        // The semantic bonus is added after all branches, including the forced-zero case.
        return maxWeight + additionalWeight;
    }

    /// <summary>
    /// Weight of one category: set pieces times per-piece weight, then either capped, boosted by
    /// tier bonuses or replaced by a penalty, then the category's drop bonus scaled by a constant,
    /// plus the default weight when asked. GetSetEffectCount reads currentSetEffectCount, which is
    /// empty while permission is held, so every count is 0 during a Permission scope.
    /// </summary>
    public int GetCurrentCategoryItemDropWeight(string category, int defaultAdaptiveWeight, bool bondBonus, bool allBondCategoryAcquired, bool addDefaultWeight)
    {
        var defaultWeight = KeywordDatabase.GetConstValue("defaultItemDropWeight");
        int setEffectCount = GetSetEffectCount(category);
        // Every caller shown passes defaultAdaptiveWeight 0, so this is set count times
        // adaptiveItemDropBonus; 3 pieces at 5 each gives 15.
        var initialWeight = setEffectCount * (adaptiveItemDropBonus + defaultAdaptiveWeight);
        int weightBySetCount;
        
        if (!bondBonus)
        {
            // Normal items are capped: 15 with a cap of 12 becomes 12.
            weightBySetCount = Math.Min(initialWeight, KeywordDatabase.GetConstValue("maxSameComboItemDropWeight"));
        }
        else
        {
            if (allBondCategoryAcquired)
            {
                // Completed bonds are uncapped and the tier bonuses add up: at 10 pieces all four
                // tiers apply, at 8 three, at 6 two and at 4 only the first.
                weightBySetCount = initialWeight;
                int acBonus = 0;
                if(setEffectCount >= 10)
                {
                    var additional = KeywordDatabase.GetConstValue("bondArtifact10ComboAdditionalWeight");
                    acBonus += additional;
                }
                if(setEffectCount >= 8)
                {
                    var additional = KeywordDatabase.GetConstValue("bondArtifact8ComboAdditionalWeight");
                    acBonus += additional;
                }
                if(setEffectCount >= 6)
                {
                    var additional = KeywordDatabase.GetConstValue("bondArtifact6ComboAdditionalWeight");
                    acBonus += additional;
                }
                if(setEffectCount >= 4)
                {
                    var additional = KeywordDatabase.GetConstValue("bondArtifact4ComboAdditionalWeight");
                    acBonus += additional;
                }
                weightBySetCount += acBonus;
            }
            else
            {
                // Incomplete bonds get a penalty of one less than the default weight, so with the
                // default added back the category weighs exactly 1.
                weightBySetCount = -(defaultWeight - 1);
            }
        }
        
        // The category's drop bonus is scaled by fruitSkewerPlusValue when zero or more and by
        // fruitSkewerMinusValue otherwise; a raw bonus of 2 with a plus value of 5 adds 10.
        var rawWeight = itemDropBonusByCategory.GetValueOrDefault(category, 0);
        var positive = rawWeight >= 0;
        var dropSkewerWeight = rawWeight * (positive ? KeywordDatabase.GetConstValue("fruitSkewerPlusValue") : KeywordDatabase.GetConstValue("fruitSkewerMinusValue"));
        // A negative scaled bonus cancels the set-count part entirely, leaving only the bonus and
        // the optional default.
        if(dropSkewerWeight < 0)
            weightBySetCount = 0;
        // Bond callers get the -999 sentinel for any negative raw bonus; the incomplete-bond path
        // turns it into a weight of 0.
        if (bondBonus && rawWeight < 0)
        {
            return -999;
        }
        // Example: scaled bonus 10, capped set weight 12 and default 10 with addDefaultWeight true
        // gives 32.
        var out1 = dropSkewerWeight + weightBySetCount;
        if (addDefaultWeight)
            out1 += defaultWeight;
        return out1;
    }

    /// <summary>
    /// Linear scan comparing the stored charm reference; the null guard keeps a null query from
    /// matching entries that have no charm.
    /// </summary>
    public NewItemOwnInstance FindItemByCharm(Charm_Basic charm)
    {
        if (charm == null)
            return null;
        foreach (var pair in inventoryMatrix.Values)
        {
            if (pair.Charm == charm)
            {
                return pair;
            }
        }
        return null;
    }
    
    

    /// <summary>
    /// Returns null for an empty position, including an unused belt slot.
    /// </summary>
    public NewItemOwnInstance FindItem(ItemPosition pos)
    {
        return inventoryMatrix.GetValueOrDefault(pos);
    }

    public NewItemOwnInstance FindItem(sbyte x, sbyte y)
    {
        return FindItem(new ItemPosition(x, y));
    }

    /// <summary>
    /// Linear scan over every entry, belt included, returning the first entry with that instance
    /// id.
    /// </summary>
    public NewItemOwnInstance FindItemByInstanceID(int instanceID)
    {
        foreach (var item in inventoryMatrix.Values)
        {
            if (item != null && item.InstanceID == instanceID)
            {
                return item;
            }
        }
        return null;
    }

    public StoneTablet FindEngravingByInstanceID(int instanceID)
    {
        foreach (StoneTablet engraving in engravings)
        {
            if (engraving != null && engraving.instanceID == instanceID)
            {
                return engraving;
            }
        }
        return null;
    }

    /// <summary>
    /// True when any held item has a category that resolves to the given category entity and is
    /// itself a StartUp item; this scans every item times every category.
    /// </summary>
    public bool HasStartUpItem(ItemCategoryEntity category)
    {
        foreach (NewItemOwnInstance item in inventoryMatrix.Values)
        {
            foreach (string id in item.Entity.categories)
            {
                if (ItemDatabase.FindItemCategory(id) == category)
                {
                    if (item.Entity.itemBehaviour == ItemEntity.EItemBehaviour.StartUp)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public bool HasAnyItemOfType(EItemType type)
    {
        foreach (NewItemOwnInstance item in inventoryMatrix.Values)
        {
            if (item.Entity.type == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports the first entry with the same entity id; when several stacks exist the position and
    /// quantity of only that one come back, and every out value is -1 when none matches.
    /// </summary>
    public bool HasItem(ItemEntity item, out sbyte outX, out sbyte outY, out sbyte quantity)
    {
        outX = outY = quantity = -1;

        foreach (var inst in inventoryMatrix.Values)
        {
            if (inst.EntityID == item.id)
            {
                outX = inst.XIdx;
                outY = inst.YIdx;
                quantity = inst.Quantity;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Belt items count too, so an inventory holding only potions on the belt is not empty.
    /// </summary>
    public bool IsEmpty()
    {
        return inventoryMatrix.Count == 0;
    }

    /// <summary>
    /// Check only, nothing is written. A belt slot with the same entity decides by stack size (max
    /// 5 with 3 held plus 3 added gives 6, LimitQuantity unless UnlimitedStackCount); otherwise an
    /// empty belt slot is required.
    /// </summary>
    public ItemAdditionCheckResult CanAddPotionStorage(ItemEntity entity, int quantity)
    {
        if (entity.type != EItemType.Potion)
            return ItemAdditionCheckResult.TypeMatchFail;

        if (numberOfPotionStorage == 0)
            return ItemAdditionCheckResult.Full;

        bool foundSameItem = false;
        sbyte index = 0;
        int maxStack = ItemDatabase.MaxStackCount(entity.type);

        for (sbyte i = 0; i < numberOfPotionStorage; i++)
        {
            if (inventoryMatrix.TryGetValue(new ItemPosition(i, 100), out var currentLoot1) && currentLoot1.Entity == entity)
            {
                foundSameItem = true;
                index = i;
                break;
            }
        }

        if (foundSameItem)
        {
            int calculatedQuantity = inventoryMatrix[new ItemPosition(index, 100)].Quantity + quantity;
            if (UnlimitedStackCount || calculatedQuantity <= maxStack)
            {
                return ItemAdditionCheckResult.Success_Stack;
            }
            else
            {
                return ItemAdditionCheckResult.LimitQuantity;
            }
        }
        else
        {
            if (HasEmptyPotionSlot(out var _))
            {
                if (quantity <= maxStack)
                {
                    return ItemAdditionCheckResult.Success;
                }
                else
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }
            }
            else
            {
                return ItemAdditionCheckResult.Full;
            }
        }
    }

    /// <summary>
    /// Dry run of LocalAddItemAtPosition for sub-bag swaps. A held unique-effect charm sitting at
    /// the target position does not count as a duplicate, because the swap removes it first. The
    /// target slot is not checked for an occupant here, since ServerSwapSubBagAndInventory clears
    /// it before adding.
    /// </summary>
    private ItemAdditionCheckResult CanAddItemAtPositionForSwap(int entityID, sbyte quantity, ItemPosition pos)
    {
        ItemEntity item = ItemDatabase.FindItemById(entityID);
        if (item == null)
            return ItemAdditionCheckResult.ItemNotFound;

        if (item.type == EItemType.Charm)
        {
            Charm_Basic charm = item.resourcePrefab.GetComponent<Charm_Basic>();
            if (charm.isUniqueEffect && HasItem(item, out var foundX, out var foundY, out var _))
            {
                if (foundX != pos.x || foundY != pos.y)
                {
                    return ItemAdditionCheckResult.HasSameUnique;
                }
            }
        }

        NewItemOwnInstance itemAtPos = FindItem(pos);

        // A maximum above 1 marks a stackable type; anything else must arrive as a single item.
        sbyte maxStack = ItemDatabase.MaxStackCount(item.type);
        if (maxStack > 1)
        {
            bool foundSameItem = false;
            ItemPosition targetPos = default;
            bool foundPotionStorage = false;
            
            // Potions look for a matching stack on the belt first and fall back to the grid only
            // when none is there.
            if (item.type == EItemType.Potion)
            {
                for (sbyte x = 0; x < numberOfPotionStorage; x++)
                {
                    if (inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out NewItemOwnInstance currentLoot1) &&
                        currentLoot1.EntityID == entityID)
                    {
                        foundSameItem = true;
                        targetPos = new ItemPosition(x, 100);
                        foundPotionStorage = true;
                        break;
                    }
                }
            }
            
            if(!foundPotionStorage)
            {
                // Grid search runs column by column and stops at the first match, skipping indices
                // past the storage size in a partial last row.
                for (sbyte x = 0; x < Width; x++)
                {
                    for (sbyte y = 0; y < Height; y++)
                    {
                        if (PosToIdx(x, y) >= CurrentInventoryStorage) continue;

                        if (inventoryMatrix.TryGetValue(new ItemPosition(x, y), out var currentLoot) && currentLoot.EntityID == entityID)
                        {
                            foundSameItem = true;
                            targetPos = new ItemPosition(x, y);
                            break;
                        }
                    }
                    if (foundSameItem) break;
                }
            }

            if (foundSameItem)
            {
                sbyte q = (sbyte)(inventoryMatrix[targetPos].Quantity + quantity);
                if (UnlimitedStackCount || q <= maxStack)
                {
                    return ItemAdditionCheckResult.Success_Stack;
                }
                else
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }
            }
            else
            {
                if (quantity <= maxStack)
                {
                    return ItemAdditionCheckResult.Success;
                }
                else
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }
            }
        }
        else
        {
            if (quantity == 1)
            {
                    return ItemAdditionCheckResult.Success;
            }
            else
            {
                return ItemAdditionCheckResult.LimitQuantity;
            }
        }
    }

    /// <summary>
    /// Check used before positionless adds. A matching stack is the first entry with the same
    /// entity anywhere, belt included; otherwise GetEmptySlotCount for the type must be above zero.
    /// A non-stackable quantity other than 1 reports Full here rather than LimitQuantity.
    /// </summary>
    public ItemAdditionCheckResult CanAddItem(ItemEntity entity, int quantity)
    {
        if (entity.type == EItemType.Charm)
        {
            Charm_Basic charm = entity.resourcePrefab.GetComponent<Charm_Basic>();
            if(charm.isUniqueEffect && HasItem(entity, out var _, out var _, out var _))
            {
                return ItemAdditionCheckResult.HasSameUnique;
            }
        }

        ItemAdditionCheckResult ret;
        sbyte maxStack = ItemDatabase.MaxStackCount(entity.type);

        if (maxStack > 1)
        {
            bool foundSameItem = false;
            ItemPosition targetPos = default;

            foreach (var inst in inventoryMatrix.Values)
            {
                if (inst.Entity == entity)
                {
                    foundSameItem = true;
                    targetPos = new ItemPosition(inst.XIdx, inst.YIdx);
                    break;
                }
            }

            if (foundSameItem)
            {
                int q = inventoryMatrix[targetPos].Quantity + quantity;
                if (UnlimitedStackCount || q <= maxStack)
                {
                    ret = ItemAdditionCheckResult.Success_Stack;
                }
                else
                {
                    ret = ItemAdditionCheckResult.LimitQuantity;
                }
            }
            else
            {
                if (GetEmptySlotCount(entity.type) > 0)
                {
                    if (quantity <= maxStack)
                    {
                        ret = ItemAdditionCheckResult.Success;
                    }
                    else
                    {
                        ret = ItemAdditionCheckResult.LimitQuantity;
                    }
                }
                else
                {
                    ret = ItemAdditionCheckResult.Full;
                }
            }
        }
        else
        {
            if (GetEmptySlotCount(entity.type) > 0)
            {
                if (quantity == 1)
                {
                    ret = ItemAdditionCheckResult.Success;
                }
                else
                {
                    ret = ItemAdditionCheckResult.Full;
                }
            }
            else
            {
                ret = ItemAdditionCheckResult.Full;
            }
        }

        return ret;
    }

    /// <summary>
    /// Potions may use grid or belt, so their count is grid plus belt capacity minus all entries:
    /// 24 + 2 - 10 = 16. Other types subtract only grid entries: of the same 10 entries 2 are on
    /// the belt, so 24 - 8 = 16 free grid slots.
    /// </summary>
    public int GetEmptySlotCount(EItemType type)
    {
        if (type == EItemType.Potion)
        {
            return CurrentInventoryStorage + numberOfPotionStorage -
                   inventoryMatrix.Count;
        }

        var count = 0;
        for (sbyte i = 0; i < numberOfPotionStorage; i++)
        {
            if (inventoryMatrix.TryGetValue(new ItemPosition(i, 100), out var potion)
                && potion != null)
            {
                count++;
            }
        }

        return CurrentInventoryStorage - (inventoryMatrix.Count - count);
    }

    /// <summary>
    /// Scans row by row and returns the first free grid slot, never a belt slot; (-1,-1) with false
    /// when the grid is full.
    /// </summary>
    public bool HasEmptySlot(out ItemPosition emptyPos)
    {
        for (sbyte y = 0; y < Height; y++)
        {
            for (sbyte x = 0; x < Width; x++)
            {
                if (PosToIdx(x, y) >= CurrentInventoryStorage) continue;

                if (!inventoryMatrix.TryGetValue(new ItemPosition(x, y), out _))
                {
                    emptyPos = new ItemPosition(x, y);
                    return true;
                }
            }
        }

        emptyPos = new ItemPosition(-1, -1);
        return false;
    }

    /// <summary>
    /// Returns the lowest free belt index, or -1 when every belt slot is taken.
    /// </summary>
    public bool HasEmptyPotionSlot(out sbyte potionPos)
    {
        for (sbyte x = 0; x < numberOfPotionStorage; x++)
        {
            if (!inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out _))
            {
                potionPos = x;
                return true;
            }
        }

        potionPos = -1;
        return false;
    }

    public int GetEnptyPotionStorageCount()
    {
        var count = 0;
        for (sbyte x = 0; x < numberOfPotionStorage; x++)
        {
            if (!inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out _))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Writes an entry without any checks; callers must have validated the item and cleared the
    /// slot, since adding to an occupied key throws. Charm and tablet items also get a spawned
    /// network object, but only while charm effects are enabled and y is above -100.
    /// </summary>
    [Server]
    public void SetItem(int instanceID, ItemEntity item, sbyte quantity, sbyte x, sbyte y, int rotation)
    {
        Charm_Basic c = null;
        StoneTablet tablet = null;
        if (enableCharmEffects && y > -100)
        {
            if (item.type == EItemType.Charm)
            {
                var obj = Instantiate(item.resourcePrefab);
                c = obj.GetComponent<Charm_Basic>();

                // The charm is connected to the avatar and given its instance id and position
                // before it is spawned, so it is ready when clients receive it.
                c.Connect(UnitAvatar, instanceID);
                c.xIdx = x;
                c.yIdx = y;
                // With no client connection the object is spawned without an owner; otherwise
                // Spawn(obj, gameObject) gives it to the connection that owns this inventory.
                if (connectionToClient == null)
                {
                    NetworkServer.Spawn(obj);
                }
                else
                {
                    NetworkServer.Spawn(obj, gameObject);
                }

                charms.Add(new ItemPosition(x, y), c);
            }
            else if (item.type == EItemType.StoneTablet)
            {
                var obj = Instantiate(item.resourcePrefab);
                tablet = obj.GetComponent<StoneTablet>();

                tablet.Connect(this);
                tablet.instanceID = instanceID;
                tablet.entityID = item.id;
                tablet.xIdx = x;
                tablet.yIdx = y;
                // Rotation is kept only for rotatable tablets; all others are stored at 0.
                tablet.rotation = tablet.isRotatable ? rotation : 0;
                if (connectionToClient == null)
                {
                    NetworkServer.Spawn(obj);
                }
                else
                {
                    NetworkServer.Spawn(obj, gameObject);
                }
                
                stoneTablets.Add(new ItemPosition(x, y), tablet);
            }
        }

        // The charm or tablet object is created first so the new entry can reference it.
        inventoryMatrix.Add(new ItemPosition(x, y),
            new NewItemOwnInstance(instanceID, item.id, x, y, quantity, charm: c, stoneTablet: tablet));
        if (c)
        {
            // A charm takes back what the run's mid-save kept of it (by its item's instance id).
            c.LoadItemOnServer(SaveManager.CurrentRun);
        }
    }

    [Server]
    public void ForceRemoveItem(ItemPosition pos)
    {
        ForceRemoveItem(pos.x, pos.y);
    }

    /// <summary>
    /// Removes whatever sits at (x, y): disconnects and destroys its charm or tablet object,
    /// deletes the entry and sends a removal notification. The notification is sent even when the
    /// slot was empty, so clearing loops announce every slot they touch.
    /// </summary>
    [Server]
    public void ForceRemoveItem(sbyte x, sbyte y)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        // Both maps are checked independently, so an entry with neither object is still removed
        // below.
        if (charms.TryGetValue(new ItemPosition(x, y), out Charm_Basic charm))
        {
            charms.Remove(new ItemPosition(x, y));

            charm.Disconnect();
            if (!DungeonManager.Instance)
            {
                NetworkServer.Destroy(charm.gameObject);
            }
            else
            {
                // With a DungeonManager present, destruction waits briefly on its coroutine
                // runner, so disabling or destroying this component does not stop it.
                DungeonManager.Instance.StartCoroutine(DestroyDelay(charm.gameObject));
            }
        }

        if (stoneTablets.TryGetValue(new ItemPosition(x, y), out StoneTablet tablet))
        {
            stoneTablets.Remove(new ItemPosition(x, y));

            tablet.Disconnect();
            if (!DungeonManager.Instance)
            {
                NetworkServer.Destroy(tablet.gameObject);
            }
            else
            {
                DungeonManager.Instance.StartCoroutine(DestroyDelay(tablet.gameObject));
            }
        }
        inventoryMatrix.Remove(new ItemPosition(x, y));
        NotifyRemoveItem(new ItemPosition(x, y));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a paused time scale also holds back the destroy.
    /// </summary>
    private IEnumerator DestroyDelay(GameObject obj, float time = 0.1f)
    {
        yield return new WaitForSeconds(time);
        NetworkServer.Destroy(obj);
    }

    /// <summary>
    /// Empties every store under one Permission scope and raises OnClear.
    /// </summary>
    [Server]
    public void ForceRemoveAll()
    {
        using (new Permission(this))
        {
            // Covers every storage index through IdxToPos, so positions in a partial last row are
            // reached as well.
            for (sbyte i = 0; i < CurrentInventoryStorage; i++)
            {
                var itemPos = IdxToPos(i);
                ForceRemoveItem(itemPos.x, itemPos.y);
            }

            // Always clears six belt positions, whatever the current belt size.
            for (sbyte i = 0; i < 6; i++)
            {
                ForceRemoveItem(i, 100);
            }
            // Walks backward because RemoveEngravingOnServer removes each tablet from the list
            // being walked.
            for (int i = engravings.Count - 1; i >= 0; i--)
            {
                RemoveEngravingOnServer(engravings[i]);
            }
            // Effects of these were already subtracted when the scope took permission, and with
            // the list empty the release does not add them back.
            fixedEngravingsOnServer.Clear(); 
            uniquePairArtifactConvertDataServerside.Clear();
            mysticPositions.Clear();
            subBagMatrix.Clear();
            temporaryInventory.Clear();

            OnClear?.Invoke();
        }
    }


    /// <summary>
    /// The id is drawn from a Random seeded with seed, and on clients only the seed travels to the
    /// server, so the server generates the id from the same seed.
    /// </summary>
    public void AddItemAtPositionWithGenerateInstanceID(int seed, ItemMetadata item, ItemPosition pos, int rotation = 0, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            Random random = new Random(seed);
            using (new Permission(this))
            {
                LocalAddItemAtPosition(ItemDatabase.GenerateInstanceID(random), item.entityID, item.quantity, pos, rotation, notification, isReward);
            }
        }
        else
        {
            CmdAddItemAtPositionWithGenerateInstanceID(seed, item, pos, rotation, notification, isReward);
        }
    }

    #region Commands

    [Command]
    public void CmdAddItemAtPositionWithGenerateInstanceID(int seed, ItemMetadata item, ItemPosition pos, int rotation, bool notification, bool isReward)
    {
        Random random = new Random(seed);

        using (new Permission(this))
        {
            LocalAddItemAtPosition(ItemDatabase.GenerateInstanceID(random), item.entityID, item.quantity, pos, rotation, notification, isReward);
        }
    }

    public void AddItemAtPosition(ItemMetadata item, ItemPosition pos, int rotation = 0, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                LocalAddItemAtPosition(item.instanceID, item.entityID, item.quantity, pos, rotation, notification, isReward);
            }
        }
        else
        {
            CmdAddItemAtPosition(item.instanceID, item.entityID, item.quantity, pos, rotation, notification, isReward);
        }
    }

    [Command]
    private void CmdAddItemAtPosition(int instanceID, int entityID, sbyte quantity, ItemPosition pos, int rotation, bool notification, bool isReward)
    {
        using (new Permission(this))
        {
            LocalAddItemAtPosition(instanceID, entityID, quantity, pos, rotation, notification, isReward);
        }
    }

    /// <summary>
    /// Adds one item at a requested position and returns why it did or did not. Stackable items go
    /// onto an existing stack of the same entity wherever that is, ignoring pos; only when none
    /// exists is pos used, and it must be empty. Callers must hold write permission.
    /// </summary>
    [Server]
    private ItemAdditionCheckResult LocalAddItemAtPosition(int instanceID, int entityID, sbyte quantity, ItemPosition pos, int rotation, bool notification, bool isReward)
    {
        ItemAdditionCheckResult ret = ItemAdditionCheckResult.UnknownError;
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return ItemAdditionCheckResult.PermissionDenied;
        }

        ItemEntity item = ItemDatabase.FindItemById(entityID);
        if (item == null)
        {
            Debug.LogError("AddItemAtPosition Error : 아이템 데이터베이스에 아이템이 없음" + instanceID + " " + entityID + " " + quantity + " " + pos + " " + rotation);
            return ItemAdditionCheckResult.ItemNotFound;
        }

        if (item.type == EItemType.Charm)
        {
            Charm_Basic charm = item.resourcePrefab.GetComponent<Charm_Basic>();
            // Under unique pair, a charm already held is not placed: the held copy is enchanted
            // once plus once per Enchant level of the incoming one (Enchant 2 means three enchants
            // and three records), and the result still reads Success.
            if (uniquePairCount > 0)
            {
                if (HasItem(item, out var foundX, out var foundY, out var _))
                {
                    // Reads the incoming instance's "Enchant" stat from DungeonManager, so
                    // DungeonManager.Instance must exist on this path; an unparsable value counts
                    // as 0.
                    int enchantCount = int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(instanceID, "Enchant"), out var enchant) ? enchant : 0;
                    for (int i = 0; i < enchantCount + 1; i++)
                    {
                        var originalInstance = FindItem(foundX, foundY);
                        DungeonManager.Instance.EnchantOnServer(originalInstance.InstanceID);
                        uniquePairArtifactConvertDataServerside.Add(new UniquePairArtifactConvertData(originalInstance.InstanceID, instanceID, entityID));
                    }
                    RpcUniquePairEnchanted(new ItemPosition(foundX, foundY));
                    return ItemAdditionCheckResult.Success;
                }
            }
            else
            {
                if (charm.isUniqueEffect && HasItem(item, out var foundX, out var foundY, out var _))
                {
                    Debug.LogError("AddItemAtPosition 실패 : 이미 동일한 고유효과 아이템을 가지고 있음");
                    return ItemAdditionCheckResult.HasSameUnique;
                }
            }
        }

        sbyte maxStack = ItemDatabase.MaxStackCount(item.type);

        if (maxStack > 1)
        {
            bool foundSameItem = false;
            ItemPosition targetPos = default;
            bool foundPotionStorage = false;
            
            // Potion stacks on the belt win; the grid is searched only when the belt has no match.
            if (item.type == EItemType.Potion)
            {
                for (sbyte x = 0; x < numberOfPotionStorage; x++)
                {
                    if (inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out NewItemOwnInstance currentLoot1) &&
                        currentLoot1.EntityID == entityID)
                    {
                        foundSameItem = true;
                        targetPos = new ItemPosition(x, 100);
                        foundPotionStorage = true;
                        break;
                    }
                }
            }
            
            if(!foundPotionStorage)
            {
                // This grid search does not stop at the first match, so the last matching slot in
                // column order is used: with matches at (0,0) and (2,1), the stack at (2,1) grows.
                for (sbyte x = 0; x < Width; x++)
                {
                    for (sbyte y = 0; y < Height; y++)
                    {
                        if (PosToIdx(x, y) >= CurrentInventoryStorage) continue;

                        if (inventoryMatrix.TryGetValue(new ItemPosition(x, y), out var currentLoot) && currentLoot.EntityID == entityID)
                        {
                            foundSameItem = true;
                            targetPos = new ItemPosition(x, y);
                        }
                    }
                }
            }

            if (foundSameItem)
            {
                sbyte q = (sbyte)(inventoryMatrix[targetPos].Quantity + quantity);
                if (UnlimitedStackCount || q <= maxStack)
                {
                    NewItemOwnInstance currentInstance = inventoryMatrix[targetPos];
                    // The entry is replaced with a copy carrying the new quantity, keeping the
                    // charm and tablet references so their objects are not respawned.
                    inventoryMatrix[targetPos] = new NewItemOwnInstance(currentInstance.InstanceID, currentInstance.EntityID, currentInstance.XIdx, currentInstance.YIdx, q,
                        currentInstance.Charm, currentInstance.StoneTablet);
                    if (isReward)
                    {
                        // The reward event reports the existing stack's instance id with only the
                        // quantity just added.
                        OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(currentInstance.InstanceID, currentInstance.EntityID, quantity));
                    }

                    if (notification)
                    {
                        NotifyAddItem(inventoryMatrix[targetPos]);
                    }

                    ret = ItemAdditionCheckResult.Success_Stack;
                }
                else
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }
            }
            else
            {
                // No stack to join, so the requested slot must be empty; an occupied slot reports
                // LimitQuantity.
                if (FindItem(pos) != null)
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }

                if (quantity <= maxStack)
                {
                    SetItem(instanceID, item, quantity, (sbyte)pos.x, (sbyte)pos.y, rotation);
                    if (isReward)
                    {
                        OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                    }

                    if (notification)
                    {
                        NotifyAddItem(inventoryMatrix[pos]);
                    }

                    ret = ItemAdditionCheckResult.Success;
                }
                else
                {
                    return ItemAdditionCheckResult.LimitQuantity;
                }
            }
        }
        else
        {
            if (FindItem(pos) != null)
            {
                return ItemAdditionCheckResult.LimitQuantity;
            }

            if (quantity == 1)
            {
                SetItem(instanceID, item, quantity, (sbyte)pos.x, (sbyte)pos.y, rotation);
                if (isReward)
                {
                    OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                }

                if (notification)
                {
                    NotifyAddItem(inventoryMatrix[pos]);
                }

                ret = ItemAdditionCheckResult.Success;
            }
            else
            {
                return ItemAdditionCheckResult.LimitQuantity;
            }
        }

        return ret;
    }

    /// <summary>
    /// One Random serves the whole batch, so successive items take successive ids from the seeded
    /// sequence; each item is placed like AddItem, and failures are ignored.
    /// </summary>
    public void AddItemsWithGenerateInstanceID(int seed, ItemMetadata[] items, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            Random random = new Random(seed);
            using (new Permission(this))
            {
                foreach (var item in items)
                {
                    LocalAddItem(ItemDatabase.GenerateInstanceID(random), item.entityID, item.quantity, 0, notification, isReward);
                }
            }
        }
        else
        {
            CmdAddItemsWithGenerateInstanceID(seed, items, notification, isReward);
        }
    }

    [Command]
    private void CmdAddItemsWithGenerateInstanceID(int seed, ItemMetadata[] items, bool notification, bool isReward)
    {
        Random random = new Random(seed);
        using (new Permission(this))
        {
            foreach (var item in items)
            {
                LocalAddItem(ItemDatabase.GenerateInstanceID(random), item.entityID, item.quantity, 0, notification, isReward);
            }
        }
    }

    /// <summary>
    /// All items go in under one Permission scope, so effects are rebuilt once after the batch
    /// rather than after each item.
    /// </summary>
    public void AddItems(ItemMetadataWithPosition[] items, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                foreach (var item in items)
                {
                    LocalAddItemAtPosition(item.metadata.instanceID, item.metadata.entityID, item.metadata.quantity, item.pos, 0, notification, isReward);
                }
            }
        }
        else
        {
            CmdAddItems(items, notification, isReward);
        }
    }

    public void AddItems(ItemMetadata[] items, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                foreach (var item in items)
                {
                    LocalAddItem(item.instanceID, item.entityID, item.quantity, 0, notification, isReward);
                }
            }
        }
        else
        {
            CmdAddItems(items, notification, isReward);
        }
    }

    [Command]
    private void CmdAddItems(ItemMetadataWithPosition[] items, bool notification, bool isReward)
    {
        using (new Permission(this))
        {
            foreach (var item in items)
            {
                LocalAddItemAtPosition(item.metadata.instanceID, item.metadata.entityID, item.metadata.quantity, item.pos, 0, notification, isReward);
            }
        }
    }

    [Command]
    private void CmdAddItems(ItemMetadata[] items, bool notification, bool isReward)
    {
        using (new Permission(this))
        {
            foreach (var item in items)
            {
                LocalAddItem(item.instanceID, item.entityID, item.quantity, 0, notification, isReward);
            }
        }
    }

    public void AddItem(ItemMetadata item, int rotation = 0, bool notification = true, bool isReward = false)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                LocalAddItem(item.instanceID, item.entityID, item.quantity, rotation, notification, isReward);
            }
        }
        else
        {
            CmdAddItem(item.instanceID, item.entityID, item.quantity, rotation, notification, isReward);
        }
    }

    [Command]
    private void CmdAddItem(int instanceID, int entityID, sbyte quantity, int rotation, bool notification, bool isReward)
    {
        using (new Permission(this))
        {
            LocalAddItem(instanceID, entityID, quantity, rotation, notification, isReward);
        }
    }

    /// <summary>
    /// Adds an item wherever it fits and returns whether it was placed or stacked; callers must
    /// hold write permission. Potions try belt stacks, then grid stacks, then a free belt slot,
    /// then a free grid slot; other stackables try grid stacks then a free grid slot;
    /// non-stackables need a free grid slot and a quantity of exactly 1.
    /// </summary>
    [Server]
    public bool LocalAddItem(int instanceID, int entityID, sbyte quantity, int rotation, bool notification, bool isReward)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return false;
        }

        ItemEntity item = ItemDatabase.FindItemById(entityID);
        if (item == null)
        {
            Debug.LogError($"AddItem 실패 : item == Null [EntityID {entityID}]");
            return false;
        }

        // Unique and connected-item rules are checked only while charm effects are enabled.
        if (item.type == EItemType.Charm && enableCharmEffects)
        {
            Charm_Basic charm = item.resourcePrefab.GetComponent<Charm_Basic>();
            if (charm && charm.TryGetComponent(out Charm_Basic charmBasic))
            {
                // Holding any of the charm's connected unique items blocks the add entirely.
                if (charmBasic && charmBasic.connectedUniqueItems.Count > 0)
                {
                    foreach (ItemEntity connectedItem in charmBasic.connectedUniqueItems)
                    {
                        if (HasItem(connectedItem, out sbyte x, out sbyte y, out sbyte _))
                        {
                            Debug.LogError("AddItem 실패 : 연관 아이템을 가지고 있음");
                            return false;
                        }
                    }
                }
            }

            // Same enchant conversion as LocalAddItemAtPosition, but here it returns false even
            // though the item was absorbed, so a false result does not always mean nothing
            // happened.
            if (uniquePairCount > 0)
            {
                if (HasItem(item, out var foundX, out var foundY, out var _))
                {
                    int enchantCount = int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(instanceID, "Enchant"), out var enchant) ? enchant : 0;
                    for (int i = 0; i < enchantCount + 1; i++)
                    {
                        var originalInstance = FindItem(foundX, foundY);
                        DungeonManager.Instance.EnchantOnServer(originalInstance.InstanceID);
                        uniquePairArtifactConvertDataServerside.Add(new UniquePairArtifactConvertData(originalInstance.InstanceID, instanceID, entityID));
                    }
                    RpcUniquePairEnchanted(new ItemPosition(foundX, foundY));
                    return false;
                }
            }
            else
            {
                if (charm.isUniqueEffect && HasItem(item, out var foundX, out var foundY, out var _))
                {
                    Debug.LogError("AddItem 실패 : 이미 동일한 고유효과 아이템을 가지고 있음");
                    return false;
                }
            }
        }

        sbyte maxStack = ItemDatabase.MaxStackCount(item.type);

        if (maxStack > 1)
        {
            bool foundSameItem = false;
            ItemPosition targetPos = default;
            bool foundPotionStorage = false;
            
            if (item.type == EItemType.Potion)
            {
                for (sbyte x = 0; x < numberOfPotionStorage; x++)
                {
                    if (inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out NewItemOwnInstance currentLoot1) &&
                        currentLoot1.EntityID == entityID)
                    {
                        foundSameItem = true;
                        targetPos = new ItemPosition(x, 100);
                        foundPotionStorage = true;
                        break;
                    }
                }
            }
            
            if(!foundPotionStorage)
            {
                for (sbyte x = 0; x < Width; x++)
                {
                    for (sbyte y = 0; y < Height; y++)
                    {
                        if (PosToIdx(x, y) >= CurrentInventoryStorage) continue;

                        if (inventoryMatrix.TryGetValue(new ItemPosition(x, y), out var currentLoot) && currentLoot.EntityID == entityID)
                        {
                            foundSameItem = true;
                            targetPos = new ItemPosition(x, y);
                        }
                    }
                }
            }

            if (foundSameItem)
            {
                sbyte q = (sbyte)(inventoryMatrix[targetPos].Quantity + quantity);
                if (UnlimitedStackCount || q <= maxStack)
                {
                    Debug.Log($"{targetPos}");

                    NewItemOwnInstance currentInstance = inventoryMatrix[targetPos];
                    inventoryMatrix[targetPos] = new NewItemOwnInstance(currentInstance.InstanceID, currentInstance.EntityID, currentInstance.XIdx, currentInstance.YIdx, q,
                        currentInstance.Charm, currentInstance.StoneTablet);
                    if (isReward)
                    {
                        // Unlike the positional add, the reward event here carries the incoming
                        // instance id even though the item merged into an older stack.
                        OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                    }

                    if (notification)
                    {
                        NotifyAddItem(inventoryMatrix[targetPos]);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                bool success = false;
                // A new potion stack fills the first free belt slot before any grid slot, and this
                // path does not compare the quantity with the stack limit.
                if (item.type == EItemType.Potion)
                {
                    for (sbyte x = 0; x < numberOfPotionStorage; x++)
                    {
                        if (!inventoryMatrix.TryGetValue(new ItemPosition(x, 100), out var currentLoot1))
                        {
                            SetItem(instanceID, item, quantity, (sbyte)x, (sbyte)(100), rotation);
                            if (isReward)
                            {
                                OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                            }
                            success = true;
                            if (notification)
                            {
                                NotifyAddItem(inventoryMatrix[new ItemPosition(x, 100)]);
                            }
                            break;
                        }
                    }
                }

                // Grid placement uses the first free slot in row order from HasEmptySlot.
                if (!success)
                {
                    if (HasEmptySlot(out var pos))
                    {
                        if (quantity <= maxStack)
                        {
                            SetItem(instanceID, item, quantity, (sbyte)pos.x, (sbyte)pos.y, rotation);
                            if (isReward)
                            {
                                OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                            }

                            if (notification)
                            {
                                NotifyAddItem(inventoryMatrix[pos]);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            if (HasEmptySlot(out var pos))
            {
                if (quantity == 1)
                {
                    SetItem(instanceID, item, quantity, (sbyte)pos.x, (sbyte)pos.y, rotation);
                    if (isReward)
                    {
                        OnItemRewardAcquiredServerside?.Invoke(new ItemMetadata(instanceID, entityID, quantity));
                    }

                    if (notification)
                    {
                        NotifyAddItem(inventoryMatrix[pos]);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    [ClientRpc]
    private void RpcUniquePairEnchanted(ItemPosition pos)
    {
        OnUniquePairEnchantedClientside?.Invoke(pos);
    }

    /// <summary>
    /// Moves part or all of a grid stack into temporary storage after refusing items marked
    /// cannotThrow, a player inside a multi zone, and instance ids already waiting there. A
    /// quantity of 0 means the whole stack and larger requests are clamped to the stack size.
    /// </summary>
    [Command]
    public void CmdMoveToTempStorage(sbyte x, sbyte y, sbyte quantity)
    {
        var tileInstance = FindItem(new ItemPosition(x, y));

        if (tileInstance == null)
        {
            Debug.LogError($"아이템 없음 : {x},{y}");
            return;
        }

        ItemEntity itemEntity = tileInstance.Entity;
        if (!itemEntity || itemEntity.cannotThrow)
        {
            RpcCannotThrowItem(CannotThrowItemReason.CannotThrow);
            return;
        }
        
        PlayerAvatar user  = UnitAvatar as PlayerAvatar;
        if (user != null && DungeonManager.Instance.IsInMultiZone(user))
        {
            RpcCannotThrowItem(CannotThrowItemReason.MultiZone);
            return;
        }

        bool alreadyExist = false;
        foreach (ItemMetadata metadata in temporaryInventory)
        {
            if (metadata.instanceID == tileInstance.InstanceID)
            {
                Debug.LogError($"임시 스토리지 중복 불허용 : {metadata.instanceID}");
                alreadyExist = true;
                break;
            }
        }

        if (alreadyExist) return;

        // Clamping lets a request for 9 from a stack of 5 move exactly 5.
        if (quantity > tileInstance.Quantity)
        {
            quantity = tileInstance.Quantity;
        }

        using (Permission permission = new Permission(this))
        {
            // A full-size request goes through LocalDecreaseItemQuantity, which also removes the
            // entry once the quantity reaches 0.
            if (quantity == 0)
            {
                ForceRemoveItem(x, y);
            }
            else
            {
                LocalDecreaseItemQuantity(x, y, quantity);
            }

            // tileInstance still holds the pre-change quantity, because the matrix replaces
            // entries instead of editing them. Moving everything keeps the original instance id; a
            // split of 2 from 5 leaves 3 in the grid under the old id.
            if (quantity == 0)
            {
                temporaryInventory.Add(new ItemMetadata(tileInstance.InstanceID, tileInstance.EntityID, tileInstance.Quantity));
            }
            else if (quantity == tileInstance.Quantity)
            {
                temporaryInventory.Add(new ItemMetadata(tileInstance.InstanceID, tileInstance.EntityID, quantity));
            }
            else
            {
                // An unseeded Random gives the split-off part a fresh id that cannot be reproduced
                // from a seed.
                Random random = new Random();
                int newInstanceID = ItemDatabase.GenerateInstanceID(random);
                temporaryInventory.Add(new ItemMetadata(newInstanceID, tileInstance.EntityID, quantity));
            }
        }
    }

    [ClientRpc]
    private void RpcCannotThrowItem(CannotThrowItemReason reason)
    {
        CannotThrowItemEventClientsidce?.Invoke(reason);
    }

    public enum CannotThrowItemReason
    {
        MultiZone,
        CannotThrow
    }

    /// <summary>
    /// Finds the waiting item by instance id (entityID -1 marks not found), allows the belt row
    /// only for potions, and takes it out of temporary storage only when the add succeeded or
    /// stacked.
    /// </summary>
    [Command]
    public void CmdTempStorageToInventory(int instanceId, sbyte inventoryX, sbyte inventoryY, int rotation)
    {
        ItemMetadata item = new ItemMetadata(0, -1, -1);
        foreach (ItemMetadata temporaryItem in this.temporaryInventory)
        {
            if (instanceId == temporaryItem.instanceID)
            {
                item = temporaryItem;
                break;
            }
        }

        if (item.entityID == -1) return;

        ItemEntity actualItem = ItemDatabase.FindItemById(item.entityID);
        if (inventoryY >= 100 && actualItem.type != EItemType.Potion)
            return;

        using (new Permission(this))
        {
            // notification is true here, so clients get the add event for the item coming back.
            ItemAdditionCheckResult result = LocalAddItemAtPosition(item.instanceID, item.entityID, item.quantity, new ItemPosition(inventoryX, inventoryY), rotation, true, false);
            if (result != ItemAdditionCheckResult.Success && result != ItemAdditionCheckResult.Success_Stack)
                return;
        }

        for (int i = temporaryInventory.Count - 1; i >= 0; i--)
        {
            if (temporaryInventory[i].instanceID == instanceId)
            {
                temporaryInventory.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Drops every waiting item into the world near position and empties temporary storage,
    /// including items that spawn nothing.
    /// </summary>
    [Command]
    public void CmdThrowAllTempStorage(Vector3 position)
    {
        // 이미 버린 아이템 중복 처리 방지
        List<int> alreadyThrown = new List<int>();

        foreach (ItemMetadata item in temporaryInventory)
        {
            if (alreadyThrown.Contains(item.instanceID))
            {
                Debug.LogError($"이미 버린 아이템 : {item.instanceID}");
                continue;
            }


            GameObject parent = null;
            // A "Bound" stat parsed as a player index finds that player's spawner; the loot is
            // then spawned owned by it and flagged as bound.
            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(item.instanceID, "Bound"), out var playerIdx))
            {
                foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                {
                    if (spawner.currentPlayerIdx == playerIdx)
                    {
                        parent = spawner.gameObject;
                        break;
                    }
                }
            }

            ItemEntity targetEntity = ItemDatabase.FindItemById(item.entityID);
            // Items marked isDestroyedOnDiscard spawn no loot but still leave storage with the
            // final Clear.
            if (!targetEntity.isDestroyedOnDiscard)
            {
                // Each loot object lands at a random point within a unit radius of position so
                // they do not stack on one spot.
                GameObject obj = Instantiate(Resources.Load<GameObject>("LootableItem"),
                    (Vector2)position + UnityEngine.Random.insideUnitCircle, Quaternion.identity);
                Item loot = obj.GetComponent<Item>();
                loot.Initialize(item.instanceID, item.entityID, item.quantity);
                loot.isBound = parent != null;
                if (!parent)
                {
                    NetworkServer.Spawn(obj);
                }
                else
                {
                    NetworkServer.Spawn(obj, parent);
                }
                alreadyThrown.Add(item.instanceID);
            }
        }

        temporaryInventory.Clear();
    }

    #endregion

    #region Actions

    public void ThrowItem(sbyte x, sbyte y, Vector3 position)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                LocalThrowItem(x, y, position);
            }
        }
        else
        {
            CmdThrowItem(x, y, position);
        }
    }

    [Command]
    private void CmdThrowItem(sbyte x, sbyte y, Vector3 position)
    {
        using (new Permission(this))
        {
            LocalThrowItem(x, y, position);
        }
    }

    /// <summary>
    /// Takes the item at (x, y) out of the inventory and spawns it as loot at position unless it is
    /// destroyed on discard. The entry is read before ForceRemoveItem because removal deletes it;
    /// an empty slot still gets a removal notification and spawns nothing.
    /// </summary>
    [Server]
    private void LocalThrowItem(sbyte x, sbyte y, Vector3 position)
    {
        var itemInstance = FindItem(new ItemPosition(x, y));
        ForceRemoveItem(x, y);

        if (itemInstance != null)
        {
            GameObject parent = null;
            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemInstance.InstanceID, "Bound"), out var playerIdx))
            {
                foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                {
                    if (spawner.currentPlayerIdx == playerIdx)
                    {
                        parent = spawner.gameObject;
                        break;
                    }
                }
            }
            
            if(!itemInstance.Entity.isDestroyedOnDiscard)
            {
                GameObject obj = Instantiate(Resources.Load<GameObject>("LootableItem"),
                    position, Quaternion.identity);
                Item loot = obj.GetComponent<Item>();
                loot.Initialize(itemInstance.InstanceID, itemInstance.EntityID, itemInstance.Quantity);
                loot.isBound = parent != null;
                if (!parent)
                {
                    NetworkServer.Spawn(obj);
                }
                else
                {
                    NetworkServer.Spawn(obj, parent);
                }
            }

        }
    }

    /// <summary>
    /// Enchanting inside a Permission scope matters: the release adds each charm's "Enchant" stat
    /// into levelMatrix, so the new enchant shows up in the grid values right after.
    /// </summary>
    public void Enchant(ItemPosition pos)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                LocalEnchant(pos);
            }
        }
        else
        {
            CmdEnchant(pos);
        }
    }

    [Command]
    private void CmdEnchant(ItemPosition pos)
    {
        using (new Permission(this))
        {
            LocalEnchant(pos);
        }
    }

    [Server]
    private void LocalEnchant(ItemPosition pos)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        var itemInstance = FindItem(pos);
        if (itemInstance != null)
        {
            DungeonManager.Instance.EnchantOnServer(itemInstance.InstanceID);
        }
    }

    #endregion

    #region More Actions

    /// <summary>
    /// Purely local, with no network traffic: raises OnItemUpdatedForClient with the current entry
    /// or null.
    /// </summary>
    public void UpdatePing(ItemPosition pos)
    {
        if (inventoryMatrix.TryGetValue(pos, out var item))
        {
            OnItemUpdatedForClient?.Invoke(item, pos);
        }
        else
        {
            OnItemUpdatedForClient?.Invoke(null, pos);
        }
    }

    public void DecreaseItemQuantity(sbyte x, sbyte y, sbyte q)
    {
        if (isServer)
        {
            using (new Permission(this))
            {
                LocalDecreaseItemQuantity(x, y, q);
            }
        }
        else
        {
            CmdDecreaseItemQuantity(x, y, q);
        }
    }

    [Command]
    private void CmdDecreaseItemQuantity(sbyte x, sbyte y, sbyte q)
    {
        using (new Permission(this))
        {
            LocalDecreaseItemQuantity(x, y, q);
        }
    }

    /// <summary>
    /// Subtracts q and removes the item once nothing remains: 3 minus 5 goes to -2, so the slot is
    /// cleared through ForceRemoveItem and its charm object is destroyed.
    /// </summary>
    [Server]
    private void LocalDecreaseItemQuantity(sbyte x, sbyte y, sbyte q)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        var pos = new ItemPosition(x, y);
        if (inventoryMatrix.ContainsKey(pos)
            && inventoryMatrix[pos] != null)
        {
            sbyte newQ = (sbyte)(inventoryMatrix[pos].Quantity - q);
            if (newQ <= 0)
            {
                ForceRemoveItem(x, y);
            }
            else
            {
                // Replaced with a new instance so the quantity change is sent to clients.
                NewItemOwnInstance currentInstance = inventoryMatrix[pos];
                inventoryMatrix[pos] = new NewItemOwnInstance(currentInstance.InstanceID, currentInstance.EntityID, currentInstance.XIdx, currentInstance.YIdx, newQ,
                    currentInstance.Charm, currentInstance.StoneTablet);
            }
        }
        else
        {
            Debug.LogError($"{name} 인벤토리 위치 {x}, {y}에 아이템이 없음");
        }
    }

    /// <summary>
    /// No scope is opened here because LocalSwap opens its own.
    /// </summary>
    public void Swap(sbyte xLeft, sbyte yLeft, sbyte xRight, sbyte yRight)
    {
        if (isServer)
        {
            LocalSwap(xLeft, yLeft, xRight, yRight);
        }
        else
        {
            CmdSwap(xLeft, yLeft, xRight, yRight);
        }
    }

    [Command]
    public void CmdSwap(sbyte xLeft, sbyte yLeft, sbyte xRight, sbyte yRight)
    {
        LocalSwap(xLeft, yLeft, xRight, yRight);
    }

    /// <summary>
    /// Exchanges the contents of two positions, moving inventory entries, charm objects and tablet
    /// objects together; an empty side makes it a move. The using declaration holds permission for
    /// the whole method, so even a refused swap releases it and rebuilds effects.
    /// </summary>
    [Server]
    public void LocalSwap(sbyte xLeft, sbyte yLeft, sbyte xRight, sbyte yRight)
    {
        using Permission permission = new Permission(this);
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        ItemPosition pos1 = new ItemPosition(xLeft, yLeft);
        ItemPosition pos2 = new ItemPosition(xRight, yRight);

        NewItemOwnInstance instance1 = inventoryMatrix.GetValueOrDefault(pos1);
        NewItemOwnInstance instance2 = inventoryMatrix.GetValueOrDefault(pos2);

        // Only potions may land in the belt row, checked in both directions; (0,0) holding a charm
        // cannot swap with (1,100).
        if (instance1 != null && instance1.Entity.type != EItemType.Potion && yRight >= 100)
        {
            Debug.LogError("포션 스토리지에 담을 수 없는 아이템임");
            return;
        }

        if (instance2 != null && instance2.Entity.type != EItemType.Potion && yLeft >= 100)
        {
            Debug.LogError("포션 스토리지에 담을 수 없는 아이템임");
            return;
        }

        // Entries are rebuilt with their new coordinates; moving charm A from (0,0) to an empty
        // (1,0) stores A at (1,0) and removes (0,0).
        if (instance2 != null)
        {
            inventoryMatrix[pos1] = new NewItemOwnInstance(instance2.InstanceID, instance2.EntityID, xLeft, yLeft, instance2.Quantity,
                instance2.Charm, instance2.StoneTablet);
        }
        else
        {
            inventoryMatrix.Remove(pos1);
        }

        if (instance1 != null)
        {
            inventoryMatrix[pos2] = new NewItemOwnInstance(instance1.InstanceID, instance1.EntityID, xRight, yRight, instance1.Quantity,
                instance1.Charm, instance1.StoneTablet);
        }
        else
        {
            inventoryMatrix.Remove(pos2);
        }

        // The charm objects' own xIdx/yIdx are updated too, because GetPermission and
        // ReleasePermission build each charm's level position from them.
        Charm_Basic charm1 = charms.GetValueOrDefault(pos1);
        Charm_Basic charm2 = charms.GetValueOrDefault(pos2);

        if (charm2 != null)
        {
            charms[pos1] = charm2;
            charm2.xIdx = xLeft;
            charm2.yIdx = yLeft;
        }
        else
        {
            charms.Remove(pos1);
        }

        if (charm1 != null)
        {
            charms[pos2] = charm1;
            charm1.xIdx = xRight;
            charm1.yIdx = yRight;
        }
        else
        {
            charms.Remove(pos2);
        }

        StoneTablet tablet1 = stoneTablets.GetValueOrDefault(pos1);
        StoneTablet tablet2 = stoneTablets.GetValueOrDefault(pos2);

        if (tablet2 != null)
        {
            stoneTablets[pos1] = tablet2;
            tablet2.xIdx = xLeft;
            tablet2.yIdx = yLeft;
        }
        else
        {
            stoneTablets.Remove(pos1);
        }

        if (tablet1 != null)
        {
            stoneTablets[pos2] = tablet1;
            tablet1.xIdx = xRight;
            tablet1.yIdx = yRight;
        }
        else
        {
            stoneTablets.Remove(pos2);
        }
    }

    /// <summary>
    /// Server listeners are told first, then every client through the RPC.
    /// </summary>
    [Server]
    private void NotifyAddItem(NewItemOwnInstance item)
    {
        OnItemAddedForServer?.Invoke(item);
        RpcNotifyAddItem(item);
    }

    [ClientRpc]
    private void RpcNotifyAddItem(NewItemOwnInstance item)
    {
        OnItemAddedForClient?.Invoke(item);
    }

    [Server]
    private void NotifyRemoveItem(ItemPosition pos)
    {
        OnItemRemovedForServer?.Invoke(pos);
        RpcNotifyRemoveItem(pos);
    }

    [ClientRpc]
    private void RpcNotifyRemoveItem(ItemPosition pos)
    {
        OnItemRemovedForClient?.Invoke(pos);
    }

    /// <summary>
    /// Keyed by the charm's entity, not its instance, so a second charm of the same entity is
    /// refused while the first stays registered.
    /// </summary>
    public bool RegisterUniqueEffect(Charm_Basic charmInstance)
    {
        if (currentAppliedUniqueEffects.ContainsKey(charmInstance.Item.Entity))
        {
            return false;
        }
        currentAppliedUniqueEffects[charmInstance.Item.Entity] = charmInstance;
        return true;
    }
    
    public void RemoveUniqueEffect(Charm_Basic charmInstance)
    {
        currentAppliedUniqueEffects.Remove(charmInstance.Item.Entity);
    }

    public bool TryGetUniqueEffect(ItemEntity query, out Charm_Basic charmInstance)
    {
        if (currentAppliedUniqueEffects.ContainsKey(query))
        {
            charmInstance = currentAppliedUniqueEffects[query];
            return true;
        }

        charmInstance = null;
        return false;
    }

    /// <summary>
    /// Starts a write by removing every derived value from the matrices in roughly the reverse of
    /// the order ReleasePermission applies them: level multipliers, tablet and engraving effects,
    /// charm enchants and caps, fixed engravings, and finally set effects. Works only on the
    /// server, and only logs an error when permission is already held.
    /// </summary>
    private void GetPermission()
    {
        if (!isServer)
        {
            Debug.LogError("서버에서만 권한 획득 가능");
            return;
        }

        if (writePermission)
        {
            Debug.LogError("이미 권한이 있음");
        }
        else
        {
            writePermission = true;

            // Divides out each remembered multiplier: a level of 6 multiplied by 2 goes back to 3;
            // a zero multiplier or a missing level only logs.
            foreach (var kv in multipliedLevel)
            {
                if (levelMatrix.TryGetValue(kv.Key, out var level))
                {
                    if (kv.Value != 0)
                    {
                        levelMatrix[kv.Key] = level / kv.Value;
                    }
                    else
                    {
                        Debug.LogError($"Multiplied Level Is Zero {kv.Key}");
                    }
                }
                else
                {
                    Debug.LogError($"Multiply Level Not Found {kv.Key}");
                }
            }

            multipliedLevel.Clear();

            // Tablet and engraving effects come off before the enchant subtraction, leaving
            // enchants and fixed engravings to be removed from the remaining values.
            foreach (var engraving in engravings)
            {
                engraving.RemoveEffect();
            }
            foreach(var stoneTablet in stoneTablets.Values) {
                stoneTablet.RemoveEffect();
            }

            foreach (var charmEffect in charms.Values)
            {
                ItemPosition pos = new ItemPosition(charmEffect.xIdx, charmEffect.yIdx);

                // 인챈트 값은 그리드 가치 통계에서 제외
                string enchantStr = DungeonManager.Instance.GetGlobalItemStatValue(charmEffect.Item.InstanceID, "Enchant");
                int enchant;
                // The enchant is subtracted only when the slot has a level entry and the stat
                // parses; ReleasePermission always writes levelMatrix for each charm slot, so an
                // entry is normally present.
                if (levelMatrix.ContainsKey(pos) && int.TryParse(enchantStr, out enchant))
                {
                    levelMatrix[pos] -= enchant;
                }

                maxLevelMatrix[pos] = -1; // 최대 레벨 제한은 다시 계산
            }

            // Fixed engraving amounts are subtracted key by key; a key missing from a matrix only
            // logs, it is not created.
            foreach (var fixedEngravingData in fixedEngravingsOnServer)
            {
                foreach (var kv in fixedEngravingData.fixedLevel)
                {
                    if (levelMatrix.TryGetValue(kv.Key, out var level))
                    {
                        levelMatrix[kv.Key] = level - kv.Value;
                    }
                    else
                    {
                        Debug.LogError($"Fixed Engraving Level Not Found {kv.Key}");
                    }
                }
                foreach (var kv in fixedEngravingData.fixedIgnoreCriteria)
                {
                    if (ignoreCriteriaMatrix.TryGetValue(kv.Key, out var ignoreCriteria))
                    {
                        ignoreCriteriaMatrix[kv.Key] = ignoreCriteria - kv.Value;
                    }
                    else
                    {
                        Debug.LogError($"Fixed Engraving Ignore Criteria Not Found {kv.Key}");
                    }
                }
                foreach (var kv in fixedEngravingData.fixedDisable)
                {
                    if (disableMatrix.TryGetValue(kv.Key, out var disable))
                    {
                        disableMatrix[kv.Key] = disable - kv.Value;
                    }
                    else
                    {
                        Debug.LogError($"Fixed Engraving Disable Not Found {kv.Key}");
                    }
                }
                foreach (var kv in fixedEngravingData.fixedMultiplyLevel)
                {
                    if (multiplyLevelMatrix.TryGetValue(kv.Key, out var multiplyLevel))
                    {
                        multiplyLevelMatrix[kv.Key] = multiplyLevel - kv.Value;
                    }
                    else
                    {
                        Debug.LogError($"Fixed Engraving Multiply Level Not Found {kv.Key}");
                    }
                }
            }
            
            // Clears the set counts here, so SearchSetEffectInInventory can Add them again on
            // release without duplicate keys.
            DisableCurrentSetEffect();
        }
    }

    /// <summary>
    /// Ends a write and rebuilds derived values: enchants and caps per charm, pre-refresh hooks,
    /// set effect counts, fixed engravings, tablet then engraving effects, level multipliers and
    /// finally charm refreshes. The event and RPC fire whenever permission was held, even with
    /// charm effects disabled.
    /// </summary>
    private void ReleasePermission()
    {
        if (!writePermission)
        {
            return;
        }

        writePermission = false;
        
        if (enableCharmEffects)
        {
            foreach (var charmEffect in charms.Values)
            {
                ItemPosition pos = new ItemPosition(charmEffect.xIdx, charmEffect.yIdx);
                
                // 인챈트 값은 그리드 가치 통계에 포함
                string enchantStr = DungeonManager.Instance.GetGlobalItemStatValue(charmEffect.Item.InstanceID, "Enchant");
                // Level plus the parsed "Enchant" stat: level 2 with Enchant "3" becomes 5, and an
                // unparsable value leaves the level as it was.
                int level = 0;
                if (levelMatrix.ContainsKey(pos))
                {
                    level = levelMatrix[pos];
                }
                if(int.TryParse(enchantStr, out var enchant))
                {
                    level += enchant;
                }
                
                levelMatrix[pos] = level;

                maxLevelMatrix[pos] = charmEffect.maxLevel; // 최대 레벨 적용
            }

            // 각인에 의해 수정되지 않은 값으로 계산되도록 각인 채굴
            try
            {
                // The try covers the whole loop, so one charm throwing stops the remaining calls
                // in this loop while later steps still run.
                foreach (var charmEffect in charms.Values)
                {
                    charmEffect.OnPreSetEffectRefreshed();
                }
            }
            catch(Exception e)
            {
                Debug.LogError($"Error in OnPreSetEffectRefreshed: {e}");
            }
            
            // Set effects are counted before fixed engravings and tablet effects are added back.
            SearchSetEffectInInventory();

            // Unlike the subtraction side, a key missing from a matrix is created here with the
            // engraving's value.
            foreach (var fixedEngravingData in fixedEngravingsOnServer)
            {
                foreach (var kv in fixedEngravingData.fixedLevel)
                {
                    if (levelMatrix.TryGetValue(kv.Key, out var level))
                    {
                        levelMatrix[kv.Key] = level + kv.Value;
                    }
                    else
                    {
                        levelMatrix[kv.Key] = kv.Value;
                    }
                }
                foreach (var kv in fixedEngravingData.fixedIgnoreCriteria)
                {
                    if (ignoreCriteriaMatrix.TryGetValue(kv.Key, out var ignoreCriteria))
                    {
                        ignoreCriteriaMatrix[kv.Key] = ignoreCriteria + kv.Value;
                    }
                    else
                    {
                        ignoreCriteriaMatrix[kv.Key] = kv.Value;
                    }
                }
                foreach (var kv in fixedEngravingData.fixedDisable)
                {
                    if (disableMatrix.TryGetValue(kv.Key, out var disable))
                    {
                        disableMatrix[kv.Key] = disable + kv.Value;
                    }
                    else
                    {
                        disableMatrix[kv.Key] = kv.Value;
                    }
                }
                foreach (var kv in fixedEngravingData.fixedMultiplyLevel)
                {
                    if (multiplyLevelMatrix.TryGetValue(kv.Key, out var multiplyLevel))
                    {
                        multiplyLevelMatrix[kv.Key] = multiplyLevel + kv.Value;
                    }
                    else
                    {
                        multiplyLevelMatrix[kv.Key] = kv.Value;
                    }
                }
            }

            // Inventory tablets apply their effects before engraved ones, and both run before the
            // multipliers below.
            foreach (var tablet in stoneTablets.Values)
            {
                tablet.ApplyEffect();
            }
            

            foreach (var tablet in engravings)
            {
                tablet.ApplyEffect();
            }

            // Multipliers run last, so they scale every earlier addition; a level of 3 with
            // multiplier 2 becomes 6 and 2 is remembered for GetPermission. A zero multiplier or a
            // slot with no level is skipped and not remembered.
            foreach (var kv in multiplyLevelMatrix)
            {
                if (levelMatrix.TryGetValue(kv.Key, out var level))
                {
                    if (kv.Value != 0)
                    {
                        multipliedLevel[kv.Key] = (int)kv.Value;
                        levelMatrix[kv.Key] = level * kv.Value;
                    }
                }
            }

            // Every charm is refreshed before any OnCharmEffectRefreshed call, so each of those
            // calls sees all charms already refreshed.
            foreach (var charmEffect in charms.Values)
            {
                charmEffect.RefreshCharm();
            }
            
            foreach (var charmEffect in charms.Values)
            {
                charmEffect.OnCharmEffectRefreshed();
            }
        }

        OnCharmEffectRefreshedForServer?.Invoke();
        RpcReleasePermission();
    }

    [ClientRpc]
    private void RpcReleasePermission()
    {
        OnCharmEffectRefreshedForClient?.Invoke();
    }

    #endregion

    /*** MISC ***/
    #region Misc Actions

    public void DoClickAction(ItemPosition pos)
    {
        // Runs the click on the server; clients send it through CmdDoClickAction.
        if (isServer)
        {
            LocalDoClickAction(pos);
        }
        else
        {
            CmdDoClickAction(pos);
        }
    }

    [Command]
    private void CmdDoClickAction(ItemPosition pos)
    {
        LocalDoClickAction(pos);
    }

    /// <summary>
    /// Empty positions are ignored; the Permission scope around the item's action makes its result
    /// rebuild effects on release.
    /// </summary>
    [Server]
    private void LocalDoClickAction(ItemPosition pos)
    {
        NewItemOwnInstance instance = FindItem(pos);
        if (instance == null)
        {
            return;
        }
        
        using (new Permission(this)) // 인벤토리 쓰기 권한
        {
            instance.DoClickAction();
        }
    }
    #endregion

    /*** Global Items ***/
    #region Global Items
    [Server]
    public void GlobalEnable()
    {
        // A counter, not a flag: each GlobalDisable must be matched by a GlobalEnable to return it
        // to its starting value of 1. Charms are refreshed inside the scope and again when the
        // scope releases.
        using (new Permission(this))
        {
            globalActiveValue++;
            foreach (var charm in charms.Values)
                charm.RefreshCharm();
        }
    }

    [Server]
    public void GlobalDisable()
    {
        using (new Permission(this))
        {
            globalActiveValue--;
            foreach (var charm in charms.Values)
                charm.RefreshCharm();
        }
    }

    #endregion

    /*** Engravings ***/
    #region Engravings

    [Server]
    public void ServerCreateFixedEngravingFromExternalItem(bool requirePermission, bool createdByExternalSystem, int entityID, int instanceID, int rotation, sbyte x, sbyte y)
    {
        // Builds a fixed engraving from the tablet prefab's queries placed at (x, y) with rotation
        // on the current grid size, and keeps it so the permission cycle subtracts and re-adds its
        // values. requirePermission false lets a caller skip the write-permission check.
        if (requirePermission && !writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        var item = ItemDatabase.FindItemById(entityID);
        if (item.type == EItemType.StoneTablet)
        {
            if (item.resourcePrefab.TryGetComponent(out StoneTablet tablet))
            {
                FixedEngraving fixedEngravingAddition = new FixedEngraving(entityID, instanceID, createdByExternalSystem);
                fixedEngravingAddition.ApplyEffect(this, tablet.conditionQuery, tablet.query, Width, Height, CurrentInventoryStorage,
                    x, y, rotation);
                fixedEngravingsOnServer.Add(fixedEngravingAddition);
            }
        }
    }

    [Command]
    public void CmdCreateFixedEngravingFromExternalItem(int entityID, int instanceID, int rotation, sbyte x, sbyte y)
    {
        using (new Permission(this))
        {
            ServerCreateFixedEngravingFromExternalItem(true, false, entityID, instanceID, rotation, x, y);
        }
    }

    /// <summary>
    /// The tablet's ids, rotation and position are read before ForceRemoveItem, which disconnects
    /// the tablet and destroys its object.
    /// </summary>
    [Command]
    public void CmdCreateFixedEngravingFromInventory(StoneTablet tablet)
    {
        if (tablet)
        {
            using (new Permission(this))
            {
                var item = ItemDatabase.FindItemById(tablet.entityID);
                var entityID = tablet.entityID;
                var instanceID = tablet.instanceID;
                var rotation = tablet.rotation;
                var x = tablet.xIdx;
                var y = tablet.yIdx;

                ForceRemoveItem(x, y);
                if (item.type == EItemType.StoneTablet)
                {
                    if (item.resourcePrefab.TryGetComponent(out StoneTablet t))
                    {
                        Debug.Log("Fixed Engraving From Inventory");
                        FixedEngraving fixedEngravingAddition = new FixedEngraving(entityID, instanceID, false);
                        fixedEngravingAddition.ApplyEffect(this, t.conditionQuery, t.query, Width, Height, CurrentInventoryStorage, x, y, rotation);
                        fixedEngravingsOnServer.Add(fixedEngravingAddition);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds a fixed engraving from a given list of effect data instead of evaluating the grid.
    /// </summary>
    [Server]
    public void LoadFixedEngravingOnServer(int entityID, int instanceID, List<StoneTablet.AdditionEffectData> effects)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }
        FixedEngraving fixedEngravingAddition = new FixedEngraving(entityID, instanceID, false);
        fixedEngravingAddition.LoadEffect(effects);
        fixedEngravingsOnServer.Add(fixedEngravingAddition);
    }
    
    /// <summary>
    /// Walks backward so removal does not skip entries, and removes every fixed engraving carrying
    /// that instance id, undoing each one's effect first.
    /// </summary>
    [Server]
    public void RemoveFixedEngravingOnServer(int instanceID)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        for (int i = fixedEngravingsOnServer.Count - 1; i >= 0; i--)
        {
            if (fixedEngravingsOnServer[i].instanceID == instanceID)
            {
                fixedEngravingsOnServer[i].RemoveEffect();
                fixedEngravingsOnServer.RemoveAt(i);
            }
        }
    }

    [Command]
    public void CmdCreateEngraving(int entityID, int instanceID, int rotation, sbyte x, sbyte y)
    {
        using (new Permission(this))
        {
            AddEngravingOnServer(entityID, instanceID, rotation, x, y);
        }
    }

    /// <summary>
    /// Takes a tablet out of the grid and respawns it as an engraving with the same ids, rotation
    /// and position; its fields are read before ForceRemoveItem destroys the grid object.
    /// </summary>
    [Command]
    public void CmdCreateEngraving(StoneTablet tablet)
    {
        if (tablet)
        {
            using (new Permission(this))
            {
                var item = ItemDatabase.FindItemById(tablet.entityID);
                var entityID = tablet.entityID;
                var instanceID = tablet.instanceID;
                var rotation = tablet.rotation;
                var x = tablet.xIdx;
                var y = tablet.yIdx;

                ForceRemoveItem(x, y);

                var obj = Instantiate(item.resourcePrefab);
                StoneTablet t = obj.GetComponent<StoneTablet>();

                t.Connect(this);
                t.instanceID = instanceID;
                t.entityID = entityID;
                t.rotation = rotation;
                t.xIdx = x;
                t.yIdx = y;
                if (connectionToClient == null)
                {
                    NetworkServer.Spawn(obj);
                }
                else
                {
                    NetworkServer.Spawn(obj, gameObject);
                }

                engravings.Add(t);
            }
        }
    }

    /// <summary>
    /// Creates and spawns an engraving tablet from the entity's prefab and adds it to engravings;
    /// requires write permission.
    /// </summary>
    [Server]
    public void AddEngravingOnServer(int entityID, int instanceID, int rotation, sbyte x, sbyte y)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        var item = ItemDatabase.FindItemById(entityID);

        var obj = Instantiate(item.resourcePrefab);
        StoneTablet t = obj.GetComponent<StoneTablet>();

        t.Connect(this);
        t.instanceID = instanceID;
        t.entityID = entityID;
        t.rotation = rotation;
        t.xIdx = x;
        t.yIdx = y;

        if (connectionToClient == null)
        {
            NetworkServer.Spawn(obj);
        }
        else
        {
            NetworkServer.Spawn(obj, gameObject);
        }

        engravings.Add(t);
    }

    /// <summary>
    /// Destroys the object immediately, unlike grid removals, which may delay destruction.
    /// </summary>
    [Server]
    public void RemoveEngravingOnServer(StoneTablet engraving)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        engraving.Disconnect();
        engravings.Remove(engraving);
        NetworkServer.Destroy(engraving.gameObject);
    }

    #endregion

    /// <summary>
    /// Row-major index: (2, 3) with Width 6 gives 20.
    /// </summary>
    public int PosToIdx(sbyte x, sbyte y)
    {
        return y * Width + x;
    }

    public int PosToIdx(ItemPosition pos)
    {
        return pos.y * Width + pos.x;
    }

    /// <summary>
    /// Inverse of PosToIdx: 20 with Width 6 gives (2, 3).
    /// </summary>
    public ItemPosition IdxToPos(int i)
    {
        return new ItemPosition((sbyte)(i % Width), (sbyte)(i / Width));
    }

    /// <summary>
    /// Static forms for a width other than this inventory's.
    /// </summary>
    public static int PosToIdx(int x, int y, int width)
    {
        return y * width + x;
    }

    public static ItemPosition IdxToPos(int i, int width)
    {
        return new ItemPosition((sbyte)(i % width), (sbyte)(i / width));
    }

    #region Starting Item

    [Server]
    public int AddStartingItem(ItemMetadata item, int playerIdx)
    {
        // Rule : 서버사이드에서 인스턴스 ID 생성 및 캐싱 필요
        item.instanceID = ItemDatabase.GenerateInstanceID(new Random());
        // Stored with its server-made id, so RestockStartingItem adds the same instance again
        // later.
        startingItems.Add(item);
        
        // Rule : 먼저 인스턴스 ID가 확정되어야 함
        if (!BratavexNetworkAuthenticator.AccessDeny_InDungeon)
        {
            // Rule : 이미 스폰될 플레이어별 로컬 NI 및 던전 매니저 인스턴스가 존재하므로 Rpc로 브로드캐스팅 불필요
            AddItem(item, 0, /*notification:*/ true);

            // Rule : 체력 회복제 Health Potion 소환의 마법서 : 소환된 아이템 (player1의 체력 회복제)이 player#2의 instance에 바인딩되어 귀속되는 버그 존재
            // Rule : 서버에서 호출, 3f (OpeningWindow) 동안 회복제를 player#2가 사용 불가능해지는 문제 해결
            DungeonManager.Instance.BoundOnServer(item.instanceID, playerIdx);
            DungeonManager.Instance.OwnRestrictionOnServer(item.instanceID, ERestrictedOwnType.StartingItem);

            // Both branches return the generated id; the item is recorded in startingItems either
            // way.
            return item.instanceID;
        }
        else
        {
            // Rule : 4인 Hathora 멀티플레이 중 메타게임에서 시작 아이템이 추가되는 문제를 막기 위해
            return item.instanceID;
        }
    }

    /// <summary>
    /// Removes an instance from every place it can be: grid, engravings, fixed engravings,
    /// temporary storage and the world, then reverses one unique-pair record for it, searching from
    /// the end. Requires write permission.
    /// </summary>
    [Server]
    public void RemoveDimensionPocketItem(int instanceID)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }


        var itemInstance = FindItemByInstanceID(instanceID);
        if (itemInstance != null)
        {
            ForceRemoveItem(itemInstance.XIdx, itemInstance.YIdx);
        }

        var tablet = FindEngravingByInstanceID(instanceID);
        if (tablet != null)
        {
            RemoveEngravingOnServer(tablet);
        }

        RemoveFixedEngravingOnServer(instanceID);

        // Find instance in temp storage, remove it
        for (int i = temporaryInventory.Count - 1; i >= 0; i--)
        {
            if (temporaryInventory[i].instanceID == instanceID)
            {
                temporaryInventory.RemoveAt(i);
                break;
            }
        }
        
        Item.DestroyItemInstance(instanceID);

        // Unique Pair인 경우 인챈트 복원
        for (int i = uniquePairArtifactConvertDataServerside.Count - 1; i >= 0; i--)
        {
            if (uniquePairArtifactConvertDataServerside[i].instanceID == instanceID)
            {
                DungeonManager.Instance.DisenchantOnServer(uniquePairArtifactConvertDataServerside[i].enchantedInstanceID);
                uniquePairArtifactConvertDataServerside.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Same removal as RemoveDimensionPocketItem, plus every startingItems entry with that id, so
    /// RestockStartingItem will not bring it back.
    /// </summary>
    [Server]
    public void RemoveStartingItem(int instanceID)
    {
        if (!writePermission)
        {
            Debug.LogError("인벤토리 쓰기 권한 없음");
            return;
        }

        var itemInstance = FindItemByInstanceID(instanceID);
        if (itemInstance != null)
        {
            ForceRemoveItem(itemInstance.XIdx, itemInstance.YIdx);
        }
        
        var tablet = FindEngravingByInstanceID(instanceID);
        if(tablet != null)
        {
            RemoveEngravingOnServer(tablet);
        }
        
        RemoveFixedEngravingOnServer(instanceID);
        
        // Find instance in temp storage, remove it
        for (int i = temporaryInventory.Count - 1; i >= 0; i--)
        {
            if (temporaryInventory[i].instanceID == instanceID)
            {
                temporaryInventory.RemoveAt(i);
                break;
            }
        }
        
        Item.DestroyItemInstance(instanceID);
        
        // Unique Pair인 경우 인챈트 복원
        for (int i = uniquePairArtifactConvertDataServerside.Count - 1; i >= 0; i--)
        {
            if (uniquePairArtifactConvertDataServerside[i].instanceID == instanceID)
            {
                DungeonManager.Instance.DisenchantOnServer(uniquePairArtifactConvertDataServerside[i].enchantedInstanceID);
                uniquePairArtifactConvertDataServerside.RemoveAt(i);
                break;
            }
        }

        // 시작 아이템 삭제
        for (int i = startingItems.Count - 1; i >= 0; i--)
        {
            if (startingItems[i].instanceID == instanceID)
            {
                startingItems.RemoveAt(i);
            }
        }
    }
    
    /// <summary>
    /// Re-adds each stored starting item with its original id and no notification, then binds it to
    /// the player again; each AddItem opens its own scope, so effects rebuild once per item.
    /// </summary>
    [Server]
    public void RestockStartingItem(int playerIdx)
    {
        foreach (ItemMetadata item in startingItems)
        {
            AddItem(item, 0, false, false);
            
            DungeonManager.Instance.BoundOnServer(item.instanceID, playerIdx);
            DungeonManager.Instance.OwnRestrictionOnServer(item.instanceID, ERestrictedOwnType.StartingItem);
        }
    }

    #endregion

    public ComboEffectBase FindComboEffect(string categoryName)
    {
        if (lastAppliedComboEffects.TryGetValue(categoryName, out var result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Recounts set pieces per category and brings combo effect objects in line: categories still
    /// counted keep or gain an effect enabled at the new count, categories no longer counted lose
    /// theirs. It also reapplies stored status instances and the per-combo bonus damage status.
    /// </summary>
    [Server]
    public void SearchSetEffectInInventory()
    {
        // Starts as every previously applied category; each category counted below is struck off,
        // and the leftovers are torn down at the end.
        List<string> currentActiveCategory = new List<string>();
        foreach (var kv in lastAppliedComboEffects)
        {
            currentActiveCategory.Add(kv.Key);
        }
        
        if (enableCharmEffects && UnitAvatar)
        {
            HashSet<int> countedItem = new HashSet<int>();
            Dictionary<string, int> counter = new Dictionary<string, int>(); // category, count
            foreach (var kv in charms)
            {
                if (kv.Value != null)
                {
                    var categories = kv.Value.GetItemCategory();
                    var entityID = kv.Value.Item.EntityID;
                    ItemEntity entity = ItemDatabase.FindItemById(entityID);
                    if (entity)
                    {
                        bool enableSameItemCombo = true;
                        // When the hard-mode "OVERLAPITEMCOMBO" value is above zero, each entity
                        // counts once, so two copies of a charm in category A count A as 1 instead
                        // of 2.
                        if(DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("OVERLAPITEMCOMBO", out var overlapItemCombo))
                        {
                            enableSameItemCombo = overlapItemCombo <= 0;
                        }
                        
                        if(!enableSameItemCombo)
                        {
                            if(countedItem.Contains(entityID))
                            {
                                continue;
                            }
                            countedItem.Add(entityID);
                        }
                        
                        foreach (var category in categories)
                        {
                            if (counter.ContainsKey(category))
                            {
                                counter[category]++;
                            }
                            else
                            {
                                counter.Add(category, 1);
                            }
                        }
                    }
                }
            }
            
            // With unique pair on and the constant set, absorbed copies whose enchanted target is
            // still in the inventory add to their categories, at most the prefab's maxLevel times
            // per target; with maxLevel 3 and five records for one target, only 3 add.
            bool allowUniquePairIncreaseCombo = KeywordDatabase.GetConstValue("allowUniquePairIncreaseCombo") > 0;
            if(uniquePairCount > 0 & allowUniquePairIncreaseCombo)
            {
                Dictionary<int, int> entityIDCounter = new Dictionary<int, int>();
                foreach (UniquePairArtifactConvertData data in uniquePairArtifactConvertDataServerside)
                {
                    bool success = false;
                    foreach (var slot in inventoryMatrix.Values)
                    {
                        if(slot != null && data.enchantedInstanceID == slot.InstanceID)
                        {
                            success = true;
                            break;
                        }
                    }
                    if (success)
                    {
                        ItemEntity originalItem = ItemDatabase.FindItemById(data.entityID);
                        if (originalItem)
                        {
                            if (originalItem.resourcePrefab != null && originalItem.resourcePrefab.TryGetComponent(out Charm_Basic b))
                            {
                                // 최대 레벨을 (= 인챈트 제한) 넘지 않도록 (= 고유 바인딩 페어 2개 이상 가질 경우 연성 인챈트 제한)
                                int maxLevel = b.maxLevel;
                                
                                if (entityIDCounter.GetValueOrDefault(data.enchantedInstanceID, 0) < maxLevel)
                                {
                                    // 인챈트 중복 가능 횟수 = 최대 레벨 (= 인챈트 제한)
                                    if (!entityIDCounter.ContainsKey(data.enchantedInstanceID))
                                    {
                                        entityIDCounter.Add(data.enchantedInstanceID, 0);
                                    }

                                    entityIDCounter[data.enchantedInstanceID]++;
                                    foreach (string category in originalItem.categories)
                                    {
                                        if (counter.ContainsKey(category))
                                        {
                                            counter[category]++;
                                        }
                                        else
                                        {
                                            counter.Add(category, 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // Categories without a combo prefab are only recorded and logged as legacy; those with
            // one get their effect object spawned once, owned by the avatar when it is a player.
            foreach (var kv in counter)
            {
                var current = ItemDatabase.FindItemCategory(kv.Key); 
                if(current)
                {
                    if(current.comboEffectPrefab != null)
                    {
                        if (!lastAppliedComboEffects.ContainsKey(kv.Key))
                        {
                            var obj = Instantiate(current.comboEffectPrefab);
                            ComboEffectBase c = obj.GetComponent<ComboEffectBase>();
                            c.SetAvatar(kv.Key, UnitAvatar);
                            lastAppliedComboEffects.Add(kv.Key, c);
                            if (UnitAvatar is PlayerAvatar)
                            {
                                NetworkServer.Spawn(obj, UnitAvatar.gameObject);
                            }
                            else
                            {
                                NetworkServer.Spawn(obj);
                            }
                        }

                        // The broadcast goes out only when Enable reports a newly enabled effect
                        // and canBroadcast is above zero.
                        if (lastAppliedComboEffects[kv.Key].Enable(kv.Value, out var necessaryBonusCount) == EComboEnableResult.Changed_NewEffectEnabled)
                        {
                            if (canBroadcast > 0)
                            {
                                RpcBroadcastSetEffectChanged(kv.Key, necessaryBonusCount);   
                            }
                        }

                        currentActiveCategory.Remove(kv.Key);
                        currentSetEffectCount.Add(kv.Key, kv.Value);
                        currentAppliedSetEffect.Add(kv.Key, kv.Value);
                    }
                    else
                    {
                        Debug.LogWarning($"Legacy Set Effect : {current.id} {kv.Value}");
                        currentSetEffectCount.Add(kv.Key, kv.Value);
                        currentAppliedSetEffect.Add(kv.Key, kv.Value);
                    }
                }
            }
            

            // Stored status instances are pointed at the avatar again and reapplied.
            foreach (var perform in setEffectInstancesServer)
            {
                perform.SetTarget(UnitAvatar);
                perform.ApplyStatus(true);
            }

            // An instance left from an earlier pass is removed first so two bonuses never stack.
            if (comboEffectBonusInstance != null)
            {
                Debug.LogError("Combo effect bonus instance already exists");
                comboEffectBonusInstance.RemoveStatus();
                comboEffectBonusInstance.ClearTarget();
                comboEffectBonusInstance = null;
            }

            // The avatar's "COMBOBONUSDAMAGE" stat times the number of combo effects with a count
            // above zero becomes one status; a stat of 5 with 3 active effects creates
            // "FINAL_DAMAGE/15".
            var bonusDamageEntraceForPerComboState = UnitAvatar.GetCustomStatUnsafe("COMBOBONUSDAMAGE");
            if (bonusDamageEntraceForPerComboState > 0)
            {
                int current = 0;
                foreach (var VARIABLE in lastAppliedComboEffects)
                {
                    if (VARIABLE.Value && VARIABLE.Value.lastAppliedComboEffectCount > 0)
                    {
                        current++;
                    }
                }

                Debug.Log($"Current applied set effects count: {current}");
                
                if (current > 0)
                {
                    comboEffectBonusInstance =
                        StatusDatabase.CreateStatusEntity($"FINAL_DAMAGE/{bonusDamageEntraceForPerComboState * current}");
                    comboEffectBonusInstance.SetTarget(UnitAvatar);
                    comboEffectBonusInstance.ApplyStatus(true);
                }
            }
        }

        
        // Runs even when the counting block was skipped, so with charm effects disabled or no
        // avatar every previously applied category is destroyed here.
        foreach (var category in currentActiveCategory)
        {
            if (lastAppliedComboEffects.TryGetValue(category, out var result))
            {
                result.ClearAvatar();
                lastAppliedComboEffects.Remove(category);
                NetworkServer.Destroy(result.gameObject);
            }
        }
    }

    /// <summary>
    /// Disables every combo effect without destroying it, removes the stored status instances and
    /// bonus status, and empties both count maps, leaving all effects switched off until the next
    /// recount.
    /// </summary>
    [Server]
    public void DisableCurrentSetEffect()
    {
        if (enableCharmEffects && UnitAvatar)
        {
            foreach (var kv in lastAppliedComboEffects)
            {
                kv.Value.Disable();
            }

            foreach (var perform in setEffectInstancesServer)
            {
                perform.RemoveStatus();
                perform.ClearTarget();
            }

            setEffectInstancesServer.Clear();
            currentSetEffectCount.Clear();
            currentAppliedSetEffect.Clear();

            if (comboEffectBonusInstance != null)
            {
                comboEffectBonusInstance.RemoveStatus();
                comboEffectBonusInstance.ClearTarget();
                comboEffectBonusInstance = null;
            }
        }
    }

    /// <summary>
    /// Returns 0 for an uncounted category, and for every category during a Permission scope, since
    /// GetPermission cleared the counts.
    /// </summary>
    public int GetSetEffectCount(string categoryName)
    {
        if (currentSetEffectCount.TryGetValue(categoryName, out var result))
        {
            return result;
        }

        return 0;
    }

    /// <summary>
    /// The single bonus-damage status applied by SearchSetEffectInInventory, removed by
    /// DisableCurrentSetEffect.
    /// </summary>
    private StatusInstance comboEffectBonusInstance;

    /// <summary>
    /// Fills once and never regenerates while the list is non-empty; each of 10 tries seeds a new
    /// Random with the avatar's RandomID plus the try number and takes its first index below the
    /// current storage. Duplicate picks are skipped, so fewer than 10 positions can result.
    /// </summary>
    public void GenerateServerMysticPositions()
    {
        if (mysticPositions.Count > 0)
        {
            return; // Static once generated
        }

        Debug.Log("GenerateServerMysticPositions");
        for (int i = 0; i < 10; i++)
        {
            var idx = new System.Random(UnitAvatar.RandomID + i).Next(0, (int)CurrentInventoryStorage);
            var pos = IdxToPos(idx);
            if (!mysticPositions.Contains(pos))
            {
                mysticPositions.Add(pos);
            }
        }
    }

    [ClientRpc]
    private void RpcBroadcastSetEffectChanged(string categoryName, int combo)
    {
        Debug.Log($"RpcBroadcastSetEffectChanged: {categoryName}, {combo}");

        // A throwing listener is logged instead of breaking the RPC handler.
        try
        {
            OnComboEffectMessageReceivedClientside?.Invoke(categoryName, combo);
        }
        catch(Exception e)
        {
            Debug.LogError($"RpcBroadcastSetEffectChanged error: {e}");
        }
    }

    #region Sub Bag

    
    /// <summary>
    /// Applies at once through the hook-calling setter, unlike the staged potion belt count.
    /// </summary>
    public void ServerAddSubBagStorage(sbyte x)
    {
        NetworknumberOfSubBagStorage = numberOfSubBagStorage + x;
    }

    #region Swap

    [Command]
    public void CmdSwapSubBagAndInventory(ItemPosition pos, sbyte subBagXPos)
    {
        ServerSwapSubBagAndInventory(pos, subBagXPos);
    }

    /// <summary>
    /// Exchanges a grid slot with a sub-bag slot under one Permission scope. When the sub bag holds
    /// an item, the grid occupant is removed, the sub-bag item is added at pos, and the old
    /// occupant, if any, takes the sub-bag slot; a failed check changes nothing.
    /// </summary>
    public void ServerSwapSubBagAndInventory(ItemPosition pos, sbyte subBagXPos)
    {
        using Permission permission = new Permission(this);
        NewItemOwnInstance itemInstanceInInventory = null;
        ItemMetadata? itemInstanceInSubBag = null;
        if (inventoryMatrix.TryGetValue(pos, out var inventoryItemInstance))
        {
            itemInstanceInInventory = inventoryItemInstance;
        }

        if (subBagMatrix.TryGetValue(subBagXPos, out var subBagItemInstance))
        {
            itemInstanceInSubBag = subBagItemInstance;
        }

        if (itemInstanceInSubBag.HasValue)
        {
            ItemAdditionCheckResult ret = CanAddItemAtPositionForSwap(itemInstanceInSubBag.Value.entityID, itemInstanceInSubBag.Value.quantity, pos);
           
            // A duplicate unique charm is accepted while unique pair is active;
            // LocalAddItemAtPosition then enchants the held copy instead of placing a new item.
            bool isResultAcceptable = false;
            // allow if unique pair is enabled
            if (ret == ItemAdditionCheckResult.HasSameUnique)
            {
                if (uniquePairCount > 0)
                {
                    isResultAcceptable = true;
                }
            }
            
            if (ret == ItemAdditionCheckResult.Success || ret == ItemAdditionCheckResult.Success_Stack || isResultAcceptable)
            {
                if (itemInstanceInInventory != null)
                {
                    ForceRemoveItem(pos);
                }

                // A stackable item may merge into an existing stack elsewhere instead of landing
                // at pos, since LocalAddItemAtPosition prefers stacking, and its result is not
                // checked.
                LocalAddItemAtPosition(itemInstanceInSubBag.Value.instanceID, itemInstanceInSubBag.Value.entityID, itemInstanceInSubBag.Value.quantity, pos, /*rotation=*/0, /*notification:*/ false,
                    isReward: false);

                if (itemInstanceInInventory != null)
                {
                    subBagMatrix[subBagXPos] =
                        new ItemMetadata(itemInstanceInInventory.InstanceID, itemInstanceInInventory.EntityID, itemInstanceInInventory.Quantity);
                }
                else
                {
                    subBagMatrix.Remove(subBagXPos);
                }
            }
            else
            {
                Debug.LogError($"서브백 스왑 실패: {ret}");
                /* 실패 시 아무 일도 일어나지 않을 것*/
            }
        }
        else
        {
            // Empty sub-bag slot: the grid item, if any, moves into it whole and its grid slot is
            // cleared.
            if (itemInstanceInInventory != null)
            {
                subBagMatrix[subBagXPos] =
                    new ItemMetadata(itemInstanceInInventory.InstanceID, itemInstanceInInventory.EntityID, itemInstanceInInventory.Quantity);
                
                ForceRemoveItem(pos);
            }
            else
            {
                if (subBagMatrix.ContainsKey(subBagXPos))
                {
                    subBagMatrix.Remove(subBagXPos);
                }
            }
        }
    }

    
    
    [Command]
    public void CmdSwapSubBag(sbyte x1, sbyte x2)
    {
        ServerSwapSubBag(x1, x2);
    }

    /// <summary>
    /// Swapping a slot with itself returns before a Permission scope is opened; otherwise the two
    /// sub-bag entries trade places and an empty side makes it a move.
    /// </summary>
    [Server]
    public void ServerSwapSubBag(sbyte x1, sbyte x2)
    {
        if (x1 == x2)
        {
            BratavexDebug.Log("Swap SubBag : x1 == x2");
            return;
        }
        using Permission permission = new Permission(this);
        ItemMetadata? itemInstance1 = null;
        ItemMetadata? itemInstance2 = null;
        if (subBagMatrix.TryGetValue(x1, out var result1))
        {
            itemInstance1 = result1;
        }

        if (subBagMatrix.TryGetValue(x2, out var result2))
        {
            itemInstance2 = result2;
        }


        if (itemInstance2.HasValue)
        {
            subBagMatrix[x1] = itemInstance2.Value;
        }
        else if (subBagMatrix.ContainsKey(x1))
        {
            subBagMatrix.Remove(x1);
        }

        if (itemInstance1.HasValue)
        {
            subBagMatrix[x2] = itemInstance1.Value;
        }
        else if (subBagMatrix.ContainsKey(x2))
        {
            subBagMatrix.Remove(x2);
        }
    }

    #endregion

    #region TempStorage

    [Command]
    public void CmdSubBagToTempStorage(sbyte subBagX)
    {
        ServerSubBagToTempStorage(subBagX);
    }

    /// <summary>
    /// Moves a whole sub-bag item into temporary storage under the same refusals as
    /// CmdMoveToTempStorage: unknown or unthrowable items, a player in a multi zone, or an id
    /// already waiting.
    /// </summary>
    [Server]
    public void ServerSubBagToTempStorage(sbyte subBagX)
    {
        using Permission permission = new Permission(this);
        if (!subBagMatrix.TryGetValue(subBagX, out ItemMetadata item))
        {
            return;
        }

        ItemEntity itemEntity = ItemDatabase.FindItemById(item.entityID);
        if (!itemEntity || itemEntity.cannotThrow)
        {
            RpcCannotThrowItem(CannotThrowItemReason.CannotThrow);
            return;
        }

        PlayerAvatar user = UnitAvatar as PlayerAvatar;
        if (user != null && DungeonManager.Instance.IsInMultiZone(user))
        {
            RpcCannotThrowItem(CannotThrowItemReason.MultiZone);
            return;
        }

        bool alreadyExist = false;
        foreach (ItemMetadata metadata in temporaryInventory)
        {
            if (metadata.instanceID == item.instanceID)
            {
                alreadyExist = true;
                break;
            }
        }

        if (alreadyExist) return;


        subBagMatrix.Remove(subBagX);
        temporaryInventory.Add(new ItemMetadata(item.instanceID, item.entityID, item.quantity));
    }

    [Command]
    public void CmdTempStorageToSubBag(int instanceID, sbyte subBagX)
    {
        ServerTempStorageToSubBag(instanceID, subBagX);
    }

    /// <summary>
    /// Moves a waiting item into an empty sub-bag slot; an unknown id, an unknown entity or an
    /// occupied slot leaves everything as it was.
    /// </summary>
    [Server]
    public void ServerTempStorageToSubBag(int instanceID, sbyte subBagX)
    {
        using Permission permission = new Permission(this);
        ItemMetadata item = new ItemMetadata(0, -1, -1);
        foreach (ItemMetadata metadata in temporaryInventory)
        {
            if (instanceID == metadata.instanceID)
            {
                item = metadata;
                break;
            }
        }

        if (item.entityID == -1) return;

        ItemEntity actualItem = ItemDatabase.FindItemById(item.entityID);
        if (!actualItem || subBagMatrix.ContainsKey(subBagX))
            return;

        for (int i = temporaryInventory.Count - 1; i >= 0; i--)
        {
            if (temporaryInventory[i].instanceID == instanceID)
            {
                temporaryInventory.RemoveAt(i);
                break;
            }
        }

        subBagMatrix[subBagX] = new ItemMetadata(item.instanceID, item.entityID, item.quantity);
    }

    #endregion

    #endregion
    
    /// <summary>
    /// Replaces one unit of a stack with the identified result. A stack of one is swapped in place;
    /// a larger stack needs a free grid slot, so a stack of 3 at (1,0) becomes 2 there with the
    /// result placed in the first empty slot.
    /// </summary>
    public EItemIdentificationResult Identify(NewItemOwnInstance identifiable, ItemEntity result)
    {
        if (identifiable.Quantity > 1)
        {
            if (!HasEmptySlot(out _))
            {
                return EItemIdentificationResult.InventoryFull;
            }
        }
        var cost = ItemDatabase.GetIdentifyCost(identifiable.Entity);
        int instanceID = identifiable.InstanceID;
        sbyte oldPosX = identifiable.XIdx;
        sbyte oldPosY = identifiable.YIdx;
        sbyte newPosX;
        sbyte newPosY;

        // For a single item the result reuses the original position and instance id.
        if (identifiable.Quantity == 1)
        {
            newPosX = identifiable.XIdx;
            newPosY = identifiable.YIdx;
        }
        else
        {
            HasEmptySlot(out var pos);
            newPosX = pos.x;
            newPosY = pos.y;
            // The rest of the stack keeps its instance ID; the identified one gets its own.
            instanceID = ItemDatabase.GenerateInstanceID(new Random());
        }
        
        // 개수 하나 감소, 결과 아이템으로 대체
        DecreaseItemQuantity(oldPosX, oldPosY, 1);
        // Must follow the decrease: for a single item the decrease clears the slot first, and
        // SetItem adding to a still-occupied key would throw.
        SetItem(instanceID, result, quantity: 1, newPosX, newPosY, rotation: 0);

        OnItemIdentified?.Invoke(EItemIdentificationResult.Success, new Vector2Int(oldPosX, oldPosY), FindItem(newPosX, newPosY));
        return EItemIdentificationResult.Success;
    }

    #region Potion Belt

    /// <summary>
    /// Setting both values keeps LateUpdate from seeing a difference and writing the count a second
    /// time.
    /// </summary>
    [Server]
    public void ServerSetDefaultPotionStorage(int value)
    {
        pendingPotionStorage = value;
        NetworknumberOfPotionStorage = value;
    }

    /// <summary>
    /// Only the staged value changes; clients see it after the next LateUpdate.
    /// </summary>
    [Server]
    public void ServerAddPotionStorage(sbyte x)
    {
        pendingPotionStorage += x;
    }
    
    [Command] public void CmdAddPotionStorage()
    {
        pendingPotionStorage++;
    }
    
    #endregion

    #region Unique Pair

    /// <summary>
    /// On the server, acts only when the count crosses zero. Turning on merges duplicate charms:
    /// the first entry seen per entity stays, the others are removed and re-added through
    /// LocalAddItem, which under unique pair enchants the kept copy and records the conversion.
    /// Turning off disenchants the kept copies and adds every absorbed copy back by its original
    /// id.
    /// </summary>
    private void HookUniquePairCount(int oldValue, int newValue)
    {
        if (isServer)
        {
            if (oldValue <= 0 && newValue > 0)
            {
                Debug.Log("유니크 페어 활성화. 인벤토리 순회하여 중복 아티팩트 모두 합침");
                Dictionary<int, int> entityIDs = new Dictionary<int, int>(); // entityID, count
                List<ItemPosition> positionsToRemove = new List<ItemPosition>();
                List<ItemMetadata> originalCharmData = new List<ItemMetadata>();
                
                using (Permission permission = new Permission(this))
                {
                    foreach (KeyValuePair<ItemPosition, NewItemOwnInstance> pair in inventoryMatrix)
                    {
                        // Which copy stays depends on the dictionary's enumeration order; later
                        // copies are collected rather than removed here because changing the
                        // dictionary mid-enumeration throws.
                        if (pair.Value != null && ItemDatabase.FindItemById(pair.Value.EntityID).type == EItemType.Charm)
                        {
                            if (!entityIDs.ContainsKey(pair.Value.EntityID))
                            {
                                entityIDs.Add(pair.Value.EntityID, 1);
                            }
                            else
                            {
                                positionsToRemove.Add(pair.Key);
                                originalCharmData.Add(new ItemMetadata(pair.Value.InstanceID, pair.Value.EntityID, 1));
                            }
                        }
                    }

                    foreach (ItemPosition pos in positionsToRemove)
                    {
                        ForceRemoveItem(pos.x, pos.y);
                    }

                    // Each copy is re-added at quantity 1 with no notification, ending as enchants
                    // on the kept copy.
                    foreach (ItemMetadata charmData in originalCharmData)
                    {
                        LocalAddItem(charmData.instanceID, charmData.entityID, 1, 0, false, false);
                    }
                }
                
            }
            else if (oldValue > 0 && newValue <= 0)
            {
                Debug.Log("유니크 페어 비활성화. 인챈트 된 아이템 복구");
                using (new Permission(this))
                {
                    // Each record disenchants once and adds one item back.
                    foreach (UniquePairArtifactConvertData data in uniquePairArtifactConvertDataServerside)
                    {
                        DungeonManager.Instance.DisenchantOnServer(data.enchantedInstanceID);
                        LocalAddItem(data.instanceID, data.entityID, 1, 0, false, false);
                    }
                    uniquePairArtifactConvertDataServerside.Clear();
                }
            }
        }
    }

    #endregion

    #region Tablet Engraving

    /// <summary>
    /// On the server, when the count drops from positive to zero, every engraving and fixed
    /// engraving is turned back into an inventory item with its original ids; the client event
    /// fires on every change wherever the hook runs.
    /// </summary>
    private void HookTabletEngravingCount(int oldValue, int newValue)
    {
        if (isServer)
        {
            if (oldValue > 0 && newValue <= 0)
            {
                Debug.Log("타블렛 각인 비활성화. 인챈트 된 아이템 복구");
                using Permission permission = new Permission(this);
                List<ItemMetadata> itemMetaData = new List<ItemMetadata>();
                
                // Iterates a copy because RemoveEngravingOnServer removes from engravings.
                foreach (StoneTablet engraving in new List<StoneTablet>(engravings))
                {
                    itemMetaData.Add(new ItemMetadata(engraving.instanceID, engraving.entityID, 1));
                    RemoveEngravingOnServer(engraving);
                }

                // Fixed engravings are only collected and cleared: their effects were already
                // subtracted when the scope took permission, and with the list empty the release
                // does not add them back.
                foreach (FixedEngraving fixedEngraving in fixedEngravingsOnServer)
                {
                    itemMetaData.Add(new ItemMetadata(fixedEngraving.instanceID, fixedEngraving.entityID, 1));
                }
                fixedEngravingsOnServer.Clear();
                foreach (ItemMetadata metaData in itemMetaData)
                {
                    LocalAddItem(metaData.instanceID, metaData.entityID, 1, 0, false, false);
                }

                engravings.Clear();
            }
        }

        OnTabletEngravingCountChangedClientside?.Invoke(newValue);
    }
    
    public void SendMessageTabletRotated(StoneTablet tablet, int rotation)
    {
        RpcSendMessageTabletRotated(tablet, rotation);
    }
    
    [ClientRpc]
    private void RpcSendMessageTabletRotated(StoneTablet tablet, int rotation)
    {
        OnTabletRotatedClientside?.Invoke(tablet, rotation);
    }

    #endregion
}
