/*
 * Runs a pickup orb that holds one instantiated Miracle. Highlighting the orb plays a sound and
 * shows the miracle tooltip above it, and un-highlighting closes the tooltip. The orb can be used
 * only while Connected is set. Using it first gives the miracle's items to the actor's inventory,
 * then passes the miracle id to the actor's MiracleController and clears Connected, so the orb
 * cannot be used again. SetMiracle has to run before any interaction, because it is what fills
 * Connected.
 */
using UnityEngine;
using System.Linq;
using FMODUnity;

public class MiracleOrb : Interactable
{
    public Miracle Connected { get; protected set; }
    
    public GameObject selectFxPrefab;

    public StudioEventEmitter selectSoundEvent;
    public StudioEventEmitter inSoundEvent;
    public SpriteRenderer miracleSpriteRenderer; // 인스펙터 상에 등록된 sprite renderer


    public override void InteractionHighlighted()
    {
        base.InteractionHighlighted();

        if(inSoundEvent)
            inSoundEvent.Play();

        UIManager.Instance.GetElement<UI_MiracleTooltip>().Open(null, null, Vector2.zero, Connected);
        UIManager.Instance.GetElement<UI_MiracleTooltip>().ActivateFGuide();
        // The tooltip is pinned by its bottom-centre pivot (0.5, 0) at Height + 0.25 above the
        // orb's transform, so it sits just over the orb.
        UIManager.Instance.GetElement<UI_MiracleTooltip>().AttachToWorldTarget(transform, new Vector2(0.5f, 0), new Vector3(0, Height + .25f));
    }

    public override void InteractionDisabled()
    {
        base.InteractionDisabled();

        UIManager.Instance.GetElement<UI_MiracleTooltip>().Close();
    }

    public override bool IsInteractable(GameObject actor)
    {
        return base.IsInteractable(actor) && Connected != null;
    }

    public override void Interactive(GameObject actor)
    {
        base.Interactive(actor);

        UnitAvatar actorAvatar = actor.GetComponent<UnitAvatar>();
        if (actorAvatar && Connected.Items != null)
        {
            // If the miracle has 2 items and only 1 Charm slot is empty, this logs a warning and
            // returns before the miracle is granted, so Connected stays set and the orb can be
            // used again.
            if (actorAvatar.Inventory.GetEmptySlotCount(EItemType.Charm) < Connected.Items.Count)
            {
                Debug.LogWarning("인벤토리 꽉차서 실패");
                return;
            }
            actorAvatar.Inventory.AddItems(Connected.Items.ToArray(), true);
        }

        if (actor.TryGetComponent<MiracleController>(out MiracleController miracleController))
        {
            miracleController.AddMiracle(Connected.id);
            // Once Connected is null, IsInteractable turns false, and MiracleSelector's Update
            // sees that this orb was taken.
            Connected = null;

            CreateSelectFx(transform.position, miracleController.TopdownActor.CenterYPos);

            if (selectSoundEvent)
                selectSoundEvent.Play();
        }
    }
    
    /// <summary>
    /// The default effect is spawned at the orb, with its body height set to the actor's centre Y.
    /// Subclasses can override this.
    /// </summary>
    protected virtual void CreateSelectFx(Vector2 pos, float yPos)
    {
        SpriteFx.Pool.Spawn(selectFxPrefab, pos).SetBodyYPos(yPos);
    }

    public virtual void SetMiracle(Miracle prefab, int seed)
    {
        miracleSpriteRenderer.sprite = prefab.miracleImage;
        // The sprite comes from the prefab, but Connected refers to a new child copy of it, not to
        // the prefab itself.
        Connected = Instantiate(prefab, transform);
    }
}
