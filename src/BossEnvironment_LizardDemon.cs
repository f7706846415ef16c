using UnityEngine;

/// <summary>
/// The lizard demon's arena: besides the boss zone, the area blasts' patterns, each an object
/// whose child boxes are the parts of the arena a blast covers (two normal, four hard).
/// </summary>
public class BossEnvironment_LizardDemon : BossEnvironment
{
    public GameObject[] areaAttackPatterns = new GameObject[] { };
    public GameObject[] areaAttackPatterns_Hard = new GameObject[] { };
}
