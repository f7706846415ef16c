using UnityEngine;

/// <summary>
/// A group of travelling NPCs that the party can meet on a floor of a run. DungeonManager draws two
/// groups per run from its list and spawns the next one on request; a group whose member was
/// removed (DisableTraveler) is disabled for the rest of the run.
/// </summary>
public class TravelersGroup : ScriptableObject
{
    public bool enabled = true;
    public SocialIDEntity[] travelers = new SocialIDEntity[0];
}
