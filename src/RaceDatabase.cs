/*
 * Builds the race table from two XML data files: stages are read first into a map keyed by stage
 * name, then each Race element is filled from its attributes and linked to those stages by name.
 * CreateStage picks one of three stage subclasses by the type attribute, fills that type's fields
 * and then the shared ones. Floor and Floors turn resource paths into FloorGenerator components,
 * and Enums parses listed names into enum values. Until Initialize runs, Count is 0 and FindById
 * returns null; Destroy empties the table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Races by id, read from Resources/Data/Races.xml, with the stage assets they point at, read
/// from Resources/Data/Stages.xml. A stage names its floor prefabs by resource path (registered
/// by the host before the databases load).
/// </summary>
public static class RaceDatabase
{
    private static readonly Dictionary<int, RaceEntity> races = new Dictionary<int, RaceEntity>();

    public static int Count => races.Count;

    public static void Initialize()
    {
        // Where(s => s) relies on Unity's object truth test to drop the null that CreateStage
        // returns for an unknown type; two stages with the same name make ToDictionary throw,
        // which stops the whole load.
        Dictionary<string, StageEntity> stages = DatabaseFile.Load("Stages").Elements("Stage").Select(CreateStage).Where(s => s).ToDictionary(s => s.name);
        foreach (XElement e in DatabaseFile.Load("Races").Elements("Race"))
        {
            RaceEntity race = DatabaseFile.Create<RaceEntity>(e);
            // The id attribute is required: the explicit int conversion throws when it is absent,
            // while every other attribute here falls back to a default.
            race.id = (int)e.Attribute("id");
            race.actualChapterNum = (int?)e.Attribute("chapter") ?? 0;
            race.enhancedDisturbance = (bool?)e.Attribute("enhancedDisturbance") ?? false;
            race.healPlaces.AddRange(DatabaseFile.List(e, "healPlaces"));
            race.mainQuestProgressRequired = (int?)e.Attribute("mainQuestProgressRequired") ?? 0;
            race.startingFloorNameFromMultiZone = (string)e.Attribute("startingFloor") ?? "";
            // A missing lobbyStage attribute looks up the empty string, so the lobby is null
            // rather than an error.
            race.lobbyStage = stages.GetValueOrDefault((string)e.Attribute("lobbyStage") ?? "");
            // Unlike the lobby, a listed stage name that is not in the map throws
            // KeyNotFoundException here; the same holds for side stages.
            race.stages.AddRange(DatabaseFile.List(e, "stages").Select(s => stages[s]));
            race.sideStages.AddRange(DatabaseFile.List(e, "sideStages").Select(s => stages[s]));
            races[race.id] = race;
        }
    }

    public static void Destroy()
    {
        races.Clear();
    }

    /// <summary>
    /// The race with this id, or null.
    /// </summary>
    public static RaceEntity FindById(int id)
    {
        return races.GetValueOrDefault(id);
    }

    /// <summary>
    /// A stage asset of the element's type (Lobby, Infinity or GrasslandTown), named after its id.
    /// </summary>
    private static StageEntity CreateStage(XElement e)
    {
        StageEntity stage;
        switch ((string)e.Attribute("type"))
        {
            case "Lobby":
                StageEntity_Lobby lobby = DatabaseFile.Create<StageEntity_Lobby>(e);
                // Each LobbyFloor child becomes one floor entry, in document order; sepia defaults
                // to false.
                lobby.lobbyFloorDatas = e.Elements("LobbyFloor").Select(f => new StageEntity_Lobby.LobbyFloorData { prefab = Floor((string)f.Attribute("prefab")), cameraEffect_Sepia = (bool?)f.Attribute("sepia") ?? false }).ToArray();
                stage = lobby;
                break;
            case "Infinity":
                StageEntity_Infinity infinity = DatabaseFile.Create<StageEntity_Infinity>(e);
                // Optional attributes fall back to the field's current value, so the value the
                // asset already has stays when the attribute is absent.
                infinity.firstDifficulty = (int?)e.Attribute("firstDifficulty") ?? infinity.firstDifficulty;
                infinity.lastDifficulty = (int?)e.Attribute("lastDifficulty") ?? infinity.lastDifficulty;
                infinity.createMiniBossNode = (bool?)e.Attribute("miniBoss") ?? infinity.createMiniBossNode;
                // One entry per Step child. Defaults are 1 to 3 choices, no merchant, and
                // travelers allowed; a Match without threat or event gets Battle and Unknown.
                infinity.steps = e.Elements("Step").Select(s => new StageEntity_Infinity.EachStep
                {
                    choiceMin = (int?)s.Attribute("choiceMin") ?? 1,
                    choiceMax = (int?)s.Attribute("choiceMax") ?? 3,
                    includeMerchant = (bool?)s.Attribute("merchant") ?? false,
                    allowTravelersEncounter = (bool?)s.Attribute("travelers") ?? true,
                    possibleThreats = Enums<EFloorThreatType>(s, "threats"),
                    possibleMainEvents = Enums<EFloorMainEventType>(s, "events"),
                    matchEvents = s.Elements("Match").Select(m => new StageEntity_Infinity.EFloorNodeType
                    {
                        threat = DatabaseFile.Enum(m, "threat", EFloorThreatType.Battle),
                        ev = DatabaseFile.Enum(m, "event", EFloorMainEventType.Unknown),
                        fixedPool = (bool?)m.Attribute("fixedPool") ?? false,
                        essential = (bool?)m.Attribute("essential") ?? false
                    }).ToArray()
                }).ToArray();
                // The first three lists are stored as GameObjects and the last two as
                // FloorGenerator arrays; paths that did not resolve have already been dropped by
                // Floors.
                infinity.randomEventFloorPrefabs = Floors(e, "randomFloors").Select(f => f.gameObject).ToArray();
                infinity.fixedEventFloorPrefabs = Floors(e, "fixedFloors").Select(f => f.gameObject).ToArray();
                infinity.minibossFloorPrefabs = Floors(e, "miniBossFloors").Select(f => f.gameObject).ToArray();
                infinity.uniqueFloorPrefabs = Floors(e, "uniqueFloors");
                infinity.essentialFloorPrefabs = Floors(e, "essentialFloors");
                stage = infinity;
                break;
            case "GrasslandTown":
                StageEntity_GrasslandTown town = DatabaseFile.Create<StageEntity_GrasslandTown>(e);
                town.firstDifficulty = (int?)e.Attribute("firstDifficulty") ?? town.firstDifficulty;
                town.lastDifficulty = (int?)e.Attribute("lastDifficulty") ?? town.lastDifficulty;
                town.eventCount = (int?)e.Attribute("eventCount") ?? town.eventCount;
                town.mainEventTypes = Enums<EFloorMainEventType>(e, "mainEvents");
                town.subEventTypes = Enums<EFloorMainEventType>(e, "subEvents");
                town.nodeEvents = e.Elements("Event").Select(n =>
                {
                    GrasslandTownEventEntity entity = DatabaseFile.Create<GrasslandTownEventEntity>(n);
                    entity.id = (string)n.Attribute("id");
                    entity.floorPrefab = Floor((string)n.Attribute("floor"));
                    entity.threatType = DatabaseFile.Enum(n, "threat", EFloorThreatType.Battle);
                    entity.isEssential = (bool?)n.Attribute("essential") ?? false;
                    entity.isAnvilFirstReward = (bool?)n.Attribute("anvilFirst") ?? false;
                    return entity;
                }).ToArray();
                town.bossFloors = Floors(e, "bossFloors");
                town.townRewardFloors = Floors(e, "rewardFloors");
                town.essentialFloorPrefabs = Floors(e, "essentialFloors");
                stage = town;
                break;
            default:
                // An unknown type returns before the shared fields below are set, and Initialize
                // filters out the null.
                Debug.LogError($"Stage {(string)e.Attribute("id")}: unknown type {(string)e.Attribute("type")}");
                return null;
        }
        // Shared fields are set for every known type; firstFloor can end up null, with a warning
        // logged.
        stage.firstFloor = Floor((string)e.Attribute("firstFloor"));
        stage.distanceBetweenNodes = (float?)e.Attribute("distanceBetweenNodes") ?? stage.distanceBetweenNodes;
        stage.requireQuestProgress = (int?)e.Attribute("requireQuestProgress") ?? 0;
        stage.stageLoadingScreenIdx = (int?)e.Attribute("loadingScreen") ?? 0;
        stage.additionalHP = (int?)e.Attribute("additionalHP") ?? 0;
        stage.additionalATK = (int?)e.Attribute("additionalATK") ?? 0;
        stage.additionalDEF = (int?)e.Attribute("additionalDEF") ?? 0;
        return stage;
    }

    /// <summary>
    /// The FloorGenerator of the floor prefab registered under path; an error and null when none is.
    /// </summary>
    private static FloorGenerator Floor(string path)
    {
        // A null path skips Resources.Load entirely, yet it still reaches the warning below.
        GameObject prefab = path == null ? null : Resources.Load<GameObject>(path);
        // A prefab that loads but has no FloorGenerator also yields null.
        FloorGenerator floor = prefab ? prefab.GetComponent<FloorGenerator>() : null;
        if (!floor)
            Debug.LogWarning($"Floor prefab {path} is not registered");
        return floor;
    }

    private static FloorGenerator[] Floors(XElement e, string attribute)
    {
        // Floors that fail to resolve are left out, so the array can be shorter than the listed
        // paths (three paths with one bad gives two).
        return DatabaseFile.List(e, attribute).Select(Floor).Where(f => f).ToArray();
    }

    private static T[] Enums<T>(XElement e, string attribute) where T : struct
    {
        // Enum.Parse<T> is case-sensitive and throws on an unknown name, which aborts CreateStage
        // and so all of Initialize.
        return DatabaseFile.List(e, attribute).Select(Enum.Parse<T>).ToArray();
    }
}
