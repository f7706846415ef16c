/*
 * Builds the lobby stage's floor list with a fixed layout: the first floor plus one hidden floor
 * for each LobbyFloorData entry. The hidden floors get nodeProgress -1, x position -1280 and no
 * links, and each carries its entry's sepia camera flag; the seed feeds only the per-floor seeds,
 * drawn in list order.
 */
using System;
using Mirror;
using System.Collections.Generic;
using UnityEngine;


// 로비용!
[CreateAssetMenu(fileName = "New Lobby Stage", menuName = "Dungeon/Stage-Lobby")]
public class StageEntity_Lobby : StageEntity
{
    /// <summary>
    /// Each entry pairs a floor prefab with whether the sepia camera effect is on for that floor.
    /// </summary>
    public LobbyFloorData[] lobbyFloorDatas = new LobbyFloorData[0];
    public FloorGenerator[] essentialFloorPrefabs = new FloorGenerator[0];

    [Serializable]
    public class LobbyFloorData
    {
        public FloorGenerator prefab;
        public bool cameraEffect_Sepia = false;
    }

    // 각 스테이지별 기적 생성 여부 다르게? tower3에서부터 생성...
    public override FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance, string bossGenerateParameter, int hardModeAllBoss)
    {
        int nodeX = 0;
        // Seeds are drawn in a fixed order, first floor and then each entry, so the same seed and
        // list give the same floor seeds.
        System.Random rand_explore = new System.Random(seed);

        // 020422 made data for firstFloor...
        FloorData firstFloorData = new FloorData()
        {
            guid = System.Guid.NewGuid().ToString(),
            name = firstFloor.name,
            stageName = this.name,
            seed = rand_explore.Next(),
            globalY = stageOrder,
            globalX = nodeX++,
            nodeProgress = 0,
            prefabAssetId = firstFloor.GetComponent<NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = 0,
            mainEventType = firstFloor.floorMainEventType,
            threatType = firstFloor.floorThreatType,
            disturbance = ""
        };

        List<FloorData> _allNodeData = new List<FloorData>() { firstFloorData };
        // Entry order sets globalX and seed order; each prefab needs a NetworkIdentity for its
        // asset id to be read.
        foreach(LobbyFloorData lfd in lobbyFloorDatas)
        {
            FloorData lobbyFloor = new FloorData()
            {
                guid = System.Guid.NewGuid().ToString(),
                name = lfd.prefab.name,
                stageName = this.name,
                seed = rand_explore.Next(),
                prefabAssetId = lfd.prefab.GetComponent<NetworkIdentity>().assetId,
                hasTraveler = false,
                isHidden = true,
                // __SYSTEM__ for patcher 제외

                // battle,event 아니면 defaultNextStage 안가져서 대충 만들어둠
                globalY = stageOrder,
                globalX = nodeX++,
                nodeProgress = -1,
                nodeAnchoredPositionX = -1280,
                nodeAnchoredPositionY = 0,
                disturbance = "",
                cameraEffect_Sepia =lfd.cameraEffect_Sepia
            };
            _allNodeData.Add(lobbyFloor);
        }
        

        return _allNodeData.ToArray();
    }


}
