using UnityEngine;

/// <summary>
/// A slash left on the lizard demon's dash path: for its lifetime, on the server, whoever stands in
/// its collider is handed to the boss's SlashAreaAttack, then it is gone.
/// </summary>
public class LizardDemonSlashArea : MonoBehaviour
{
    public Vector2 size = new Vector2(1.5f, 1.5f);
    private Unit_LizardDemon owner;
    private int dashIndex;
    private float lifeTime;
    private bool isServer;
    private readonly Collider2D[] colliders = new Collider2D[16];

    public void Initialize(Unit_LizardDemon owner, int dashIndex, float lifeTime, bool isServer)
    {
        this.owner = owner;
        this.dashIndex = dashIndex;
        this.lifeTime = lifeTime;
        this.isServer = isServer;
    }

    private void Update()
    {
        if (isServer && owner)
        {
            int count = Physics2D.OverlapBoxNonAlloc(transform.position, size, 0f, colliders, CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < count; i++)
            {
                if (colliders[i].TryGetComponent<Hitbox>(out var hitbox) && hitbox.GetCombatBehaviour() is CombatBehaviour target && target != owner)
                {
                    owner.SlashAreaAttack(dashIndex, transform.position, target);
                }
            }
        }
        lifeTime -= Time.deltaTime;
        if (lifeTime <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
