using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Reads a static database's XML file from Resources/Data (Resources.Load&lt;TextAsset&gt;) and
/// offers the small parsing steps the databases share.
/// </summary>
public static class DatabaseFile
{
    /// <summary>
    /// The root element of Data/&lt;name&gt;; a missing file logs an error and gives an empty root.
    /// </summary>
    public static XElement Load(string name)
    {
        TextAsset asset = Resources.Load<TextAsset>("Data/" + name);
        if (asset == null)
        {
            Debug.LogError($"Database file Data/{name} not found");
            return new XElement(name);
        }
        return XElement.Parse(asset.text);
    }

    /// <summary>
    /// id to name of every child element, for the tables that are only listed.
    /// </summary>
    public static Dictionary<string, string> LoadNames(string name)
    {
        return Load(name).Elements().ToDictionary(e => (string)e.Attribute("id"), e => (string)e.Attribute("name") ?? "");
    }

    /// <summary>
    /// A new asset of type T named after the element's name attribute, else its id.
    /// </summary>
    public static T Create<T>(XElement element) where T : ScriptableObject, new()
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = (string)element.Attribute("name") ?? (string)element.Attribute("id");
        return asset;
    }

    /// <summary>
    /// The comma-separated values of an attribute; none when it is absent.
    /// </summary>
    public static string[] List(XElement element, string attribute)
    {
        string value = (string)element.Attribute(attribute);
        return value == null ? new string[0] : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// An enum attribute by value name, or fallback when it is absent.
    /// </summary>
    public static T Enum<T>(XElement element, string attribute, T fallback) where T : struct
    {
        string value = (string)element.Attribute(attribute);
        return value == null ? fallback : System.Enum.Parse<T>(value);
    }

    /// <summary>
    /// The prefab registered under the resource path held by the attribute; null when the
    /// attribute is absent or nothing is registered there (art is not shipped).
    /// </summary>
    public static GameObject Prefab(XElement element, string attribute)
    {
        string path = (string)element.Attribute(attribute);
        return path == null ? null : Resources.Load<GameObject>(path);
    }
}
