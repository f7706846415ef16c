using UnityEngine;

/// <summary>
/// Adds no behaviour of its own over Charm_Basic.
/// </summary>
public class Charm_AttackBuffOnHealthLoss : Charm_Basic
{
}
