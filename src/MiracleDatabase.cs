using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Miracles by tier: Resources/Data/Miracles.xml gives each miracle's prefab path and tier.
/// FindMireclesByTier gives a new list of the tier's miracles and FindMiracleById one miracle, both
/// loaded from their prefab paths (Resources.Load); a prefab that does not load is left out.
/// </summary>
public static class MiracleDatabase
{
    private static readonly List<KeyValuePair<string, string>> miracles = new List<KeyValuePair<string, string>>();

    public static int Count => miracles.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Miracles").Elements("Miracle"))
        {
            miracles.Add(new KeyValuePair<string, string>((string)e.Attribute("tier"), (string)e.Attribute("prefab")));
        }
    }

    public static List<Miracle> FindMireclesByTier(Miracle.ETier tier)
    {
        List<Miracle> found = new List<Miracle>();
        foreach (KeyValuePair<string, string> miracle in miracles)
        {
            Miracle prefab = miracle.Key == tier.ToString() ? Resources.Load<Miracle>(miracle.Value) : null;
            if (prefab)
            {
                found.Add(prefab);
            }
        }
        return found;
    }

    public static Miracle FindMiracleById(string id)
    {
        foreach (KeyValuePair<string, string> miracle in miracles)
        {
            Miracle prefab = Resources.Load<Miracle>(miracle.Value);
            if (prefab && prefab.id == id)
            {
                return prefab;
            }
        }
        return null;
    }

    public static void Destroy()
    {
        miracles.Clear();
    }
}
