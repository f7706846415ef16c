/*
 * Plays an FMOD event once, the first time the camera's observer stands inside this object's 2D
 * collider; nothing resets it afterwards.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

public class SoundEffectTrigger : MonoBehaviour
{
    private Collider2D currentCollider2D;
    public StudioEventEmitter soundEvent;

    private bool isPlayed = false;
    
    private void Awake()
    {
        // Requires a Collider2D on the same GameObject; OverlapPoint is called on it every frame
        // until the sound has played.
        currentCollider2D = GetComponent<Collider2D>();
    }

    private void Update()
    {
        if (GameCamera.Instance == null || GameCamera.Instance.Observer == null)
            return;
        
        if (isPlayed)
            return;

        if (soundEvent == null)
            return;
        
        if (currentCollider2D.OverlapPoint(GameCamera.Instance.Observer.transform.position))
        {
            soundEvent.Play();
            isPlayed = true;
        }
    }
}
