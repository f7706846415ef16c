/*
 * Reads each Status element of the Statuses data file into a static id-keyed table and builds
 * StatusInstance objects from those entries. Initialize has to run before the CreateStatusEntity
 * overloads can find anything, and Destroy empties the table again. An unknown id logs a warning
 * and returns null.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Status kinds by id, read from Resources/Data/Statuses.xml, and the factory of StatusInstance.
/// </summary>
public static class StatusDatabase
{
    private static readonly Dictionary<string, StatusEntity> statuses = new Dictionary<string, StatusEntity>();

    public static int Count => statuses.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Statuses").Elements("Status"))
        {
            StatusEntity status = DatabaseFile.Create<StatusEntity>(e);
            status.statKeyword = (string)e.Attribute("keyword");
            // A missing value attribute gives 0 and a missing keepHpRatio gives true.
            status.value = (int?)e.Attribute("value") ?? 0;
            status.keepHpRatio = (bool?)e.Attribute("keepHpRatio") ?? true;
            // Assigning through the indexer means a repeated id replaces the earlier entry instead
            // of throwing.
            statuses[(string)e.Attribute("id")] = status;
            Resources.Register("Status/" + (string)e.Attribute("id"), status);
        }
    }

    public static void Destroy()
    {
        // Only the id table is emptied; the Resources registrations are not undone here.
        statuses.Clear();
    }

    /// <summary>
    /// A status from "ID" (the entity's own value) or "ID/value", e.g. "FINAL_DAMAGE/15"; null
    /// (with a warning) for an unknown id.
    /// </summary>
    public static StatusInstance CreateStatusEntity(string statusString)
    {
        int slash = statusString.IndexOf('/');
        if (slash < 0)
        {
            StatusEntity entity = statuses.GetValueOrDefault(statusString);
            return entity ? new StatusInstance(entity, entity.value) : Unknown(statusString);
        }
        // "FINAL_DAMAGE/15" splits at the first slash into id "FINAL_DAMAGE" and value 15; a
        // non-numeric suffix makes int.Parse throw.
        return CreateStatusEntity(statusString.Substring(0, slash), int.Parse(statusString.Substring(slash + 1)));
    }

    public static StatusInstance CreateStatusEntity(string id, int value)
    {
        StatusEntity entity = statuses.GetValueOrDefault(id);
        return entity ? new StatusInstance(entity, value) : Unknown(id);
    }

    private static StatusInstance Unknown(string id)
    {
        Debug.LogWarning($"Status {id} not found");
        return null;
    }
}
