using UnityEngine;

/// <summary>
/// A hard-mode clear reward: the points needed, the clear type it asks for at least and the
/// passive points it gives. Loaded by HardModeDatebase.
/// </summary>
public class HardModeRewardEntity : ScriptableObject
{
    public string guid = "";
    public int requiredPoint;
    public int clearTargetType;
    public int rewardPassivePoint;
}
