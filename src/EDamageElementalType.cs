/// <summary>
/// Element of a damage. The order is used as an index (prefab lists per element, a random
/// element from 0 to 3).
/// </summary>
public enum EDamageElementalType
{
    Physical,
    Fire,
    Ice,
    Lightning,
}
