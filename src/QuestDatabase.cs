using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Main quest nodes by node id and destiny quests by id, read from Resources/Data/Quests.xml.
/// A main quest node is cleared when the save holds MainQuestNode_{nodeID}_Cleared.
/// </summary>
public static class QuestDatabase
{
    private static readonly List<MainQuestNodeEntity> mainQuestNodes = new List<MainQuestNodeEntity>();
    private static readonly Dictionary<int, DestinyQuestEntity> destinyQuests = new Dictionary<int, DestinyQuestEntity>();

    public static int Count => mainQuestNodes.Count + destinyQuests.Count;

    public static void Initialize()
    {
        XElement root = DatabaseFile.Load("Quests");
        foreach (XElement e in root.Elements("MainQuestNode"))
        {
            MainQuestNodeEntity node = DatabaseFile.Create<MainQuestNodeEntity>(e);
            node.nodeID = (string)e.Attribute("id");
            node.questChapterNum = (int?)e.Attribute("chapter") ?? 0;
            node.subChapterNum = (int?)e.Attribute("subChapter") ?? 0;
            node.questOrder = (int?)e.Attribute("order") ?? 0;
            node.relatedSideStoryStages = DatabaseFile.List(e, "sideStoryStages");
            node.mustBeCompletedInTown = (bool?)e.Attribute("mustBeCompletedInTown") ?? false;
            mainQuestNodes.Add(node);
        }
        mainQuestNodes.Sort((a, b) => a.questOrder.CompareTo(b.questOrder));

        foreach (XElement e in root.Elements("DestinyQuest"))
        {
            DestinyQuestEntity quest = DatabaseFile.Create<DestinyQuestEntity>(e);
            quest.id = (int)e.Attribute("id");
            destinyQuests[quest.id] = quest;
        }
        // Chains are linked once every quest exists, in both directions.
        foreach (XElement e in root.Elements("DestinyQuest"))
        {
            int? next = (int?)e.Attribute("next");
            if (next.HasValue && destinyQuests.TryGetValue(next.Value, out DestinyQuestEntity nextQuest))
            {
                DestinyQuestEntity quest = destinyQuests[(int)e.Attribute("id")];
                quest.nextQuest = nextQuest;
                nextQuest.previousQuest = quest;
            }
        }
    }

    public static void Destroy()
    {
        mainQuestNodes.Clear();
        destinyQuests.Clear();
    }

    public static MainQuestNodeEntity FindMainQuestNodeByID(string nodeID)
    {
        return mainQuestNodes.FirstOrDefault(node => node.nodeID == nodeID);
    }

    /// <summary>
    /// Every main quest node in quest order.
    /// </summary>
    public static IReadOnlyList<MainQuestNodeEntity> GetAllMainQuestNodes()
    {
        return mainQuestNodes;
    }

    /// <summary>
    /// The nodes the save is on: the uncleared nodes that share the lowest quest order among the
    /// uncleared ones. Empty when every node is cleared.
    /// </summary>
    public static List<MainQuestNodeEntity> GetCurrentMainQuestNode(SaveData save)
    {
        List<MainQuestNodeEntity> open = mainQuestNodes.Where(node => !save.GetBool("MainQuestNode_" + node.nodeID + "_Cleared")).ToList();
        return open.Count == 0 ? open : open.Where(node => node.questOrder == open[0].questOrder).ToList();
    }

    public static DestinyQuestEntity FindDestinyQuestByID(int id)
    {
        return destinyQuests.GetValueOrDefault(id);
    }
}
