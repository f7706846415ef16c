using Mirror;
using UnityEngine;

/// <summary>
/// Added to a unit whose body should not stay: once the unit is dead, its body is removed after
/// delay seconds (from the network on the server).
/// </summary>
public class UnitAddon_CorpseRemover : MonoBehaviour
{
    public float delay = 1f;
    private UnitAvatar unit;
    private float deadTime;

    private void Awake()
    {
        unit = GetComponent<UnitAvatar>();
    }

    private void Update()
    {
        if (!unit || !unit.IsDead || (deadTime += Time.deltaTime) < delay)
        {
            return;
        }
        if (unit.isServer)
        {
            NetworkServer.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
