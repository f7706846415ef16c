using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// The factions of the running game, each with a layer bit (in the order of Data/Factions.xml,
/// then as new names appear), and the relation value of each faction toward another: 100 toward
/// itself, else the file's Relation entries, else 0. Above 20 is friendly, below -20 hostile, and
/// an aggressive unit also attacks the neutral. SetRelationValue changes hold until
/// ResetTempEnemyRelation.
/// </summary>
public class RuntimeFactionManager
{
    private const int FriendlyValue = 20;
    private const int HostileValue = -20;

    private static RuntimeFactionManager instance;

    private readonly List<string> factions = new List<string>();
    private readonly Dictionary<(string, string), int> relations = new Dictionary<(string, string), int>();
    private readonly Dictionary<(string, string), int> changedRelations = new Dictionary<(string, string), int>();

    public static RuntimeFactionManager Instance => instance ??= new RuntimeFactionManager();

    public IReadOnlyList<string> Factions => factions;

    private RuntimeFactionManager()
    {
        foreach (XElement e in DatabaseFile.Load("Factions").Elements("Faction"))
        {
            string from = (string)e.Attribute("id");
            factions.Add(from);
            foreach (XElement relation in e.Elements("Relation"))
            {
                relations[(from, (string)relation.Attribute("faction"))] = (int)relation.Attribute("value");
            }
        }
    }

    public long FindFactionLayer(string faction)
    {
        int index = factions.IndexOf(faction);
        if (index < 0)
        {
            index = factions.Count;
            factions.Add(faction);
        }
        return 1L << index;
    }

    public int GetRelationValue(string from, string to)
    {
        if (changedRelations.TryGetValue((from, to), out int value) || relations.TryGetValue((from, to), out value))
        {
            return value;
        }
        return from == to ? 100 : 0;
    }

    public void SetRelationValue(string from, string to, int value)
    {
        changedRelations[(from, to)] = value;
    }

    public void ResetTempEnemyRelation()
    {
        changedRelations.Clear();
    }

    public ERelationBehaviour GetRelationBehaviour(string from, string to, EPersonality personality)
    {
        int value = GetRelationValue(from, to);
        if (value > FriendlyValue)
        {
            return ERelationBehaviour.Friendly;
        }
        if (value < HostileValue || personality == EPersonality.Aggressive)
        {
            return ERelationBehaviour.Hostile;
        }
        return ERelationBehaviour.Neutral;
    }
}
