using UnityEngine;

/// <summary>
/// One look of a costume: the prefab worn on the body and what its animations allow. Loaded by
/// CostumeDatabase.
/// </summary>
public class CostumeSkinEntity : ScriptableObject
{
    public string skinID = "";
    public string relatedCostumeID = "";
    public GameObject skinPrefab;
    public bool canLookBack = true;
    public bool containsAttackAnimation;
}
