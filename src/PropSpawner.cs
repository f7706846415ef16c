/*
 * Spawns two independent groups of networked props at offsets from this object whenever a lever
 * powers it, replacing a group only when its previous props are gone or broken. SetPowerByLever
 * calls Spawn. Spawn checks and refills the first group from spawnPoints and propPrefab, then the
 * second from spawnPoints2 and propPrefab2. The spawnedProps lists record what each group has put
 * out. OnDrawGizmos shows the two sets of offsets in the editor, red for the first group and green
 * for the second.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PropSpawner : MonoBehaviour, IPower
{
    /// <summary>
    /// Offsets are added to transform.position only, so the object's rotation and scale don't move
    /// the spawn spots.
    /// </summary>
    public Vector3[] spawnPoints = new Vector3[0];
    [Header("Prop 1")]
    public GameObject spawnFxPrefab;
    public GameObject propPrefab;
    public List<GameObject> spawnedProps = new List<GameObject>();

    public Vector3[] spawnPoints2 = new Vector3[0];
    [Header("Prop 2")]
    public GameObject spawnFxPrefab2;
    public GameObject propPrefab2;
    public List<GameObject> spawnedProps2 = new List<GameObject>();


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (var point in spawnPoints)
        {
            Gizmos.DrawWireSphere(transform.position + point, 0.33f);
        }
        
        Gizmos.color = Color.green;
        foreach (var point in spawnPoints2)
        {
            Gizmos.DrawWireSphere(transform.position + point, 0.33f);
        }
    }

    public void SetPowerByLever(bool value)
    {
        Spawn();
    }

    /// <summary>
    /// Mirror's Server attribute lets the body run only where a server is active.
    /// </summary>
    [Server]
    void Spawn()
    {
        bool cond1;
        
        // A group that has never spawned, or that was just cleared, refills at once.
        if (spawnedProps.Count == 0)
        {
            cond1 = true;
        }
        else
        {
            bool allBroken = true;
            // Destroyed entries are skipped, so a group whose props are all gone counts as broken.
            // A live prop without BreakableProp stops the check and blocks respawn. For example,
            // three props with one destroyed and two broken respawn, while a single unbroken prop
            // leaves the whole group in place.
            foreach (GameObject objInstance in spawnedProps)
            {
                if (objInstance)
                {
                    BreakableProp prop = objInstance.GetComponent<BreakableProp>();
                    if (prop)
                    {
                        if (!prop.IsBroken)
                        {
                            allBroken = false;
                        }
                    }
                    else
                    {
                        allBroken = false;
                        break;
                    }
                }
            }

            cond1 = allBroken;
        }

        if (cond1)
        {
            foreach (GameObject objInstance in spawnedProps)
            {
                if (objInstance)
                {
                    NetworkServer.Destroy(objInstance);
                }
            }
            spawnedProps.Clear();

            foreach (Vector3 point in spawnPoints)
            {
                // New props are parented to this object's parent, so they sit beside the spawner
                // in the hierarchy rather than under it. NetworkServer.Spawn then replicates each
                // one to clients.
                GameObject instance = Instantiate(propPrefab, transform.position + point, Quaternion.identity, transform.parent);
                spawnedProps.Add(instance);

                if (spawnFxPrefab)
                {
                    SpriteFx.Pool.Spawn(spawnFxPrefab,  transform.position + point);
                }

                NetworkServer.Spawn(instance);
            }
        }
        
        // The second group repeats the same test and refill on its own, so one group can respawn
        // while the other stays.
        bool cond2;
        
        if (spawnedProps2.Count == 0)
        {
            cond2 = true;
        }
        else
        {
            bool allBroken = true;
            foreach (GameObject objInstance in spawnedProps2)
            {
                if (objInstance)
                {
                    BreakableProp prop = objInstance.GetComponent<BreakableProp>();
                    if (prop)
                    {
                        if (!prop.IsBroken)
                        {
                            allBroken = false;
                        }
                    }
                    else
                    {
                        allBroken = false;
                        break;
                    }
                }
            }

            cond2 = allBroken;
        }

        if (cond2)
        {
            foreach (GameObject objInstance in spawnedProps2)
            {
                if (objInstance)
                {
                    Destroy(objInstance);
                }
            }
            spawnedProps2.Clear();

            foreach (Vector3 point in spawnPoints2)
            {
                GameObject instance = Instantiate(propPrefab2, transform.position + point, Quaternion.identity, transform.parent);
                spawnedProps2.Add(instance);

                if (spawnFxPrefab2)
                {
                    SpriteFx.Pool.Spawn(spawnFxPrefab2, transform.position + point);
                }

                NetworkServer.Spawn(instance);
            }
        }
    }
}
