using UnityEngine;

/// <summary>
/// Makes a summoned unit wither: on the server it loses decayHp over decayTime seconds, evenly,
/// and dies when its HP runs out.
/// </summary>
public class UnitAddon_TimedHPDecay : MonoBehaviour
{
    public float decayHp;
    public float decayTime = 60f;

    private UnitAvatar unit;

    private void Start()
    {
        unit = GetComponent<UnitAvatar>();
    }

    private void Update()
    {
        if (!unit || !unit.isServer || unit.IsDead)
        {
            return;
        }

        float hp = unit.hp - decayHp / decayTime * Time.deltaTime;
        if (hp > 0f)
        {
            unit.SetHp(hp);
        }
        else
        {
            unit.ForceDie();
        }
    }
}
