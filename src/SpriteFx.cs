using UnityEngine;

/// <summary>
/// Pooled sprite effect, spawned by prefab or by name from the "FX" resources. On multiplayer an
/// effect can be made see-through as the options ask: "MyFX" for the local player's own effects,
/// "PartyMemberFX" for the others' (1, 2, 3: alpha 0.5, 0.15, 0; else opaque).
/// </summary>
public class SpriteFx : Effect
{
    public static ObjectPoolingFactory<SpriteFx> Pool;

    public Animator2D_SpriteRenderer animator2D;
    /// <summary>How fast its animation plays (1: as made).</summary>
    public float animationSpeed = 1f;
    /// <summary>An animation of its own that plays instead of the plain one and ends it when asked (a circle that closes).</summary>
    public MonoBehaviour overrideAnimationTransition;

    /// <param name="ownerIndex">1 for the local player's own effect, 0 for a party member's.</param>
    public void SetTransparentOnMultiplayer(bool isTransparent, int ownerIndex)
    {
        SetTransparentOnMultiplayer(gameObject, isTransparent, ownerIndex);
    }

    /// <summary>Makes the sprites under obj see-through as the options ask (see above).</summary>
    public static void SetTransparentOnMultiplayer(GameObject obj, bool isTransparent, int ownerIndex)
    {
        int option = 0;
        if (isTransparent && OptionsBinding.Instance != null)
        {
            option = ownerIndex == 0 ? OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1)
                : ownerIndex == 1 ? OptionsBinding.Instance.Options.GetInt("MyFX", 0) : 0;
        }
        float alpha = option == 1 ? 0.5f : option == 2 ? 0.15f : option == 3 ? 0f : 1f;
        foreach (SpriteRenderer renderer in obj.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, alpha);
        }
    }

    /// <summary>Tints the effect's sprites.</summary>
    public void SetColor(Color color)
    {
        foreach (SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.color = color;
        }
    }

    /// <summary>Plays the effect again from its entry state.</summary>
    public void SetEntryState()
    {
        animator2D.SetEntryState();
    }
}
