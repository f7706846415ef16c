/*
 * Steps a sprite sequence across several SpriteRenderers on a timer, either looping or raising
 * OnAnimationEnd once at the end. It also sets those renderers' material and transparency from a
 * per-player options value. SetEntryState restarts at frame 0, and Update advances one frame each
 * time the timer reports. SetTransparentOnMultiplayer is a separate call for the visibility
 * setting.
 */
using System;
using UnityEngine;

public class SimpleAnimator2D_FX : MonoBehaviour
{
    public enum EAnimationType
    {
        Loop,
        Once,
    }

    public EAnimationType animationType;
    public SpriteRenderer[] renderers = new SpriteRenderer[0];
    public Sprite[] sprites = new Sprite[0];
    public Timer animationTimer = new Timer(0.05f);
    /// <summary>
    /// Ranges from 0 to sprites.Length; in Once mode it stays at sprites.Length after the end.
    /// </summary>
    private int currentIdx = 0;

    public Material defaultMaterial;

    public event Action OnAnimationEnd;

    /// <summary>
    /// Requires at least one sprite, because frame 0 is read directly.
    /// </summary>
    public void SetEntryState()
    {
        currentIdx = 0;

        foreach(var renderer in renderers)
            renderer.sprite = sprites[currentIdx];
    }

    public void Update()
    {
        if(animationTimer.Update(Time.deltaTime))
        {
            // With four sprites in Once mode, the frames go 0 to 3, then the index becomes 4 and
            // the event fires. Later ticks fail this check, so the index stays at 4 and the event
            // does not fire again.
            if(currentIdx < sprites.Length)
            {
                currentIdx++;

                if( currentIdx >= sprites.Length )
                {
                    if( animationType == EAnimationType.Once )
                    {
                        OnAnimationEnd?.Invoke();
                    }
                    else if( animationType == EAnimationType.Loop )
                    {
                        // Loop wraps within the same tick, so the frame after the last one is the
                        // first.
                        currentIdx = 0;
                    }
                }
            }

            foreach (var renderer in renderers)
                renderer.sprite = sprites.SafeRandomAccess(currentIdx);
        }
    }

    public void SetTransparentOnMultiplayer(bool isTransparent, int ownerIndex)
    {
        // Turning transparency off always restores the default material and full opacity.
        if(isTransparent == false)
        {
            foreach (var renderer in renderers)
            {
                renderer.sharedMaterial = defaultMaterial;
                renderer.color = new Color(1, 1, 1, 1);
            }

            return;
        }
        
        // Without options the renderers keep their current look.
        if(OptionsBinding.Instance == null)
        {
            return;
        }

        int option = 0;

        // Index 0 reads the party-member setting, with a fallback of 1, and index 1 reads the
        // player's own setting, with a fallback of 0. Any other index keeps option 0 and reaches
        // the default branch.
        if(ownerIndex == 0)
        {
            option = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        }

        else if(ownerIndex == 1)
        {
            option = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
        }

        // Option 1 gives alpha 0.5, option 2 gives 0.15 and option 3 gives 0, which makes the
        // effect invisible. The lit material is swapped in only when CombatManager exists, while
        // the alpha changes either way.
        switch (option)
        {
            case 1:
                foreach (var renderer in renderers)
                {
                    if (CombatManager.Instance != null)
                    {
                        renderer.sharedMaterial = CombatManager.Instance.spriteLitMaterial;
                    }

                    renderer.color = new Color(1, 1, 1, 0.5f);
                }
                break;

            case 2:
                foreach (var renderer in renderers)
                {
                    if (CombatManager.Instance != null)
                    {
                        renderer.sharedMaterial = CombatManager.Instance.spriteLitMaterial;
                    }

                    renderer.color = new Color(1, 1, 1, 0.15f);
                }
                break;

            case 3:
                foreach (var renderer in renderers)
                {
                    if (CombatManager.Instance != null)
                    {
                        renderer.sharedMaterial = CombatManager.Instance.spriteLitMaterial;
                    }

                    renderer.color = new Color(1, 1, 1, 0f);
                }
                break;

            // Any unlisted option, including 0, restores the default material at full opacity.
            default:
                foreach (var renderer in renderers)
                {
                    renderer.sharedMaterial = defaultMaterial;
                    renderer.color = new Color(1, 1, 1, 1);
                }
                break;
        }
    }
}
