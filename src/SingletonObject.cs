using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks an object that the scene holds once (the "SteamManager", the "AppWorldUI" root), so code
/// can find it by its name with Find.
/// </summary>
public class SingletonObject : MonoBehaviour
{
    private static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    private void Awake()
    {
        objects[name] = gameObject;
    }

    private void OnDestroy()
    {
        if (objects.TryGetValue(name, out GameObject found) && found == gameObject)
        {
            objects.Remove(name);
        }
    }

    /// <summary>The live object registered under this name, or null.</summary>
    public static GameObject Find(string name)
    {
        return objects.TryGetValue(name, out GameObject found) && found ? found : null;
    }
}
