/*
 * Reads every Prop element of the Props database file into a static map keyed by its id attribute;
 * Initialize fills it, Destroy empties it, and FindPropById looks an id up, giving null when it is
 * unknown.
 */
using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Props by id, read from Resources/Data/Props.xml.
/// </summary>
public static class PropDatabase
{
    private static readonly Dictionary<string, PropEntity> props = new Dictionary<string, PropEntity>();

    public static int Count => props.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Props").Elements("Prop"))
        {
            PropEntity prop = DatabaseFile.Create<PropEntity>(e);
            prop.id = (string)e.Attribute("id");
            prop.propPrefab = DatabaseFile.Prefab(e, "prefab");
            // A later Prop whose id was already read replaces the earlier one rather than
            // throwing.
            props[prop.id] = prop;
        }
    }

    public static void Destroy()
    {
        props.Clear();
    }

    public static PropEntity FindPropById(string id)
    {
        return props.GetValueOrDefault(id);
    }
}
