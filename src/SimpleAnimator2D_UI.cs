/*
 * Uses the same timed frame stepping as the light animator, applied to UI Image sprites. Loop
 * wraps, Once holds the last frame, and OnceAndDisable holds it and deactivates the object.
 * randomStartIdx picks the first frame in Start.
 */
using System;
using System.Data.Common;
using System.Drawing;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Rendering.DebugUI;

public class SimpleAnimator2D_UI : MonoBehaviour
{
    public enum EAnimationType
    {
        Loop,
        Once,
        OnceAndDisable
    }

    public EAnimationType animationType;
    public Image[] images = new Image[0];
    private int currentIdx = 0;
    public Sprite[] sprites = new Sprite[0];
    public bool randomStartIdx = false;
    public Timer animationTimer = new Timer(0.05f);

    private void Start()
    {
        if (randomStartIdx)
        {
            // The random start is drawn from 0 up to, but not including, sprites.Length.
            currentIdx = UnityEngine.Random.Range(0, sprites.Length);
        }
    }

    private void Update()
    {
        if (animationTimer.Update(Time.deltaTime))
        {
            currentIdx++;

            // Every branch then indexes sprites, so at least one frame is required.
            if (currentIdx >= sprites.Length)
            {
                if (animationType == EAnimationType.Once)
                {
                    currentIdx = sprites.Length - 1;
                }
                else if (animationType == EAnimationType.OnceAndDisable)
                {
                    currentIdx = sprites.Length - 1;
                    // The last sprite is still assigned below on this tick before Update stops
                    // running.
                    this.gameObject.SetActive(false);
                }
                else if (animationType == EAnimationType.Loop)
                {
                    currentIdx = 0;
                }
            }

            foreach( var image in images)
                image.sprite = sprites[currentIdx];
        }
    }

    /// <summary>
    /// Call this before re-enabling a finished OnceAndDisable animation; otherwise its next tick
    /// disables it again.
    /// </summary>
    public void ResetAnimation()
    {
        currentIdx = 0;

        foreach (var image in images)
            image.sprite = sprites[currentIdx];
    }
}
