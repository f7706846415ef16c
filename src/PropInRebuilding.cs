using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// change sprite by the dungeon environment value of the key
/// the value is clamped to the range of rebuild sprites
/// </summary>
public class PropInRebuilding : NetworkBehaviour
{
    [Header("Rebuilding Settings")]
    public string environmentKey = "TownRebuildLevel";
    public Sprite[] rebuildSprites;

    [Header("Components")]
    public SpriteRenderer targetSpriteRenderer;

    /// <summary>
    /// The sprite is picked once when the client starts. Later environment changes are not applied
    /// by this method.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        
        // Skips when the manager, the renderer or the sprite list is absent.
        if (!DungeonManager.Instance 
            || targetSpriteRenderer == null 
            || rebuildSprites == null || rebuildSprites.Length == 0)
            return;

        // With 4 sprites, a value of 7 selects index 3 and a value of -2 selects index 0.
        int level = Mathf.Clamp(DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault(environmentKey), 0, rebuildSprites.Length - 1);
        
        // An empty sprite slot leaves the current sprite unchanged.
        if (rebuildSprites[level] != null)
            targetSpriteRenderer.sprite = rebuildSprites[level];
    }
}
