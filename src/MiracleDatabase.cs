using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Miracles by tier: Resources/Data/Miracles.xml gives each miracle's prefab path and tier.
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

    public static void Destroy()
    {
        miracles.Clear();
    }
}
