using System;
using Mirror;
using UnityEngine;

/// <summary>
/// The flame-ground power of a unit, a component beside its UnitAvatar: the unit's flame grounds
/// grow to rangePercent of their radius and last durationPercent of their ticks, and their burn
/// damage is raised (DungeonManager). Each burn that lands is sent to every side through
/// SendFlameGroundSuccess, which raises OnFlameGroundSuccess.
/// </summary>
public class UnitElemental_FlameGround : NetworkBehaviour
{
    public float rangePercent = 100f;
    public float durationPercent = 100f;

    public Action OnFlameGroundSuccess;

    /// <summary>Sets the ground alight at position for this unit (DungeonManager).</summary>
    public void CreateFlameGround(Vector2 position, float radius, int tickDuration)
    {
        DungeonManager.Instance.CreateFlameGround(GetComponent<UnitAvatar>(), position, radius, tickDuration);
    }

    [ClientRpc]
    public void SendFlameGroundSuccess()
    {
        OnFlameGroundSuccess?.Invoke();
    }
}
