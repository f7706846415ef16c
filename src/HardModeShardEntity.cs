using UnityEngine;

/// <summary>
/// A hard-mode shard: the hard-mode points each of its levels adds. Loaded by HardModeDatebase.
/// </summary>
public class HardModeShardEntity : ScriptableObject
{
    public string id = "";
    public int[] stepIncreasePerLevel = new int[0];
}
