/*
 * Generates, from one seed, the full list of FloorData for a grassland town stage. GenerateStage
 * first fills an event-type pool up to eventCount. It then builds node floors in three passes:
 * anvil events, essential entities, and finally random normal entities. Each node is paired with a
 * hidden reward floor that shares its seed and is linked from it. The start floor, node floors,
 * reward floors, hidden essential prefab floors and the boss are gathered in that order.
 * Exploration-enabled nodes collected along the way then receive a secret room, a merchant and a
 * traveler, each picked by its own seeded random stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(fileName = "New Grassland Town Stage", menuName = "Dungeon/Stage-GrasslandTown")]
public class StageEntity_GrasslandTown : StageEntity
{
    [Header("Disturbances")]
    public string[] disturbanceList = { "MORE_HP", "MORE_DMG", "DYNAMITE", "DIFFICULTY_UP", "SUPERARMOR" };

    [Header("Difficulty (0 ~ 20)")]
    public int firstDifficulty;
    /// <summary>
    /// Inclusive upper bound of that roll, since Next is called with lastDifficulty + 1; it is also
    /// the fixed boss difficulty. With 0 and 6, each node rolls one of 0 through 6.
    /// </summary>
    public int lastDifficulty = 6;

    [Header("Node Events")]
    public GrasslandTownEventEntity[] nodeEventForAnvilFirst = new GrasslandTownEventEntity[0];
    /// <summary>
    /// Node candidates: an entity can sit in the anvil pool and also in exactly one of the
    /// essential or normal pools.
    /// </summary>
    public GrasslandTownEventEntity[] nodeEvents = new GrasslandTownEventEntity[0];
    /// <summary>
    /// Total node floors the stage aims for, counting anvil, essential and normal nodes together.
    /// </summary>
    public int eventCount = 6;
    public int eventCountToClear = 3;
    /// <summary>
    /// Event types always placed in the pool; subEventTypes supply the rest until the pool reaches
    /// eventCount.
    /// </summary>
    public EFloorMainEventType[] mainEventTypes = new EFloorMainEventType[0];
    public EFloorMainEventType[] subEventTypes = new EFloorMainEventType[0];

    [Header("Town Rebuilding")]
    public string rebuildEnvironmentKey = "TownRebuildLevel";
    public string rebuildCompleteEnvironmentKey = "IsTownRebuildCompleted";

    [Header("Quest Selection Board UI")]
    public GameObject questSelectionBoardPrefab;
    public GameObject questSelectionBoardEventPrefab;

    [Header("Boss Floor")]
    public FloorGenerator[] bossFloors = new FloorGenerator[0];

    [Header("Town Reward Floors")]
    public FloorGenerator[] townRewardFloors = new FloorGenerator[0];

    [Header("Essential Floors")]
    public FloorGenerator[] essentialFloorPrefabs = new FloorGenerator[0];

    /// <summary>
    /// The same seed yields the same floors, seeds, event types and positions, while guids come
    /// from Guid.NewGuid and differ on every call.
    /// </summary>
    public override FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance, string bossGenerateParameter, int hardModeAllBoss)
    {
        // Row value of the start floor; it is raised to 1 right after the start floor is built,
        // and the boss floor reads it.
        int nodeProgress = 0;
        // Running globalX counter: every floor created, hidden ones included, takes the next
        // value, so the start floor is 0 and the boss takes the last.
        int floorIndex = 0;
        // The four generators share the seed but advance independently, so extra draws in one
        // stream never shift the picks made by the others. For example, another HardBattle
        // disturbance or another position jitter leaves the other streams unchanged.
        System.Random random = new System.Random(seed);
        System.Random bossRandom = new System.Random(seed);
        System.Random positionRandom = new System.Random(seed);
        System.Random disturbanceRandom = new System.Random(seed);
        // The start floor sits at row 0 with the fixed firstDifficulty and no disturbance; its
        // seed is the first draw of the main stream.
        FloorData firstFloorData = new FloorData
        {
            guid = Guid.NewGuid().ToString(),
            name = firstFloor.name,
            stageName = name,
            seed = random.Next(),
            globalY = stageOrder,
            globalX = floorIndex++,
            nodeProgress = nodeProgress,
            prefabAssetId = firstFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = firstDifficulty,
            mainEventType = firstFloor.floorMainEventType,
            threatType = firstFloor.floorThreatType,
            disturbance = ""
        };

        nodeProgress++;
        // Row counter for node floors, starting at 1 just below the start floor. Each node and its
        // reward floor share one row, and the counter advances once per pair.
        int next = 1;

        List<FloorData> allFloors = new List<FloorData>()
        {
            firstFloorData
        };

        // These three lists always receive the same exploration-enabled node floors. Separate
        // copies are needed because the secret-room pass removes entries from
        // floorsWithExploration, while the merchant and traveler picks read the other two lists,
        // which stay untouched.
        List<FloorData> floorsWithExploration = new List<FloorData>();
        List<FloorData> normalRoomFloors = new List<FloorData>();
        List<FloorData> floorsOnClear = new List<FloorData>();
        List<EFloorMainEventType> mainEventList = new List<EFloorMainEventType>(mainEventTypes);
        List<EFloorMainEventType> subEventList = new List<EFloorMainEventType>(subEventTypes);

        // Shortfall between eventCount and the always-included types. With eventCount 6 and 4 main
        // types, 2 types are drawn from subEventTypes without replacement; a zero or negative
        // shortfall draws none. The loop needs at least that many sub types.
        int difference = eventCount - mainEventList.Count;

        for (int i = 0; i < difference; i++)
        {
            int index = random.Next(0, subEventList.Count);
            mainEventList.Add(subEventList[index]);
            subEventList.RemoveAt(index);
        }

        int floorsToGenerateCount = eventCount;

        List<GrasslandTownEventEntity> essentialNodeFloors = new List<GrasslandTownEventEntity>();
        List<GrasslandTownEventEntity> normalNodeFloors = new List<GrasslandTownEventEntity>();
        List<GrasslandTownEventEntity> anvilTeethFloors = new List<GrasslandTownEventEntity>();

        // The anvil pool is not exclusive, so an anvil pick is later removed from the essential
        // and normal pools to keep it from appearing twice.
        foreach (GrasslandTownEventEntity entity in nodeEvents)
        {
            if (entity.isAnvilFirstReward)
                anvilTeethFloors.Add(entity);
            if (entity.isEssential)
                essentialNodeFloors.Add(entity);
            else
                normalNodeFloors.Add(entity);
        }

        List<FloorData> nodeFloors = new List<FloorData>();
        List<FloorData> rewardFloors = new List<FloorData>();
        int forceGeneratedCount = 0;

        // Walking backwards lets RemoveAt(i) drop handled entries without skipping the next
        // element. Each Anvil entry in the pool forces one node built from an anvil-reward entity.
        for (int i = mainEventList.Count - 1; i >= 0; --i) // 이벤트 갯수
        {
            var mainEvent = mainEventList[i];
            if (mainEvent == EFloorMainEventType.Anvil)
            {
                // With no anvil-reward entities, the Anvil type is discarded from the pool and no
                // node is created for it.
                if (anvilTeethFloors.Count == 0)
                {
                    Debug.LogError("Anvil event is not compatible with any event");
                    mainEventList.RemoveAt(i);
                    continue;
                }

                int index = random.Next(0, anvilTeethFloors.Count);
                GrasslandTownEventEntity selectedEntity = anvilTeethFloors[index];
                // Drawn once and given to both the node floor and its reward floor, so the pair is
                // generated from the same seed.
                int seedValue = random.Next();
                var floorData = new FloorData
                {
                    guid = Guid.NewGuid().ToString(),
                    name = selectedEntity.floorPrefab.name,
                    stageName = name,
                    seed = seedValue,
                    globalX = floorIndex++,
                    globalY = stageOrder,
                    nodeProgress = next,
                    prefabAssetId = selectedEntity.floorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,
                    mainEventType = mainEvent,
                    threatType = selectedEntity.threatType,
                    difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                    nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                    nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                    disturbance = selectedEntity.threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(disturbanceRandom) : "",
                    questBoardEventId = selectedEntity.id,
                    isAnvilFirstReward = selectedEntity.isAnvilFirstReward
                };

                nodeFloors.Add(floorData);

                // Only exploration-enabled floors become candidates for secret rooms, the merchant
                // and the traveler.
                if (selectedEntity.floorPrefab.ExplorationActivated)
                {
                    floorsWithExploration.Add(floorData);
                    normalRoomFloors.Add(floorData);
                    floorsOnClear.Add(floorData);
                }


                // The reward floor is hidden and reachable only through the node's
                // connectionToOtherFloors entry set below. It carries the node's event type,
                // threat type and row, but no disturbance.
                FloorGenerator rewardFloor = townRewardFloors.GetRandom(random);
                var rewardFloorData = new FloorData
                {
                    guid = Guid.NewGuid().ToString(),
                    name = rewardFloor.name,
                    stageName = name,
                    seed = seedValue,
                    globalX = floorIndex++,
                    globalY = stageOrder,
                    nodeProgress = next,
                    prefabAssetId = rewardFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
                    mainEventType = mainEvent,
                    threatType = selectedEntity.threatType,
                    difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                    nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                    nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                    disturbance = "",
                    isHidden = true,
                    isAnvilFirstReward = selectedEntity.isAnvilFirstReward
                };

                rewardFloors.Add(rewardFloorData);

                floorData.connectionToOtherFloors = new string[] { rewardFloorData.guid };
                next++;
                essentialNodeFloors.Remove(selectedEntity);
                normalNodeFloors.Remove(selectedEntity);
                mainEventList.RemoveAt(i);
                forceGeneratedCount++;
            }
        }

        // Anvil nodes count toward eventCount, so they reduce the number of normal nodes still to
        // make.
        floorsToGenerateCount -= forceGeneratedCount;

        // Every essential entity left after the anvil picks always gets a node, taking a random
        // remaining event type.
        foreach (GrasslandTownEventEntity entity in essentialNodeFloors)
        {
            int index2 = random.Next(0, mainEventList.Count);
            EFloorMainEventType type = mainEventList[index2];
            mainEventList.RemoveAt(index2);
            int seedValue = random.Next();
            var floorData2 = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = entity.floorPrefab.name,
                stageName = name,
                seed = seedValue,
                globalX = floorIndex++,
                globalY = stageOrder,
                nodeProgress = next,
                prefabAssetId = entity.floorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,
                mainEventType = type,
                threatType = entity.threatType,
                difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                disturbance = entity.threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(disturbanceRandom) : "",
                questBoardEventId = entity.id,
                isAnvilFirstReward = entity.isAnvilFirstReward
            };

            nodeFloors.Add(floorData2);

            if (entity.floorPrefab.ExplorationActivated)
            {
                floorsWithExploration.Add(floorData2);
                normalRoomFloors.Add(floorData2);
                floorsOnClear.Add(floorData2);
            }


            FloorGenerator rewardFloor2 = townRewardFloors.GetRandom(random);
            var rewardFloorData2 = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = rewardFloor2.name,
                stageName = name,
                seed = seedValue,
                globalX = floorIndex++,
                globalY = stageOrder,
                nodeProgress = next,
                prefabAssetId = rewardFloor2.GetComponent<Mirror.NetworkIdentity>().assetId,
                mainEventType = type,
                threatType = entity.threatType,
                difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                disturbance = "",
                isHidden = true,
                isAnvilFirstReward = entity.isAnvilFirstReward
            };

            rewardFloors.Add(rewardFloorData2);

            floorData2.connectionToOtherFloors = new string[] { rewardFloorData2.guid };
            next++;
        }

        // Worked example: eventCount 6, one anvil node and two essential entities leave 6 - 1 - 2
        // = 3 normal nodes.
        floorsToGenerateCount -= essentialNodeFloors.Count;


        // Normal entities and event types are both drawn without replacement, so each normal node
        // pairs a distinct entity with a distinct type. The loop needs enough of each left.
        for (int i = 0; i < floorsToGenerateCount; i++)
        {
            int index3 = random.Next(0, mainEventList.Count);
            EFloorMainEventType type2 = mainEventList[index3];
            mainEventList.RemoveAt(index3);
            int index2 = random.Next(0, normalNodeFloors.Count);
            GrasslandTownEventEntity entity2 = normalNodeFloors[index2];

            normalNodeFloors.RemoveAt(index2);
            int seedValue = random.Next();
            var floorData3 = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = entity2.floorPrefab.name,
                stageName = name,
                seed = seedValue,
                globalX = floorIndex++,
                globalY = stageOrder,
                nodeProgress = next,
                prefabAssetId = entity2.floorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,
                mainEventType = type2,
                threatType = entity2.threatType,
                difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                disturbance = entity2.threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(disturbanceRandom) : "",
                questBoardEventId = entity2.id,
                isAnvilFirstReward = entity2.isAnvilFirstReward
            };

            nodeFloors.Add(floorData3);

            if (entity2.floorPrefab.ExplorationActivated)
            {
                floorsWithExploration.Add(floorData3);
                normalRoomFloors.Add(floorData3);
                floorsOnClear.Add(floorData3);
            }


            FloorGenerator rewardFloor3 = townRewardFloors.GetRandom(random);
            var rewardFloorData3 = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = rewardFloor3.name,
                stageName = name,
                seed = seedValue,
                globalX = floorIndex++,
                globalY = stageOrder,
                nodeProgress = next,
                prefabAssetId = rewardFloor3.GetComponent<Mirror.NetworkIdentity>().assetId,
                mainEventType = type2,
                threatType = entity2.threatType,
                difficulty = random.Next(firstDifficulty, lastDifficulty + 1),
                nodeAnchoredPositionX = positionRandom.Next(-15, 15),
                nodeAnchoredPositionY = next * -distanceBetweenNodes + positionRandom.Next(-15, 15),
                disturbance = "",
                isHidden = true,
                isAnvilFirstReward = entity2.isAnvilFirstReward
            };

            rewardFloors.Add(rewardFloorData3);

            floorData3.connectionToOtherFloors = new string[] { rewardFloorData3.guid };
            next++;
        }

        // mapRandom is seeded with its own offset, so the shuffle does not depend on how many
        // draws the main stream has made.
        System.Random mapRandom = new System.Random(seed + 97);
        nodeFloors.Shuffle(mapRandom);
        // The resulting order is start floor, node floors, their reward floors, essential prefab
        // floors, then the boss. globalX values were assigned at creation and do not follow this
        // order.
        allFloors.AddRange(nodeFloors);
        allFloors.AddRange(rewardFloors);

        foreach (FloorGenerator preFloor in essentialFloorPrefabs)
        {
            // These floors get no difficulty, event type or threat type here, only a seed from the
            // main stream.
            FloorData preFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = preFloor.name,
                stageName = name,
                seed = random.Next(),
                prefabAssetId = preFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
                hasTraveler = false,
                isHidden = true,
                globalY = stageOrder,
                globalX = floorIndex++,
                nodeProgress = -1,
                nodeAnchoredPositionX = -1280f,
                nodeAnchoredPositionY = 0,
                disturbance = ""
            };

            allFloors.Add(preFloorData);
        }

        FloorGenerator bossFloor = bossFloors.GetRandom(bossRandom);
        // Boss difficulty is fixed at lastDifficulty rather than rolled, and its anchor is centred
        // at X 0.
        FloorData bossFloorData = new FloorData
        {
            guid = Guid.NewGuid().ToString(),
            name = bossFloor.name,
            stageName = name,
            seed = random.Next(),
            globalY = stageOrder,
            globalX = floorIndex++,
            nodeProgress = nodeProgress,
            prefabAssetId = bossFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = lastDifficulty,
            mainEventType = bossFloor.floorMainEventType,
            threatType = bossFloor.floorThreatType,
            nodeAnchoredPositionX = 0,
            nodeAnchoredPositionY = nodeProgress * -distanceBetweenNodes + positionRandom.Next(-15, 15),
            disturbance = ""
        };
        allFloors.Add(bossFloorData);
        // The town leads to every node (and to the boss once eventCountToClear of them are cleared,
        // ClearEvent); each reward floor leads back to the town.
        firstFloorData.connectionToOtherFloors = nodeFloors.Select(floor => floor.guid).ToArray();
        rewardFloors.ForEach(floor => floor.connectionToOtherFloors = new[] { firstFloorData.guid });


        System.Random hiddenRandom = new System.Random(seed + 1000);
        // The secret-room count is the keyword constant capped by the number of
        // exploration-enabled floors. With a constant of 2 and only one such floor, one room is
        // hidden.
        var roomCountToHide =
            Mathf.Min(KeywordDatabase.GetConstValue("grasslandTownStageHiddenRoomFloorCount", true), floorsWithExploration.Count);
        for (int i = 0; i < roomCountToHide; i++)
        {
            // Picking and then removing the floor gives each chosen floor at most one secret room.
            int index = hiddenRandom.Next(0, floorsWithExploration.Count);
            var selectedFloorData = floorsWithExploration[index];
            floorsWithExploration.RemoveAt(index);
            selectedFloorData.hiddenRoomCount = 1;
            Debug.Log($"비밀방 생성 : {selectedFloorData.nodeProgress}, {selectedFloorData.mainEventType}");
        }

        System.Random merchantRandom = new System.Random(seed + 99);
        // No merchant is placed when no exploration-enabled node exists. The chosen floor may also
        // be one that received a secret room.
        if (normalRoomFloors.Count > 0)
        {
            FloorData selectedFloorData = normalRoomFloors.GetRandom(merchantRandom);
            // Type 2 is chosen only when a DungeonManager instance exists and its environment
            // holds a positive RedMerchant value. Otherwise, including when Instance is null, type
            // 1 is used.
            if (
                DungeonManager.Instance != null &&
                DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out var redMerchant)
                && redMerchant > 0
                )
            {
                selectedFloorData.generateMerchantType = 2;
            }
            else
            {
                selectedFloorData.generateMerchantType = 1;
            }
        }

        //여행사 생성
        System.Random travelerRandom = new System.Random(seed + 98);
        // The traveler uses its own seed offset and draws from the same set of floors, so it may
        // land on the merchant's floor or on a secret-room floor.
        if (floorsOnClear.Count > 0)
        {
            FloorData selectedFloorData = floorsOnClear.GetRandom(travelerRandom);
            selectedFloorData.hasTraveler = true;
        }


        // The start floor is always element 0 and the boss always the last element of the returned
        // array.
        return allFloors.ToArray();
    }

    /// <summary>
    /// An event's floor was cleared: the town leads to it no more, and leads to the boss once
    /// eventCountToClear of the stage's events are cleared; the run's save keeps the town's ways.
    /// </summary>
    public void ClearEvent(DungeonManager dungeon, FloorData eventFloor)
    {
        List<FloorData> floors = dungeon.GetAllFloorInStage(name);
        FloorData town = floors.First(floor => floor.name == firstFloor.name);
        List<string> connections = town.connectionToOtherFloors.Where(guid => guid != eventFloor.guid).ToList();
        FloorData boss = floors.First(floor => bossFloors.Any(bossFloor => bossFloor.name == floor.name));
        if (floors.Count(floor => floor.questBoardEventId != "" && !connections.Contains(floor.guid)) >= eventCountToClear && !connections.Contains(boss.guid))
        {
            connections.Add(boss.guid);
        }
        town.connectionToOtherFloors = connections.ToArray();
        dungeon.generatedFloors[town.guid] = town;
        SaveManager.CurrentRun.SetString($"Floor{dungeon.generatedFloors.Keys.ToList().IndexOf(town.guid)}", Newtonsoft.Json.JsonConvert.SerializeObject(town));
    }
}
