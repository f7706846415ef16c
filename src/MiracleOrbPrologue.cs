/*
 * Spawns the selection effect at the orb, using the sprite renderer's local height.
 */
using UnityEngine;

public class MiracleOrbPrologue : MiracleOrb
{
    protected override void CreateSelectFx(Vector2 pos, float yPos)
    {
        SpriteFx.Pool.Spawn(selectFxPrefab, transform.position).SetBodyYPos(miracleSpriteRenderer.transform.localPosition.y);
    }
}
