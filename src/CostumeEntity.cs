using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player costume: the status ids it grants, the items it starts with, the items a clear with it
/// unlocks, and whether only the default weapon can be used. Loaded by CostumeDatabase.
/// </summary>
public class CostumeEntity : ScriptableObject
{
    public string id = "";
    public bool onlyCanUseDefaultWeapon;
    public List<string> stats = new List<string>();
    public List<ItemEntity> startingItems = new List<ItemEntity>();
    public List<ItemEntity> clearUnlocks = new List<ItemEntity>();
}
