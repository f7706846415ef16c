using UnityEngine;

/// <summary>
/// The fire of a flame-ground cell dying out: spawned where the fire was, it goes back to its
/// pool after duration seconds.
/// </summary>
public class FlameGroundFadeFx : Effect
{
    public float duration = 0.5f;

    private float elapsed;

    public override void OnSpawn()
    {
        base.OnSpawn();
        elapsed = 0f;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            Despawn();
        }
    }
}
