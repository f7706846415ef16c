using UnityEngine;

/// <summary>
/// A placeable prop and the prefab spawned for it. Loaded by PropDatabase.
/// </summary>
public class PropEntity : ScriptableObject
{
    public string id = "";
    public GameObject propPrefab;
}
