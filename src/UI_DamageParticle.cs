using UnityEngine;

/// <summary>
/// A number or word that pops up in the world (UIManager.Pool): SetDamage gives its text and
/// colour; it goes back to the pool after lifeTime seconds.
/// </summary>
public class UI_DamageParticle : ObjectPoolable
{
    public float lifeTime = 1f;

    public string Text { get; private set; }
    public Color TextColor { get; private set; }
    private float elapsed;

    public void SetDamage(string text, Color color)
    {
        Text = text;
        TextColor = color;
    }

    public override void OnSpawn()
    {
        elapsed = 0f;
        Text = "";
    }

    public override void OnDespawn()
    {
    }

    private void Update()
    {
        if ((elapsed += Time.deltaTime) >= lifeTime)
        {
            Despawn();
        }
    }
}
