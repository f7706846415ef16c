using UnityEngine;

/// <summary>
/// A howitzer's shell, made on each client on its own: it flies in an arc from where it was made
/// to its target in moveTime, lifted startHeight at first, and explodes there through its
/// howitzer (the server's part of the blast deals the damage). A shell that splits scatters
/// miniCount mini shells around the spot, placed by its random seed so every client places them
/// alike.
/// </summary>
public class HowitzerProjectile : MonoBehaviour
{
    public float arcHeight = 2f;
    public int miniCount = 3;
    public float miniSpread = 2f;
    public float miniMoveTime = 0.5f;

    private Unit_Howitzer howitzer;
    private Vector3 startPosition, targetPosition;
    private float moveTime, startHeight, elapsed;
    private bool split, isMini;
    private int randomSeed;

    public void Initialize(Unit_Howitzer howitzer, Vector3 targetPosition, float moveTime, float startHeight, bool split, bool isMini)
    {
        this.howitzer = howitzer;
        startPosition = transform.position;
        this.targetPosition = targetPosition;
        this.moveTime = moveTime;
        this.startHeight = startHeight;
        this.split = split;
        this.isMini = isMini;
    }

    public void SetRandomSeed(int seed)
    {
        randomSeed = seed;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / moveTime);
        float height = Mathf.Lerp(startHeight, 0f, t) + arcHeight * 4f * t * (1f - t);
        transform.position = Vector3.Lerp(startPosition, targetPosition, t) + Vector3.up * height;
        if (t < 1f)
        {
            return;
        }

        if (howitzer)
        {
            howitzer.Explode(targetPosition, isMini);
            if (split)
            {
                System.Random random = new System.Random(randomSeed);
                for (int i = 0; i < miniCount; i++)
                {
                    Vector3 offset = BratavexUtility.GetVector3FromAngle((float)random.NextDouble() * 360f) * miniSpread * (float)random.NextDouble();
                    howitzer.FireBullet(targetPosition, targetPosition + offset, miniMoveTime, 0f, true);
                }
            }
            howitzer.RemoveProjectile(this);
        }
        Destroy(gameObject);
    }
}
