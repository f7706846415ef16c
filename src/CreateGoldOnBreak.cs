/*
 * Drops coins when the BreakableProp on the same object breaks; only the server spawns them. The
 * count is seeded by RandomID, so the same ID always yields the same count, while positions and
 * launch forces use Unity's shared random.
 */
using Mirror;
using System;
using UnityEngine;

public class CreateGoldOnBreak : NetworkBehaviour, IRandomID
{
    public int coinMin = 1;
    public int coinMax = 3;

    BreakableProp prop;
    public int RandomID { get; private set; }

    public void SetRandomID(int id) { RandomID = id; }

    void Awake()
    {
        prop = GetComponent<BreakableProp>();
        prop.OnBreak += HandleBreak;
    }

    private void OnDestroy()
    {
        prop.OnBreak -= HandleBreak;
        prop = null;
    }

    private void HandleBreak(BreakableProp prop)
    {
        if (isServer == false)
            return;

        var random = new System.Random(RandomID);
        // coinMax is inclusive: 1 and 3 give Next(1, 4), which is 1 to 3 coins.
        int count = random.Next(coinMin, coinMax + 1);

        for (int i = 0; i < count; i++)
        {
            var obj = Instantiate(Resources.Load<GameObject>("Money"), transform.position + (Vector3)UnityEngine.Random.insideUnitCircle, Quaternion.identity);
            obj.GetComponent<Money>().AddPhysicalForce(UnityEngine.Random.insideUnitCircle * 6.5f, UnityEngine.Random.Range(5f, 8f));
            NetworkServer.Spawn(obj);
        }
    }
}
