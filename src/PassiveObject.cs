using Mirror;

/// <summary>
/// A perk that a passive talent grants at levels 5, 10 and 20: a component of the perk prefab the
/// server spawns for the player. Enable gives it the player it works for (fromRuntime: granted
/// now, not restored from the save); Disable takes it away before the prefab is destroyed.
/// </summary>
public class PassiveObject : NetworkBehaviour
{
    protected UnitAvatar owner;

    public virtual void Enable(UnitAvatar owner, bool fromRuntime)
    {
        this.owner = owner;
    }

    public virtual void Disable()
    {
        owner = null;
    }
}
