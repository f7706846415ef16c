using Mirror;
using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEngine.SceneManagement;
#endif

public class DoorChoiceRoomRewardSpawner : NetworkBehaviour, IRandomID
{
    public int RandomID { get; private set; }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, new Vector3(4, 3));
    }
    public override void OnStartServer()
    {
        base.OnStartServer();

        var rand = new System.Random(RandomID);

        var num = rand.Next(0, 4);
        switch (num)
        {
            case 1:
                var entity = PropDatabase.FindPropById("AltarOfEnchant_Dual");
                if (entity)
                    SpawnProp(entity.propPrefab, transform.position, rand);
                break;
            case 2:
                var entity1 = PropDatabase.FindPropById("SephiriteSpawner-StoneTablet");
                if (entity1)
                    SpawnProp(entity1.propPrefab, transform.position, rand);
                break;
            case 3:
                var entity2 = PropDatabase.FindPropById("MaxHPDispenser");
                if (entity2)
                    SpawnProp(entity2.propPrefab, transform.position, rand);
                break;
            default:
                var entity3 = PropDatabase.FindPropById("EXPChest");
                if (entity3)
                    SpawnProp(entity3.propPrefab, transform.position, rand);
                break;
        }
    }

    public void SetRandomID(int id) { RandomID = id; }

    void SpawnProp(GameObject prefab, Vector3 pos, System.Random rand)
    {
        var obj = Instantiate(prefab, pos, Quaternion.identity);
        foreach (var item in obj.GetComponents<IRandomID>())
        {
            item.SetRandomID(rand.Next());
        }

        NetworkServer.Spawn(obj);
    }
}
