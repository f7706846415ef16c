using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Races by id, read from Resources/Data/Races.xml.
/// </summary>
public static class RaceDatabase
{
    private static readonly Dictionary<int, RaceEntity> races = new Dictionary<int, RaceEntity>();

    public static int Count => races.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Races").Elements("Race"))
        {
            RaceEntity race = DatabaseFile.Create<RaceEntity>(e);
            race.id = (int)e.Attribute("id");
            race.actualChapterNum = (int?)e.Attribute("chapter") ?? 0;
            race.enhancedDisturbance = (bool?)e.Attribute("enhancedDisturbance") ?? false;
            race.healPlaces.AddRange(DatabaseFile.List(e, "healPlaces"));
            race.mainQuestProgressRequired = (int?)e.Attribute("mainQuestProgressRequired") ?? 0;
            race.startingFloorNameFromMultiZone = (string)e.Attribute("startingFloor") ?? "";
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
}
