using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The flag that Charm_TheFlagOfCheer plants: for its time, every living unit of its owner's
/// faction within its radius moves speed percent faster; the flag then takes the bonus back and
/// is destroyed.
/// </summary>
public class FlagOfCheer : NetworkBehaviour
{
    private UnitAvatar owner;
    private float radius;
    private float speedBonus;
    private Timer lifeTimer;
    private readonly List<UnitAvatar> cheered = new List<UnitAvatar>();

    public void Initialize(UnitAvatar owner, float time, float radius, int speed)
    {
        this.owner = owner;
        this.radius = radius;
        speedBonus = speed / 100f;
        lifeTimer = new Timer(time);
    }

    private void Update()
    {
        if (!isServer || lifeTimer == null)
        {
            return;
        }
        bool ended = lifeTimer.Update(Time.deltaTime);
        foreach (UnitAvatar unit in UnitAvatar.AllUnits)
        {
            bool inside = !ended && owner && unit.faction == owner.faction && !unit.IsDead
                          && Vector2.Distance(unit.transform.position, transform.position) <= radius;
            if (inside != cheered.Contains(unit))
            {
                unit.NetworkmoveSpeedMultiplier = unit.moveSpeedMultiplier + (inside ? speedBonus : -speedBonus);
                if (inside) cheered.Add(unit);
                else cheered.Remove(unit);
            }
        }
        if (ended)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
