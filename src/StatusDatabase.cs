using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Status kinds by id, read from Resources/Data/Statuses.xml.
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
            status.value = (int?)e.Attribute("value") ?? 0;
            status.keepHpRatio = (bool?)e.Attribute("keepHpRatio") ?? true;
            statuses[(string)e.Attribute("id")] = status;
            Resources.Register("Status/" + (string)e.Attribute("id"), status);
        }
    }

    public static void Destroy()
    {
        statuses.Clear();
    }
}
