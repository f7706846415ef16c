using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// How a spawned enemy makes its entrance. The prefabs live in the resources folder
/// "AvatarApperance"; DungeonManager spawns one of each on the server and finds it by the prefab's
/// name for the spawners. ApperanceInitialize holds the unit back (its AI off, not a target), and
/// Appear lets it act after apperanceTime.
/// </summary>
public class AvatarSpawn_Apperance : NetworkBehaviour
{
    public float apperanceTime = 1f;

    public void ApperanceInitialize(UnitAI_NewBasic unit)
    {
        unit.enabled = false;
        unit.Avatar.NetworkcanBeTarget = 0;
    }

    public IEnumerator Appear(UnitAI_NewBasic unit)
    {
        yield return new WaitForSeconds(apperanceTime);
        if (unit)
        {
            unit.enabled = true;
            unit.Avatar.NetworkcanBeTarget = 1;
        }
    }

    public float GetApperanceWaitTime()
    {
        return apperanceTime;
    }
}
