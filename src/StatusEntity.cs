using UnityEngine;

/// <summary>
/// A kind of status: the stat keyword it changes, its value when none is given and, for max HP,
/// whether current HP keeps its ratio. Loaded by StatusDatabase, which also registers it under
/// the resource path Status/{id}.
/// </summary>
public class StatusEntity : ScriptableObject
{
    public string statKeyword = "";
    public int value;
    public bool keepHpRatio = true;
}
