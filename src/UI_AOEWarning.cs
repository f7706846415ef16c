using UnityEngine;

/// <summary>
/// A pooled warning drawn on the ground where an attack is about to land, in its color; it
/// despawns by itself once its time has passed (a time of 0 stays until despawned).
/// AOEWarningFactory spawns the kinds of it from UIManager.Pool.
/// </summary>
public abstract class UI_AOEWarning : UI_ObjectPoolable
{
    public Color color;
    public float time;
    protected float elapsed;

    public void Initialize(Color color, float time)
    {
        this.color = color;
        this.time = time;
        elapsed = 0f;
    }

    public override void OnSpawn()
    {
        base.OnSpawn();
        elapsed = 0f;
    }

    protected virtual void Update()
    {
        elapsed += Time.deltaTime;
        if (IsSpawned && time > 0f && elapsed >= time)
        {
            Despawn();
        }
    }
}
