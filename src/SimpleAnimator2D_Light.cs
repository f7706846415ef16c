/*
 * Animates the cookie sprite of each Light2D by stepping through sprites on a timer. Loop wraps to
 * the first frame, Once holds the last, and OnceAndDisable holds the last and deactivates the
 * GameObject. randomStartIdx picks a random starting frame in Start, and ResetAnimation returns to
 * frame 0.
 */
using System;
using System.Data.Common;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static SimpleAnimator2D_UI;

public class SimpleAnimator2D_Light : MonoBehaviour
{
    public enum EAnimationType
    {
        Loop,
        Once,
        OnceAndDisable
    }

    public EAnimationType animationType;
    public Light2D[] lights = new Light2D[0];
    private int currentIdx = 0;
    public Sprite[] sprites = new Sprite[0];
    public bool randomStartIdx = false;
    public Timer animationTimer = new Timer(0.05f);

    private void Start()
    {
        if (randomStartIdx)
        {
            // The integer Random.Range excludes its upper bound, so the start frame lies from 0 to
            // sprites.Length minus 1.
            currentIdx = UnityEngine.Random.Range(0, sprites.Length);
        }
    }

    private void Update()
    {
        if (animationTimer.Update(Time.deltaTime))
        {
            // The index advances before it is applied, so the first tick shows the frame after the
            // starting one.
            currentIdx++;

            if (currentIdx >= sprites.Length)
            {
                if (animationType == EAnimationType.Once)
                {
                    currentIdx = sprites.Length - 1;
                }
                else if (animationType == EAnimationType.OnceAndDisable)
                {
                    currentIdx = sprites.Length - 1;
                    // Disabling stops Update but keeps the last index, so a re-enable without
                    // ResetAnimation overflows on the next tick and disables again.
                    this.gameObject.SetActive(false);
                }
                else if (animationType == EAnimationType.Loop)
                {
                    currentIdx = 0;
                }
            }

            foreach (var light in lights)
                light.lightCookieSprite = sprites[currentIdx];
        }
    }

    public void ResetAnimation()
    {
        currentIdx = 0;

        // sprites must hold at least one frame, since frame 0 is read directly.
        foreach( var light in lights)
            light.lightCookieSprite = sprites[currentIdx];
    }
}
