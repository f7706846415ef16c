/*
 * Builds the complete FloorData list for one stage of the branching map from a seed. The first
 * floor goes in slot 0 of a per-step table. Each configured step then rolls a number of choices,
 * draws node types from its event and threat pools, and places them with jittered screen positions
 * and a difficulty that ramps toward lastDifficulty. Once every step exists, later passes resolve
 * Unknown nodes into unique or normal events, swap in unique prefabs, and lay merchants, hidden
 * rooms and one mini-boss onto floors already built. Each pass removes its picks from the pools
 * that later passes draw on. Finally every floor is linked to every floor of the next step, and
 * hidden always-available floors are appended without links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

// FloorGenerator 스크립트에서 floor 생성... 여기서는 연결 부분..
public class StageEntity_Infinity : StageEntity
{
    /// <summary>
    /// Difficulty of the first floor and the base of the ramp; each step's difficulty is computed
    /// as an offset above it, so step 0 gets firstDifficulty + 1.
    /// </summary>
    [Header("Difficulty (0 ~ 20)")]
    public int firstDifficulty = 0;

    // 각 스테이지별 기적 생성 여부 다르게? tower3에서부터 생성...
    public override FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance, string bossGenerateParameter, int hardModeAllBoss)
    {
        // Floors whose prefab has exploration active; the hidden-room pass draws from this list,
        // and the merchant and unique-prefab passes take floors back out of it.
        List<FloorData> explorationFloors = new List<FloorData>();
        // Candidate pool for the mini-boss: every node from steps that allow traveler encounters,
        // plus exploration nodes from the second step on.
        List<FloorData> nodesAppearAfterMiniBoss = new List<FloorData>();
        // threat 별로 모든 노드 나열
        Dictionary<EFloorThreatType, List<FloorGenerator>> dictByThreat = new Dictionary<EFloorThreatType, List<FloorGenerator>>();
        // Prefabs keyed by threat and then by main event, used only for step nodes whose fixedPool
        // flag is set; the random pool above is keyed by threat alone.
        Dictionary<EFloorThreatType, Dictionary<EFloorMainEventType, List<FloorGenerator>>> fixedPool = new Dictionary<EFloorThreatType, Dictionary<EFloorMainEventType, List<FloorGenerator>>>();
        // Every threat and every threat/event pair gets a list up front, so the later lookups
        // never fail on a missing key.
        foreach(EFloorThreatType threatType in Enum.GetValues(typeof(EFloorThreatType)))
        {
            dictByThreat[threatType] = new List<FloorGenerator>();
            fixedPool[threatType] = new Dictionary<EFloorMainEventType, List<FloorGenerator>>();
            foreach(EFloorMainEventType eventType in Enum.GetValues(typeof(EFloorMainEventType)))
            {
                fixedPool[threatType][eventType] = new List<FloorGenerator>();
            }
        }

        foreach (GameObject o in randomEventFloorPrefabs)
        {
            // Each prefab here is expected to carry a FloorGenerator, because its threat and event
            // types are read from that component without a null check.
            FloorGenerator g = o.GetComponent<FloorGenerator>();
            dictByThreat[g.floorThreatType].Add(g);
        }
        foreach (GameObject o in fixedEventFloorPrefabs)
        {
            FloorGenerator g = o.GetComponent<FloorGenerator>();
            fixedPool[g.floorThreatType][g.floorMainEventType].Add(g);
        }

        int nodeX = 0;
        // The five generators share one seed, but each serves a single purpose: choice picks,
        // position shuffles, per-floor seeds, position jitter or disturbances. Each therefore
        // follows its own fixed sequence, and extra draws on one do not shift the others.
        var rand1_explore = new System.Random(seed);
        var rand2_explore = new System.Random(seed);
        var rand3_explore = new System.Random(seed);
        var rand4_explore = new System.Random(seed);
        var rand5_exploration = new System.Random(seed);

        // The first floor keeps nodeProgress 0 and the raw firstDifficulty, and its anchored
        // position is not set here.
        FloorData firstFloorData = new FloorData()
        {
            guid = Guid.NewGuid().ToString(),
            name = firstFloor.name,
            stageName = this.name,
            seed = rand3_explore.Next(),
            globalY = stageOrder,
            globalX = nodeX++,
            nodeProgress = 0,
            prefabAssetId = firstFloor.GetComponent<NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = firstDifficulty,
            mainEventType = firstFloor.floorMainEventType,
            threatType = firstFloor.floorThreatType,
            disturbance = ""
        };
        List<FloorData> _allNodeData = new List<FloorData>() { firstFloorData };

        // An unlock counts if any listed player qualifies: a TABLET custom stat above zero unlocks
        // Enchant and StoneTablet, and maxRerollDice above zero unlocks Dice.
        bool hasTablet = false;
        bool hasDice = false;
        foreach (PlayerSpawner ps in PlayerSpawner.MultiplayerList)       //enhanced의 필요를 위해서..
        {
            hasTablet = hasTablet || ps.PlayerAvatar.GetCustomStat(ECustomStat.TABLET) > 0;
            if (ps.PlayerAvatar.maxRerollDice > 0)
                hasDice = true;
        }


        // Range Calculate
        List<EFloorMainEventType> adjustedNormalEvents = new List<EFloorMainEventType>();
        // adjustedNormalEvents is the fallback pool for Unknown nodes left over once the unique
        // events run out; Enchant, StoneTablet and Dice stay out of it until a player has unlocked
        // them.
        foreach (EFloorMainEventType e in unknownNormalEvents)
        {
            if ((e == EFloorMainEventType.Enchant || e == EFloorMainEventType.StoneTablet) && !hasTablet)
            {
                Debug.Log("표준 이벤트 조정 : 석판&인챈트 노드는 첫번째 죽음 컷씬 이후 나와야 하므로 넘어감");
                continue;
            }
            if (e == EFloorMainEventType.Dice && !hasDice)
            {
                Debug.Log("표준 이벤트 조정 : 주사위 노드는 리롤 운명각인 이후 나와야 하므로 넘어감");
                continue;
            }
            adjustedNormalEvents.Add(e);
        }



        // 유니크 이벤트들 풀 관리.
        Dictionary<EFloorMainEventType, List<FloorGenerator>> dictUnique = new Dictionary<EFloorMainEventType, List<FloorGenerator>>();
        // Unique-room prefabs grouped by the main event they represent; after events are assigned,
        // a node's prefab is swapped for one matching its new event.
        foreach (FloorGenerator gen in uniqueFloorPrefabs)
        {
            if (!dictUnique.ContainsKey(gen.floorMainEventType))
            {
                dictUnique[gen.floorMainEventType] = new List<FloorGenerator>();
            }
            dictUnique[gen.floorMainEventType].Add(gen);
        }




        List<FloorData> generalFloors = new List<FloorData>();
        // unknownNodes holds floors created with the Unknown event that still wait for a real one;
        // uniqueNodes collects those that received a unique event.
        List<FloorData> unknownNodes = new List<FloorData>();
        List<FloorData> uniqueNodes = new List<FloorData>();


        int stepCount = steps.Length;
        // One slot more than there are steps: slot 0 holds the first floor and step w's floors go
        // to slot w + 1, which is also their nodeProgress.
        List<FloorData>[] generalFloorsPerStep = new List<FloorData>[stepCount + 1];
        for (int i = 0; i < generalFloorsPerStep.Length; i++)
        {
            generalFloorsPerStep[i] = new List<FloorData>();
        }
        // 0번 : 첫방 추가
        generalFloorsPerStep[0].Add(firstFloorData);

        for (int w = 0; w < steps.Length; w++)
        {
            Debug.Log("Create Step : " + w);
            // The divisor is clamped to 1 so that a single-step stage does not divide by zero; per
            // then runs from 0 to 1 across the steps.
            int mLastStepOrder = steps.Length - 1;
            if (mLastStepOrder <= 0)
                mLastStepOrder = 1;
            float per = w / (float)(mLastStepOrder);
            // Worked example: firstDifficulty 0, lastDifficulty 6 and four steps give per values
            // of 0, 1/3, 2/3 and 1. ceil(5 × per) + 1 then yields 1, 3, 5 and 6. With two or more
            // steps the last step lands exactly on lastDifficulty.
            var currentStepDifficulty = Mathf.CeilToInt((lastDifficulty - 1f - firstDifficulty) * per + firstDifficulty) + 1;

            // Random.Next excludes its upper bound, so the +1 makes choiceMax reachable.
            int choiceCount = rand1_explore.Next(steps[w].choiceMin, steps[w].choiceMax + 1);



            // The step's event list is filtered with the same unlock rules as the normal pool, and
            // Sapphire additionally requires createMiracle.
            List<EFloorMainEventType> possibleMainEventList = new List<EFloorMainEventType>();
            foreach (EFloorMainEventType ev in steps[w].possibleMainEvents)
            {
                if (ev == EFloorMainEventType.Enchant || ev == EFloorMainEventType.StoneTablet)
                {
                    if (!hasTablet)
                    {
                        Debug.Log("랜덤 이벤트 제거 : 석판&인챈트 노드는 운명각인 이후 나와야 하므로 넘어감");
                        continue;
                    }
                }
                if (ev == EFloorMainEventType.Dice)
                {
                    if (!hasDice)
                    {
                        Debug.Log("랜덤 이벤트 제거 : 주사위 노드는 리롤 운명각인 이후 나와야 하므로 넘어감");
                        continue;
                    }
                }
                if (ev == EFloorMainEventType.Sapphire && !createMiracle)
                {
                    Debug.Log("랜덤 이벤트 제거 : 기적 노드가 없으면 사파이어 노드도 생성 안됨");
                    continue;
                }
                possibleMainEventList.Add(ev);
            }

            // matchEvents are copied as they are, keeping their own threat, fixedPool and
            // essential flags. Each filtered event then adds one node with a threat drawn from
            // possibleThreats, and only Unknown events are marked essential.
            List<EFloorNodeType> candidateNodes =
                new List<EFloorNodeType>(steps[w].matchEvents);
            foreach (EFloorMainEventType ev in possibleMainEventList)
            {
                candidateNodes.Add(new EFloorNodeType()
                {
                    ev = ev,
                    threat = steps[w].possibleThreats.GetRandom(rand1_explore),
                    fixedPool = false,
                    essential = (ev == EFloorMainEventType.Unknown),
                });
            }
            // Essential nodes are drawn before any random ones, so every essential node appears as
            // long as choiceCount is large enough.
            List<EFloorNodeType> randomCandidate = new List<EFloorNodeType>();
            List<EFloorNodeType> essentialCandidate = new List<EFloorNodeType>();
            foreach (var v in candidateNodes)
            {
                if (v.essential)
                    essentialCandidate.Add(v);
                else
                    randomCandidate.Add(v);
            }

            var totalCnt = essentialCandidate.Count + randomCandidate.Count;
            // Each pick removes its node from the pool, so choiceCount is capped at the pool size.
            if (choiceCount > totalCnt)
            {
                Debug.LogWarning($"스텝 생성 문제 {w} : 선택지가 노드 풀 개수보다 많습니다.");
                choiceCount = totalCnt;
            }

            // 이벤트 선택지 개수에 따라 positionX를 다르게 해줌 (1,2,3,4 선택지 -> 중앙 1,2,3,4개 경로)
            float medianIndex = (choiceCount - 1) / 2f;

            // Slots are centred on zero, 160 apart, with jitter from -20 to 19. For example, three
            // choices give roughly -160, 0 and 160, and four give -240, -80, 80 and 240.
            List<float> posXList = new List<float>();
            for (int c = 0; c < choiceCount; c++)
            {
                float middle = c - medianIndex;
                if (choiceCount <= 1)
                { middle = 0; }
                posXList.Add(middle * 160 + rand4_explore.Next(-20, 20));
            }
            // The slot list is shuffled on its own generator, so a node's horizontal place does
            // not follow its pick order.
            posXList.Shuffle(rand2_explore);

            List<FloorData> currStepDatas = new List<FloorData>();
            for (int i = 0; i < choiceCount; i++)
            {
                // 레벨 디자인 강제
                EFloorNodeType node;
                // Picks are made without replacement: the chosen node is removed from its list, so
                // the same entry cannot fill two choices in one step.
                if (essentialCandidate.Count > 0)
                {
                    int idx = rand1_explore.Next(0, essentialCandidate.Count);
                    node = essentialCandidate[idx];
                    essentialCandidate.RemoveAt(idx);
                }
                else if (randomCandidate.Count == 0)
                {
                    // When both pools are empty, the slot is filled with a plain EXP battle node.
                    Debug.LogWarning($"스텝 생성 문제 {w} : 랜덤 노드 풀이 비어있습니다.");
                    node = new EFloorNodeType()
                    {
                        ev = EFloorMainEventType.EXP,
                        threat = EFloorThreatType.Battle,
                        fixedPool = false,
                        essential = (false),
                    };
                }
                else
                {
                    int idx = rand1_explore.Next(0, randomCandidate.Count);
                    node = randomCandidate[idx];
                    randomCandidate.RemoveAt(idx);
                }

                EFloorThreatType threatType = node.threat;
                EFloorMainEventType mainEvent = node.ev;

                FloorGenerator g;
                // Fixed-pool nodes keep their threat. Only random-pool Battle nodes are upgraded
                // to HardBattle under enhancedDisturbance, and the upgraded threat is the one
                // stored on the node and the one that decides whether it gets a disturbance.
                if (node.fixedPool)
                    g = fixedPool[threatType][mainEvent].GetRandom(rand1_explore);
                else
                {
                    if (enhancedDisturbance && threatType == EFloorThreatType.Battle)
                        threatType = EFloorThreatType.HardBattle;
                    g = dictByThreat[threatType].GetRandom(rand1_explore);
                }

                // When no prefab is found, the slot is retried: i steps back so another node is
                // drawn, and the node just tried has already left its pool.
                if (!g)
                {
                    i--;
                    continue;
                }

                // Clamp access keeps the index inside the slot list.
                var posX = posXList.SafeRandomAccess(i, ArrayExtensions.ERandomAccessType.Clamp);
                // globalX is a running counter across every floor of the stage, including the
                // first and the hidden floors, so no two floors share it. Y moves down by
                // distanceBetweenNodes per step, with -15 to 14 of jitter.
                FloorData node_go = new FloorData()
                {
                    guid = Guid.NewGuid().ToString(),
                    name = g.name,
                    stageName = this.name,
                    seed = rand3_explore.Next(),
                    globalX = nodeX++,
                    globalY = stageOrder,
                    nodeProgress = w + 1,
                    prefabAssetId = g.GetComponent<NetworkIdentity>().assetId,
                    mainEventType = mainEvent,
                    threatType = threatType,
                    hasTraveler = false,
                    difficulty = currentStepDifficulty,

                    nodeAnchoredPositionX = posX,
                    nodeAnchoredPositionY = (w + 1) * -(distanceBetweenNodes) + rand4_explore.Next(-15, 15),
                    disturbance = (threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(rand5_exploration) : "")
                };


                // Nodes from steps that allow traveler encounters join the mini-boss pool whether
                // or not they use exploration.
                if (steps[w].allowTravelersEncounter)
                {
                    nodesAppearAfterMiniBoss.Add(node_go);
                }

                // Exploration floors feed the hidden-room pool and, from the second step on, the
                // mini-boss pool. Other floors get generateMerchantType -1, which also keeps the
                // merchant pass from placing a merchant on them.
                if (g.ExplorationActivated)
                {
                    explorationFloors.Add(node_go);
                    if (w >= 1)
                        nodesAppearAfterMiniBoss.Add(node_go);
                }
                else
                    node_go.generateMerchantType = -1; // 대신 방문하면 바로 상인 등장

                // These floors keep Unknown as their event until the assignment pass below
                // replaces it.
                if (mainEvent == EFloorMainEventType.Unknown)
                {
                    unknownNodes.Add(node_go);
                }

                _allNodeData.Add(node_go);
                currStepDatas.Add(node_go);
                generalFloorsPerStep[w + 1].Add(node_go);
            }
        }



        for (int w = steps.Length; w < stepCount; w++)
        {
            Debug.Log("Create Step After main" + w);
            var currentStepDifficulty = lastDifficulty;

            int choiceCount = 3;
            List<EFloorMainEventType> possibleMainEventList = new List<EFloorMainEventType>();
            possibleMainEventList.Add(EFloorMainEventType.Dice);
            possibleMainEventList.Add(EFloorMainEventType.Enchant);
            possibleMainEventList.Add(EFloorMainEventType.Money);
            possibleMainEventList.Add(EFloorMainEventType.EXP);
            possibleMainEventList.Add(EFloorMainEventType.Charm);
            possibleMainEventList.Add(EFloorMainEventType.StoneTablet);
            possibleMainEventList.Add(EFloorMainEventType.Sapphire);
            possibleMainEventList.Add(EFloorMainEventType.Miracle);
            possibleMainEventList.Add(EFloorMainEventType.Anvil);

            List<EFloorNodeType> candidateNodes = new List<EFloorNodeType>();
            foreach (EFloorMainEventType ev in possibleMainEventList)
            {
                candidateNodes.Add(new EFloorNodeType()
                {
                    ev = ev,
                    threat = EFloorThreatType.Battle,
                    fixedPool = false,
                    essential = false
                });
            }
            List<EFloorNodeType> randomCandidate = new List<EFloorNodeType>();
            List<EFloorNodeType> essentialCandidate = new List<EFloorNodeType>();
            foreach (var v in candidateNodes)
            {
                if (v.essential)
                    essentialCandidate.Add(v);
                else
                    randomCandidate.Add(v);
            }

            var totalCnt = essentialCandidate.Count + randomCandidate.Count;
            if (choiceCount > totalCnt)
            {
                Debug.LogWarning($"스텝 생성 문제 {w} : 선택지가 노드 풀 개수보다 많습니다.");
                choiceCount = totalCnt;
            }

            // 이벤트 선택지 개수에 따라 positionX를 다르게 해줌 (1,2,3,4 선택지 -> 중앙 1,2,3,4개 경로)
            float medianIndex = (choiceCount - 1) / 2f;

            List<float> posXList = new List<float>();
            for (int c = 0; c < choiceCount; c++)
            {
                float middle = c - medianIndex;
                if (choiceCount <= 1)
                { middle = 0; }
                posXList.Add(middle * 160 + rand4_explore.Next(-20, 20));
            }
            posXList.Shuffle(rand2_explore);

            List<FloorData> currStepDatas = new List<FloorData>();
            for (int i = 0; i < choiceCount; i++)
            {
                // 레벨 디자인 강제
                EFloorNodeType node;
                if (essentialCandidate.Count > 0)
                {
                    int idx = rand1_explore.Next(0, essentialCandidate.Count);
                    node = essentialCandidate[idx];
                    essentialCandidate.RemoveAt(idx);
                }
                else if (randomCandidate.Count == 0)
                {
                    Debug.LogWarning($"스텝 생성 문제 {w} : 랜덤 노드 풀이 비어있습니다.");
                    node = new EFloorNodeType()
                    {
                        ev = EFloorMainEventType.EXP,
                        threat = EFloorThreatType.Battle,
                        fixedPool = false,
                        essential = (false),
                    };
                }
                else
                {
                    int idx = rand1_explore.Next(0, randomCandidate.Count);
                    node = randomCandidate[idx];
                    randomCandidate.RemoveAt(idx);
                }

                EFloorThreatType threatType = node.threat;
                EFloorMainEventType mainEvent = node.ev;

                FloorGenerator g;
                if (node.fixedPool)
                    g = fixedPool[threatType][mainEvent].GetRandom(rand1_explore);
                else
                {
                    if (enhancedDisturbance && threatType == EFloorThreatType.Battle)
                        threatType = EFloorThreatType.HardBattle;
                    g = dictByThreat[threatType].GetRandom(rand1_explore);
                }

                if (!g)
                {
                    i--;
                    continue;
                }

                var posX = posXList.SafeRandomAccess(i, ArrayExtensions.ERandomAccessType.Clamp);
                FloorData node_go = new FloorData()
                {
                    guid = Guid.NewGuid().ToString(),
                    name = g.name,
                    stageName = this.name,
                    seed = rand3_explore.Next(),
                    globalX = nodeX++,
                    globalY = stageOrder,
                    nodeProgress = w + 1,
                    prefabAssetId = g.GetComponent<NetworkIdentity>().assetId,
                    mainEventType = mainEvent,
                    threatType = threatType,
                    hasTraveler = false,
                    difficulty = currentStepDifficulty,

                    nodeAnchoredPositionX = posX,
                    nodeAnchoredPositionY = (w + 1) * -(distanceBetweenNodes) + rand4_explore.Next(-15, 15),
                    disturbance = (threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(rand5_exploration) : "")
                };


                if (g.ExplorationActivated)
                {
                    explorationFloors.Add(node_go);
                    if (w >= 1)
                        nodesAppearAfterMiniBoss.Add(node_go);
                }
                else
                    node_go.generateMerchantType = -1; // 대신 방문하면 바로 상인 등장

                if (mainEvent == EFloorMainEventType.Unknown)
                {
                    unknownNodes.Add(node_go);
                }

                _allNodeData.Add(node_go);
                currStepDatas.Add(node_go);
                generalFloorsPerStep[w + 1].Add(node_go);
            }
        }

        // Unique events are tried first. When there are fewer Unknown nodes than unique
        // candidates, MaxHP is dropped from the candidates.
        List<EFloorMainEventType> candidates = new List<EFloorMainEventType>(unknownUniqueEvents);
        if (unknownNodes.Count < candidates.Count)
        {
            Debug.LogWarning($"unknownNodes.Count({unknownNodes.Count}) < uniqueCandidates.Count({candidates.Count})");
            candidates.Remove(EFloorMainEventType.MaxHP);
        }

        // 유니크 이벤트 생성
        var rand_uniqueEvents = new System.Random(seed);
        // Every pass either uses up one unique candidate or resolves one Unknown node. A skipped
        // candidate has already been removed, and the else branch always removes a node, so the
        // loop ends.
        while (unknownNodes.Count > 0)
        {
            if (candidates.Count > 0)
            {
                int randomEventIdx = rand_uniqueEvents.Next(0, candidates.Count);
                EFloorMainEventType newEvent = candidates[randomEventIdx];
                candidates.RemoveAt(randomEventIdx);
                // Miracle needs createMiracle and a saved DeathCount of at least 2. Anvil needs
                // createAnvil. Enchant, StoneTablet and Sapphire follow the same rules as the step
                // pools.
                if (newEvent == EFloorMainEventType.Miracle)
                {
                    if (!createMiracle)
                        continue;
                    int deathCount = SaveManager.Current.GetInt("DeathCount", 0);
                    if (deathCount < 2)
                    {
                        continue; //운명각인 묶였는디
                    }

                }
                if (newEvent == EFloorMainEventType.Enchant || newEvent == EFloorMainEventType.StoneTablet)
                {
                    if (!hasTablet)
                    {
                        Debug.Log("유니크 이벤트 제거 : 석판&인챈트 노드는 운명각인 이후 나와야 하므로 넘어감");
                        continue;
                    }
                }
                if (newEvent == EFloorMainEventType.Sapphire && !createMiracle)
                {
                    Debug.Log("유니크 이벤트 제거 : 기적 노드가 없으면 사파이어 노드도 생성 안됨");
                    continue;
                }
                if (newEvent == EFloorMainEventType.Anvil && !createAnvil)
                    continue;      //대장장이 옿 풐었음


                // A surviving unique event goes to a random Unknown node, which is also queued for
                // the prefab swap.
                int randomUnknownIdx = rand_uniqueEvents.Next(0, unknownNodes.Count);
                FloorData uniqueNode = unknownNodes[randomUnknownIdx];
                uniqueNode.mainEventType = newEvent;
                unknownNodes.RemoveAt(randomUnknownIdx);
                uniqueNodes.Add(uniqueNode);
            }
            else
            {
                // Once the unique events run out, each leftover Unknown node gets a normal event.
                // Events already on floors of the same step are removed first; List.Remove drops
                // one occurrence per floor. If nothing is left, a repeat drawn from the full list
                // is allowed.
                var newAdjustedNormalEvents = adjustedNormalEvents.ToList();  //개조해서 새로운거 만들 건 아니지만, 방어적 코드화
                int randomUnknownIdx = rand_uniqueEvents.Next(0, unknownNodes.Count);
                int nodeProgress = unknownNodes[randomUnknownIdx].nodeProgress;
                if (nodeProgress < generalFloorsPerStep.Length)
                {
                    foreach (var node in generalFloorsPerStep[nodeProgress])
                    {
                        newAdjustedNormalEvents.Remove(node.mainEventType);   // 같은 층에 있는 이벤트 중복방지
                    }
                }
                if (newAdjustedNormalEvents.Count > 0)
                {
                    unknownNodes[randomUnknownIdx].mainEventType = newAdjustedNormalEvents.GetRandom(rand_uniqueEvents);
                    unknownNodes.RemoveAt(randomUnknownIdx);
                }
                else
                {
                    Debug.Log("adjustedNormalEvents 후보가 없으므로 중복 노드 처리");
                    unknownNodes[randomUnknownIdx].mainEventType = adjustedNormalEvents.GetRandom(rand_uniqueEvents);
                    unknownNodes.RemoveAt(randomUnknownIdx);
                }
            }
        }


        // 이벤트 받았으면 프리팹 바꿔주기
        var rand_uniquePrefab = new System.Random(seed + 22);
        // Only nodes that received a unique event with an entry in dictUnique are swapped. The new
        // prefab's name, asset id and threat are copied over. A non-exploration prefab also clears the
        // disturbance, marks the node as a no-merchant floor and takes it out of the hidden-room
        // and mini-boss pools.
        foreach (FloorData node in uniqueNodes)
        {
            if (dictUnique.ContainsKey(node.mainEventType))
            {
                var nodeChangedTo = dictUnique[node.mainEventType].GetRandom(rand_uniquePrefab);
                var nodeChangedToGenerator = nodeChangedTo.GetComponent<FloorGenerator>();

                node.name = nodeChangedTo.name;
                node.prefabAssetId = nodeChangedTo.GetComponent<NetworkIdentity>().assetId;
                node.threatType = nodeChangedToGenerator.floorThreatType;
                if (!nodeChangedToGenerator.ExplorationActivated)
                {
                    node.disturbance = "";
                    node.generateMerchantType = -1;
                    explorationFloors.Remove(node);
                    nodesAppearAfterMiniBoss.Remove(node);
                }
            }
        }

        // Each later pass has its own generator, seeded at a different offset from the seed, so
        // adding or removing draws in one pass leaves the other passes' picks unchanged.
        var randMerchant = new System.Random(seed + 99);
        for (int i = 0; i < steps.Length; i++)
        {
            // One random floor of each includeMerchant step is tried. If it is marked -1, no
            // merchant is placed for that step and no other floor is tried.
            if (steps[i].includeMerchant && generalFloorsPerStep[i + 1].Count > 0)
            {
                var floor = generalFloorsPerStep[i + 1].GetRandom(randMerchant);
                // 바위/일반 노드만 상인 포함
                if (floor.generateMerchantType >= 0)
                {
                    // A positive RedMerchant value in the dungeon environment selects merchant
                    // type 2; otherwise the merchant is type 1.
                    if (DungeonManager.Instance && DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out int v) && v > 0)
                    {
                        floor.generateMerchantType = 2;
                    }
                    else
                    {
                        floor.generateMerchantType = 1;      //일반 상인
                    }
                    // The merchant floor leaves the hidden-room and mini-boss pools before those
                    // passes draw from them.
                    explorationFloors.Remove(floor);
                    nodesAppearAfterMiniBoss.Remove(floor);
                }
            }
        }


        var randHidden = new System.Random(seed + 1000);
        // At most two draws are made, fewer if there are fewer exploration floors, and each drawn
        // floor gets hiddenRoomCount 1.
        int cnt = Mathf.Min(2, explorationFloors.Count);
        for (int i = 0; i < cnt; i++)
        {
            int idx = randHidden.Next(0, explorationFloors.Count);
            FloorData explorationNode = explorationFloors[idx];
            explorationFloors.RemoveAt(idx);
            nodesAppearAfterMiniBoss.Remove(explorationNode);
            explorationNode.hiddenRoomCount = 1;
            Debug.Log($"비밀방 생성 : {explorationNode.nodeProgress}, {explorationNode.mainEventType}");
        }


        var rand_miniboss = new System.Random(seed + 1500);

        // One candidate becomes the mini-boss: its threat becomes MiniBoss, its disturbance is
        // cleared and its prefab is replaced from minibossFloorPrefabs, while its event,
        // difficulty and position stay.
        if (createMiniBossNode && nodesAppearAfterMiniBoss.Count > 0) //3스테에선 미니보스 X
        {
            var node = nodesAppearAfterMiniBoss.GetRandom(rand_miniboss);
            node.threatType = EFloorThreatType.MiniBoss;
            node.disturbance = "";
            GameObject miniBossPrefab = minibossFloorPrefabs.GetRandom(rand_miniboss);
            node.name = miniBossPrefab.name;
            node.prefabAssetId = miniBossPrefab.GetComponent<NetworkIdentity>().assetId;
        }

        // 다 만들어지면 연결 관계(guid) 정하기
        for (int i = 0; i < generalFloorsPerStep.Length - 1; i++)
        {
            // Every floor in slot i links to every floor in slot i + 1, so any choice can lead to
            // any choice of the next step. The outer loop stops before the last slot, so floors
            // there get no outgoing links here.
            for (int node = 0; node < generalFloorsPerStep[i].Count; node++)
            {
                List<string> nextNodeGUIDs = new List<string>();
                foreach (var nextFloor in generalFloorsPerStep[i + 1])
                {
                    nextNodeGUIDs.Add(nextFloor.guid);
                }
                generalFloorsPerStep[i][node].connectionToOtherFloors = nextNodeGUIDs.ToArray();
            }
        }


        // Datas for essential Floors
        foreach (FloorGenerator g in essentialFloorPrefabs)
        {
            // Always-available floors are appended as hidden, with nodeProgress -1, at x -1280
            // (two thirds of -1920). They sit outside the step table, so they get no links, and
            // their seeds continue the rand3_explore sequence.
            FloorData essentialData = new FloorData()
            {
                guid = Guid.NewGuid().ToString(),
                name = g.name,
                stageName = this.name,
                seed = rand3_explore.Next(),
                prefabAssetId = g.GetComponent<NetworkIdentity>().assetId,
                hasTraveler = false,
                isHidden = true,

                // battle,event 아니면 defaultNextStage 안가져서 대충 만들어둠
                globalY = stageOrder,
                globalX = nodeX++,
                nodeProgress = -1,
                nodeAnchoredPositionX = -1920f / 3f * 2f,
                nodeAnchoredPositionY = 0f,
                disturbance = "",
            };
            _allNodeData.Add(essentialData);
        }
        return _allNodeData.ToArray();
    }


    /// <summary>
    /// Disturbance keys; one is picked for each HardBattle node and stored on its FloorData.
    /// </summary>
    [Header("Disturbances")]
    public string[] disturbanceList = new string[] { "MORE_HP", "MORE_DMG", "DYNAMITE", "DIFFICULTY_UP", "SUPERARMOR" };

    /// <summary>
    /// Settings for one column of choices; the step's index decides its difficulty and vertical
    /// position.
    /// </summary>
    [Serializable]
    public class EachStep
    {
        /// <summary>
        /// When set, the merchant pass tries one random floor of this step.
        /// </summary>
        public bool includeMerchant = false; // 중간에 상인이 나와야함 true
        /// <summary>
        /// When true, every node built in this step joins the mini-boss pool.
        /// </summary>
        public bool allowTravelersEncounter = true; // 해당 단계에서 타 플레이어 만날 수 있지 않도록...
        /// <summary>
        /// Both bounds are inclusive, and the rolled count is capped at the size of the step's
        /// candidate pool.
        /// </summary>
        public int choiceMin = 1;
        public int choiceMax = 3;
        /// <summary>
        /// Nodes added to every roll of this step exactly as configured, with their fixedPool and
        /// essential flags.
        /// </summary>
        public EFloorNodeType[] matchEvents = new EFloorNodeType[0];
        /// <summary>
        /// One threat is drawn from this array for each entry of possibleMainEvents that survives
        /// the filter.
        /// </summary>
        public EFloorThreatType[] possibleThreats = new EFloorThreatType[1];
        public EFloorMainEventType[] possibleMainEvents = new EFloorMainEventType[1];
    }
    [Header("Unknown = Random")]
    public EFloorMainEventType[] unknownUniqueEvents = new EFloorMainEventType[] {
        EFloorMainEventType.Miracle,
        EFloorMainEventType.Anvil,
    };
    /// <summary>
    /// Fallback events for Unknown nodes left after the unique list runs out; these may repeat.
    /// </summary>
    public EFloorMainEventType[] unknownNormalEvents = new EFloorMainEventType[] {
        EFloorMainEventType.Money,
        EFloorMainEventType.EXP,
    };

    /// <summary>
    /// fixedPool selects the threat-and-event prefab pool instead of the threat-only one, and
    /// essential nodes are picked before random ones.
    /// </summary>
    [Serializable]
    public struct EFloorNodeType
    {
        public EFloorThreatType threat;
        public EFloorMainEventType ev;
        public bool fixedPool;
        public bool essential;
    }
    [Header("아무 스텝중 한곳에 붙는 고정 노드")]
    public EFloorNodeType[] absoluteNodes = new EFloorNodeType[0];

    [Header("Step")]
    public EachStep[] steps = new EachStep[1];

    public float distanceBetweenSteps = 90f;
    public bool createMiniBossNode = true;

    /// <summary>
    /// The difficulty reached by the final step when the stage has two or more steps.
    /// </summary>
    public int lastDifficulty = 6;
    /// <summary>
    /// Prefab pool keyed by threat only, used by nodes without fixedPool; fixedEventFloorPrefabs is
    /// keyed by both threat and event.
    /// </summary>
    public GameObject[] randomEventFloorPrefabs = new GameObject[0];
    public GameObject[] fixedEventFloorPrefabs = new GameObject[0];
    /// <summary>
    /// Added as hidden floors without links after the map is built.
    /// </summary>
    public FloorGenerator[] essentialFloorPrefabs = new FloorGenerator[0]; //항상 준비되어있는 노드들
    public GameObject[] minibossFloorPrefabs = new GameObject[0];
    /// <summary>
    /// Swapped in for nodes whose Unknown event became a unique event of the same type.
    /// </summary>
    public FloorGenerator[] uniqueFloorPrefabs = new FloorGenerator[0];
}
