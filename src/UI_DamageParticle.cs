using UnityEngine;

/// <summary>
/// A short text floating over the world from UIManager.Pool (a damage number, a cost paid, "Low
/// MP!"): SetDamage gives its text and colour; it rises for lifeTime seconds and goes back to the
/// pool.
/// </summary>
public class UI_DamageParticle : ObjectPoolable
{
    public float lifeTime = 1f;
    public float riseSpeed = 1f;

    public string Text { get; private set; } = "";
    public Color Color { get; private set; } = Color.white;

    private float elapsed;

    public override void OnSpawn()
    {
        elapsed = 0f;
    }

    public override void OnDespawn()
    {
    }

    public void SetDamage(string text, Color color)
    {
        Text = text;
        Color = color;
    }

    private void Update()
    {
        transform.position += Vector3.up * riseSpeed * Time.deltaTime;
        if ((elapsed += Time.deltaTime) >= lifeTime)
        {
            Despawn();
        }
    }
}
