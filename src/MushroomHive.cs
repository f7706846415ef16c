/*
 * Animates a cluster of mushrooms. Each mushroom has its own timer that fires a bounce trigger
 * after a random 0.5 to 5 second interval. The trigger moves the animator from IDLE to BOUNCE,
 * which returns to IDLE straight away. Any state moves to BROKEN once the BreakableProp is broken,
 * and a client-side break hides the shadows. The timer and trigger lists are built in Start,
 * index-matched to mushrooms.
 */
using System.Collections.Generic;

using UnityEngine;
using FMODUnity;

public class MushroomHive : MonoBehaviour
{
    private BreakableProp prop;

    public List<Animator2D_SpriteRenderer> mushrooms = new List<Animator2D_SpriteRenderer>();
    public List<GameObject> shadows = new List<GameObject>();

    private List<Timer> mushroomBounceTimer = new List<Timer>();
    private List<Trigger> mushroomBounceTrigger = new List<Trigger>();
    void Start()
    {
        prop = GetComponent<BreakableProp>();
        prop.OnBreak_ClientSide += OnBreak_ClientSide;

         
        foreach (Animator2D_SpriteRenderer animator2D_SpriteRenderer in mushrooms)
        {
            // Random start intervals keep the mushrooms from bouncing in step.
            mushroomBounceTimer.Add(new Timer(Random.Range(0.5f, 5f), true));

            Trigger bounceTrigger = new Trigger();
            mushroomBounceTrigger.Add(bounceTrigger);

            List<FSMTransitionMetadata> fsmTransitionMetadatas = new List<FSMTransitionMetadata>();
            fsmTransitionMetadatas.Add(new FSMTransitionMetadata("IDLE", "BOUNCE", new FSMTransitionCriteria(bounceTrigger.IsTriggered)));
            fsmTransitionMetadatas.Add(new FSMTransitionMetadata("BOUNCE", "IDLE", new FSMTransitionCriteria(() => true)));
            fsmTransitionMetadatas.Add(new FSMTransitionMetadata("ANY", "BROKEN", new FSMTransitionCriteria(() => prop.IsBroken), false));
            animator2D_SpriteRenderer.SetTransition(fsmTransitionMetadatas);
            // Each time the speed is read, GetSpeed returns a random rate between 0.5 and 2.
            animator2D_SpriteRenderer.SetAnimationSpeed("BOUNCE", GetSpeed);   
        }

    }

    private void OnBreak_ClientSide()
    {
        foreach (GameObject shadow in shadows)
        {
            shadow.SetActive(false);
        }
    }

    void Update()
    {
        // This indexes the timers and triggers by mushroom index, so mushrooms must not grow after
        // Start.
        for (int i = 0; i < mushrooms.Count; i++)
        {
            if (mushroomBounceTimer[i].Update(Time.deltaTime))
            {
                mushroomBounceTrigger[i].SetValue(true);
                // Each firing draws a new interval for the next bounce.
                mushroomBounceTimer[i].time = Random.Range(0.5f, 5f);
            }
        }
    }

    private float GetSpeed()
    {
        return Random.Range(0.5f, 2f);
    }
}
