using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shop whose stock is a list of replenishments laid out for the player to pick up; one that was
/// bought is marked purchased and can no longer be picked.
/// </summary>
public class ReplenishmentShop : MonoBehaviour
{
    [Serializable]
    public class Replenishment
    {
        public bool purchased;
    }

    public List<Replenishment> replenishments = new List<Replenishment>();
}
