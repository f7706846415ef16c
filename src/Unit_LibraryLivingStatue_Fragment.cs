using UnityEngine;

/// <summary>
/// A piece a broken statue or ghost leaves: when shown it flies off in a random direction at
/// speed times velocityMultiplier, slowing down, and is gone after lifeTime seconds.
/// </summary>
public class Unit_LibraryLivingStatue_Fragment : MonoBehaviour
{
    public float speed = 3f;
    public float velocityMultiplier = 1f;
    public float lifeTime = 1f;
    private Vector2 velocity;
    private float elapsed;

    private void OnEnable()
    {
        velocity = Random.insideUnitCircle.normalized * speed * velocityMultiplier;
        elapsed = 0f;
    }

    private void Update()
    {
        transform.position += (Vector3)(velocity * Mathf.Clamp01(1f - elapsed / lifeTime) * Time.deltaTime);
        if ((elapsed += Time.deltaTime) >= lifeTime)
        {
            Destroy(gameObject);
        }
    }
}
