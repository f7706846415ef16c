using UnityEngine;

/// <summary>
/// An NPC role asset; an NPC's AI is told the role by its name.
/// </summary>
public class RoleGraph : ScriptableObject
{
}
