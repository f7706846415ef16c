/*
 * A networked battle area passes merged monster spawn phases to a spawner and reacts when that
 * spawner reports the area cleared. SetSpawnData must run first: it stores the floor generator,
 * sets the spawner's detection and spawn rectangles from this object's position, and subscribes
 * OnClear to the spawner's clear event. OnClear reports quest progress, enables the stair through
 * a synced flag, may roll a reward from a seed taken from the spawner, and ends by calling
 * RpcClear so clients set switches and play feedback. Export and Import save and load the area's
 * settings as XML.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using TMPro;
using UnityEngine;

public class BattleZone : NetworkBehaviour, IXml
{
    public RandomEnemyPhaseSpawner spawner;

    [Header("Spawn")]
    public int phaseCount = 3;
    /// <summary>
    /// Corners of the detection rectangle, relative to this object's position; with these defaults
    /// and the object at (5,0), the rectangle runs from (-5,-10) to (15,10).
    /// </summary>
    public Vector2 spawnArea_lb = new Vector2(-10.0f, -10.0f);
    public Vector2 spawnArea_rt = new Vector2(10.0f, 10.0f);

    [Header("Spawn Offset")]
    [SerializeField] private Vector2 spawnAreaOffset_lb = Vector2.zero;
    [SerializeField] private Vector2 spawnAreaOffset_rt = Vector2.zero;

    [Header("Spawn Pre Sound")]
    public StudioEventEmitter spawnPreSound;
    /// <summary>
    /// Set after the first attempt, even when no emitter is assigned, so Update tries the sound
    /// only once.
    /// </summary>
    private bool isSpawnPreSoundPlayed;

    [Header("Reward")]
    [Range(0f, 1f)] public float rewardChance = 0.33f;
    public List<GameObject> rewardPrefabs = new List<GameObject>();
    public Vector2 rewardPosition = new Vector2(0f, 0f);
    public EventReference createRewardSound;

    [Header("Switch")]
    [SyncVar] public string clearSwitchKey = "";

    [Header("Destiny Switch")]
    [SyncVar] public string clearDestinySwitchKey = "";

    private FloorGenerator floorGenerator;
    public DungeonStair stairAfterClear;
    [SyncVar(hook = "OnIsStairAfterClearEnabledChanged")] public bool isStairAfterClearEnabled;
    /// <summary>
    /// Assigning through this property calls the hook itself when the value changes, so the stair
    /// is toggled where the value is set and not only where the sync hook fires.
    /// </summary>
    public bool NetworkisStairAfterClearEnabled { get => isStairAfterClearEnabled; set { bool old = isStairAfterClearEnabled; isStairAfterClearEnabled = value; if (old != value) OnIsStairAfterClearEnabledChanged(old, value); } }

    /// <summary>
    /// Invoked first in OnClear, before quest progress, the stair and rewards.
    /// </summary>
    public Action onClear;



    private void Update()
    {
        if (isClient == true)
        {
            // Waits while the loading screen is nearly opaque (alpha above 0.9); if there is no
            // ScreenFader instance, this check is skipped.
            if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.9f)
                return;

            if (isSpawnPreSoundPlayed == true)
                return;


            if (spawnPreSound)
                spawnPreSound.Play();
            isSpawnPreSoundPlayed = true;
        }
    }

    // isStairAfterClearEnabled 값 변경시 호출됨
    private void OnIsStairAfterClearEnabledChanged(bool oldValue, bool newValue)
    {
        // With no stair assigned, the flag still syncs but has no visible effect.
        if (stairAfterClear)
        {
            if (newValue == true)
            {
                stairAfterClear.gameObject.SetActive(true);
            }
            else
            {
                stairAfterClear.gameObject.SetActive(false);
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        var lb = (Vector2)transform.position + spawnArea_lb;
        var rt = (Vector2)transform.position + spawnArea_rt;
        // DrawWireCube takes a center and a size: corners (-10,-10) and (10,10) give center (0,0)
        // and size (20,20).
        Gizmos.DrawWireCube((Vector3)(lb + rt) / 2, rt - lb);

        Gizmos.color = Color.yellow;
        var lbOffset = lb + spawnAreaOffset_lb;
        var rtOffset = rt + spawnAreaOffset_rt;
        Gizmos.DrawWireCube((Vector3)(lbOffset + rtOffset) / 2, rtOffset - lbOffset);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + (Vector3)rewardPosition, 0.5f);
    }

    public void SetSpawnData(FloorGenerator floorGenerator, List<MonsterSpawnPhases> spawnPhases, string hardBattleParameter, int expBonus, float additionalHPPercent, float additionalAtkPercent, int additionalDefense)
    {
        this.floorGenerator = floorGenerator;

        // An empty list leaves the spawner untouched, but floorGenerator is already stored.
        if (spawnPhases.Count == 0)
            return;

        // Difficulty comes from the first entry only. The phases of every entry are appended in
        // order, and ambush is always on: entries with 2 and 3 phases give one set of 5.
        var newSpawnPhases = new MonsterSpawnPhases
        {
            difficulty = spawnPhases[0].difficulty,
            ambush = true
        };

        foreach (var s in spawnPhases)
        {
            foreach (var phase in s.phases)
            {
                newSpawnPhases.phases.Add(phase);
            }
        }

        spawner.spawnPhases = newSpawnPhases;
        spawner.hardBattleParameter = hardBattleParameter;
        // Bonuses are added to the spawner's current values, so each call stacks them, while
        // phases and hardBattleParameter are replaced.
        spawner.expBonus += expBonus;
        spawner.additionalHPPercent += additionalHPPercent;
        spawner.additionalAtkPercent += additionalAtkPercent;
        spawner.additionalDefense += additionalDefense;

        var lb = (Vector2)transform.position + spawnArea_lb;
        var rt = (Vector2)transform.position + spawnArea_rt;
        var lbOffset = lb + spawnAreaOffset_lb;
        var rtOffset = rt + spawnAreaOffset_rt;

        // Detection uses the raw rectangle and spawning uses the offset one.
        spawner.InitializeDetectArea(lb, rt);
        spawner.InitializeSpawnArea(lbOffset, rtOffset);
        // Removing before adding keeps a single subscription when SetSpawnData runs more than
        // once.
        spawner.OnClear -= OnClear;
        spawner.OnClear += OnClear;
    }

    private void OnDestroy()
    {
        if (spawner != null)
        {
            spawner.OnClear -= OnClear;
        }
    }

    private void OnClear()
    {
        onClear?.Invoke();

        // 퀘스트 처리
        if (floorGenerator)
            floorGenerator.AddQuestObjectiveProgress_BattleZoneClear();

        // 계단을 활성화
        NetworkisStairAfterClearEnabled = true;

        // Every reward decision comes from one sequence seeded by the spawner's RandomID, so the
        // same ID gives the same outcome. Changing the order of the draws (chance, prefab, then
        // IDs) changes the results for a given seed.
        var clientID = spawner.RandomID;
        System.Random random = new System.Random(clientID);

        bool hasReward = false;
        if (rewardPrefabs.Count > 0 && random.NextDouble() < rewardChance)
        {
            hasReward = true;
            var prefab = rewardPrefabs.GetRandom(random);
            var identity = prefab.GetComponent<NetworkIdentity>();

            // NetworkObject가 아니면
            if (!identity)
            {
                // A prefab without a NetworkIdentity is built on each client instead, sent as its
                // list index plus one seed value.
                RpcCreateNonNetReward(rewardPrefabs.IndexOf(prefab), random.Next());
            }
            else
            {
                var instance = GameObject.Instantiate(prefab, transform.position + (Vector3)rewardPosition, Quaternion.identity);

                // Each IRandomID takes its own draw, set before NetworkServer.Spawn.
                var randomIDs = instance.GetComponents<IRandomID>();
                foreach (var randomID in randomIDs)
                {
                    randomID.SetRandomID(random.Next());
                }

                NetworkServer.Spawn(instance);

                // The floor generator keeps track of the spawned reward in its
                // floorRelatedNetworkObjects list.
                if (floorGenerator)
                    floorGenerator.floorRelatedNetworkObjects.Add(instance);
            }
        }

        // For this key only, each listed item found in every player's inventory is removed.
        // HasItem reports one position, so at most one stack per ID is removed.
        if (clearSwitchKey == "Scenario_Chapter4_Fox_BattleClear")
        {
            int[] itemList = { 5001, 5002, 5003, 5004, 5005, 5006, 5007, 5008 };
            foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
            {
                using (new GridInventory.Permission(playerSpawner.PlayerAvatar.Inventory))
                {
                    foreach (int itemID in itemList)
                    {
                        var itemEntity = ItemDatabase.FindItemById(itemID);
                        if (itemEntity && playerSpawner.PlayerAvatar.Inventory.HasItem(itemEntity, out sbyte x, out sbyte y, out sbyte quantity))
                        {
                            playerSpawner.PlayerAvatar.Inventory.ForceRemoveItem(x, y);
                        }
                    }
                }
            }
        }

        // Sent last; hasReward tells clients whether to flash the screen.
        RpcClear(hasReward);
    }

    // 네트워크 오브젝트가 아닌 보상 생성
    [ClientRpc]
    void RpcCreateNonNetReward(int rewardIdx, int randomID)
    {
        // Parented to this zone, unlike the networked reward. Every IRandomID here receives the
        // same value.
        GameObject instance = GameObject.Instantiate(rewardPrefabs[rewardIdx], transform.position + (Vector3)rewardPosition, Quaternion.identity, transform);

        var randomIDs = instance.GetComponents<IRandomID>();
        foreach (var randomID2 in randomIDs)
        {
            randomID2.SetRandomID(randomID);
        }
    }

    ////// Network Call //////
    [ClientRpc]
    private void RpcClear(bool hasReward)
    {
        // The destiny switch is set first; each key is skipped when null or empty.
        if (string.IsNullOrEmpty(clearDestinySwitchKey) == false)
        {
            SwitchManager.SetDestinySwitch(clearDestinySwitchKey, true, false);
        }

        if (string.IsNullOrEmpty(clearSwitchKey) == false)
        {
            SwitchManager.SetSwitch(clearSwitchKey, true);
        }

        if (createRewardSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(createRewardSound, transform.position + (Vector3)rewardPosition);
        }

        if (hasReward == true)
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.5f), 0.5f, EFlashScreenTImeType.SCALED);
    }
    ////// Network Call //////


    public XElement Export()
    {
        // rewardPrefabs, rewardPosition and the sounds are not written; rewardChance uses the
        // invariant culture, so "0.33" reads the same in any locale.
        XElement root = new XElement("battleZone");

        XElement node_clearSwitchKey = new XElement("clearSwitchKey", clearSwitchKey);
        root.Add(node_clearSwitchKey);

        XElement node_clearDestinySwitchKey = new XElement("clearDestinySwitchKey", clearDestinySwitchKey);
        root.Add(node_clearDestinySwitchKey);

        XElement node_phaseCount = new XElement("phaseCount", phaseCount.ToString());
        root.Add(node_phaseCount);

        XElement node_spawnArea = new XElement("spawnArea");
        node_spawnArea.Add(new XElement("lb", BratavexUtility.Vector2ToString(spawnArea_lb)));
        node_spawnArea.Add(new XElement("rt", BratavexUtility.Vector2ToString(spawnArea_rt)));
        root.Add(node_spawnArea);

        XElement node_spawnAreaOffset = new XElement("spawnAreaOffset");
        node_spawnAreaOffset.Add(new XElement("lb", BratavexUtility.Vector2ToString(spawnAreaOffset_lb)));
        node_spawnAreaOffset.Add(new XElement("rt", BratavexUtility.Vector2ToString(spawnAreaOffset_rt)));
        root.Add(node_spawnAreaOffset);

        XElement node_rewardChance = new XElement("rewardChance", rewardChance.ToString(CultureInfo.InvariantCulture));
        root.Add(node_rewardChance);

        return root;
    }

    public void Import(XElement element)
    {
        // Expects a parent element that contains a battleZone child, not the battleZone element
        // itself. Missing nodes leave their fields unchanged.
        var root = element.Element("battleZone");
        if (root == null)
            return;

        XElement node_clearSwitchKey = root.Element("clearSwitchKey");
        if (node_clearSwitchKey != null)
        {
            clearSwitchKey = node_clearSwitchKey.Value;
        }

        XElement node_clearDestinySwitchKey = root.Element("clearDestinySwitchKey");
        if (node_clearDestinySwitchKey != null)
        {
            clearDestinySwitchKey = node_clearDestinySwitchKey.Value;
        }

        XElement node_phaseCount = root.Element("phaseCount");
        if (node_phaseCount != null)
        {
            // Throws on non-numeric text, which leaves any later fields not yet loaded.
            phaseCount = int.Parse(node_phaseCount.Value);
        }

        XElement node_spawnArea = root.Element("spawnArea");
        if (node_spawnArea != null)
        {
            XElement node_lb = node_spawnArea.Element("lb");
            if (node_lb != null)
            {
                spawnArea_lb = BratavexUtility.ParseToVector2(node_lb.Value);
            }

            XElement node_rt = node_spawnArea.Element("rt");
            if (node_rt != null)
            {
                spawnArea_rt = BratavexUtility.ParseToVector2(node_rt.Value);
            }
        }

        XElement node_spawnAreaOffset = root.Element("spawnAreaOffset");
        if (node_spawnAreaOffset != null)
        {
            XElement node_lb = node_spawnAreaOffset.Element("lb");
            if (node_lb != null)
            {
                spawnAreaOffset_lb = BratavexUtility.ParseToVector2(node_lb.Value);
            }

            XElement node_rt = node_spawnAreaOffset.Element("rt");
            if (node_rt != null)
            {
                spawnAreaOffset_rt = BratavexUtility.ParseToVector2(node_rt.Value);
            }
        }

        XElement node_rewardChance = root.Element("rewardChance");
        if (node_rewardChance != null)
        {
            // Parsed with the same invariant culture that Export writes with.
            rewardChance = float.Parse(node_rewardChance.Value, CultureInfo.InvariantCulture);
        }
    }
}
