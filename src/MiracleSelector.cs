/*
 * Lays out miracleCount MiracleOrbs in a row below the selector and gives each one a different
 * miracle of targetTier, picked with a generator seeded by RandomID. SetRandomID must run before
 * Start for the seed to take effect. Each frame, Update checks whether any orb's Connected has
 * been cleared. When one has, it raises OnSelectMiracle and hides all the orbs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MiracleSelector : MonoBehaviour, IRandomID
{
    public GameObject miracleOrbPrefab;
    
    public float miraclePointYOffset = -2;
    public Miracle.ETier targetTier = Miracle.ETier.Tier1;
    public int miracleCount = 3;
    public int RandomID { get; private set; }

    private List<MiracleOrb> orbs = new List<MiracleOrb>();

    public event Action OnSelectMiracle;

    private void OnDrawGizmos()
    {
        // Gizmos mark the same positions that Start uses. With a count of 3, the x offsets are
        // -2.5, 0 and 2.5.
        for(int i = 0; i < miracleCount; i ++)
        {
            Gizmos.DrawWireSphere(
                transform.position 
                + new Vector3(
                    i * 2.5f - (miracleCount - 1) * 1.25f,
                    miraclePointYOffset),
                1);
        }    
    }

    void Start()
    {
        orbs.Clear();

        System.Random rand = new System.Random(RandomID);
        List<Miracle> candidate = MiracleDatabase.FindMireclesByTier(targetTier);
        for (int i = 0; i < miracleCount; i++)
        {
            int mirecleRandomID = rand.Next(0, candidate.Count);
            // The orbs are parented to the selector's parent rather than to the selector.
            MiracleOrb orb = Instantiate(
                    miracleOrbPrefab,
                    transform.position + new Vector3(
                    i * 2.5f - (miracleCount - 1) * 1.25f, 
                    miraclePointYOffset),
                    Quaternion.identity,
                    transform.parent).GetComponent<MiracleOrb>();

            orb.SetMiracle(
                candidate[mirecleRandomID],
                rand.Next()
            );
            orbs.Add(orb);
            // Removing the index that was drawn stops the same miracle from being offered twice in
            // one row.
            candidate.RemoveAt(mirecleRandomID);
        }
    }

    void Update()
    {
        bool fire = false;
        // Clearing the list after firing empties it, so the event is raised only once per
        // selection.
        foreach (MiracleOrb orb in orbs)
        {
            if(orb.Connected == null)
            {
                fire = true; 
                break;
            }
        }

        if (fire)
        {
            OnSelectMiracle?.Invoke();
            foreach (MiracleOrb orb in orbs)
            {
                orb.gameObject.SetActive(false);
            }
            orbs.Clear();
        }
    }

    public void SetRandomID(int id)
    {
        RandomID = id;
    }
}
