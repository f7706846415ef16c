using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One playable game (race): its chapter, its stages (the lobby, the main stages and the side
/// stages), the floors that heal, where multiplayer zones start and the main-quest progress it
/// needs. Loaded by RaceDatabase.
/// </summary>
public class RaceEntity : ScriptableObject
{
    public int id;
    public int actualChapterNum;
    public bool enhancedDisturbance;
    public List<string> healPlaces = new List<string>();
    public int mainQuestProgressRequired;
    public string startingFloorNameFromMultiZone = "";
    public StageEntity lobbyStage;
    public List<StageEntity> stages = new List<StageEntity>();
    public List<StageEntity> sideStages = new List<StageEntity>();
}
