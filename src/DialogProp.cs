/*
 * A lore prop the player interacts with: each instance registers itself in the static
 * dialogPropGroup under its lore entity's group name, and interaction either opens an image panel
 * or shows a speech bubble. The bubble's life follows the Interactable events: highlighting keeps
 * it, while losing the highlight or interacting again after the text ends starts a 0.5-second
 * timer in Update that despawns it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogProp : MonoBehaviour
{
    [Header("Lore Entity")]
    public LoreEntity loreEntity;
    public LocalizedString cannotOpenInBattleStateString = new LocalizedString("UI_CannotOpenInBattleState");

    [Header("Dialog Prop")]
    public FMODUnity.StudioEventEmitter speechSound;
    [Message("이 프롭의 대사 출력 위치를 지정합니다. 비어있으면 프롭 위치에 출력됩니다.")]
    public Transform dialogSpeakerOverride;
    
    public float dialogOffset = 2f;

    /// <summary>
    /// Grace period before a bubble despawns; reset whenever a bubble is created or the prop is
    /// highlighted again.
    /// </summary>
    Timer autoDespawnTimer = new Timer(0.5f);
    bool autoDespawn;
    UI_SpeechBubble currentSaying;
    Interactable interactable;
    bool isHighlighted;

    void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
        interactable.OnInteractionHighlighted += HandleInteractionHighlighted;
        interactable.OnInteractionDisabled += HandleInteractionDisabled;

        // Without a lore entity the prop can't be used and joins no group; its handlers stay
        // subscribed.
        if (loreEntity == null)
        {
            this.interactable.enabled = false;
            return;
        }

        string groupName = loreEntity != null ? loreEntity.dialogPropGroupName : "";

        // An empty group name files the prop under NoneGroup.
        if (groupName.Length > 0)
        {
            if (!dialogPropGroup.ContainsKey(groupName))
                dialogPropGroup.Add(groupName, new List<DialogProp>());

            dialogPropGroup[groupName].Add(this);
        }
        else
        {
            if (!dialogPropGroup.ContainsKey("NoneGroup"))
                dialogPropGroup.Add("NoneGroup", new List<DialogProp>());

            dialogPropGroup["NoneGroup"].Add(this);
        }
    }

    void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
        interactable.OnInteractionHighlighted -= HandleInteractionHighlighted;
        interactable.OnInteractionDisabled -= HandleInteractionDisabled;

        // Props without a lore entity were never registered, so there is nothing to remove.
        if (loreEntity == null)
            return;

        string groupName = loreEntity != null ? loreEntity.dialogPropGroupName : "";

        if (groupName.Length > 0)
        {
            if (!dialogPropGroup.ContainsKey(groupName))
                dialogPropGroup.Add(groupName, new List<DialogProp>());

            dialogPropGroup[groupName].Remove(this);
        }
        else
        {
            if (!dialogPropGroup.ContainsKey("NoneGroup"))
                dialogPropGroup.Add("NoneGroup", new List<DialogProp>());

            dialogPropGroup["NoneGroup"].Remove(this);
        }

        // A bubble still on screen is despawned together with the prop.
        if (currentSaying)
        {
            currentSaying.Despawn();
            currentSaying = null;
        }
    }

    public bool CanBeViewed() { return loreEntity != null && loreEntity.CanBeViewed(); }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + Vector3.up * dialogOffset, 0.25f);
    }

    /// <summary>
    /// Only UnitAvatar actors get the battle check and lore activation; isInBattle is treated as a
    /// counter, blocked while above 0.
    /// </summary>
    void HandleInteraction(GameObject actor)
    {
        if (actor.TryGetComponent<UnitAvatar>(out var unitAvatar))
        {
            if(unitAvatar.isInBattle > 0)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotOpenInBattleStateString.ToString(), addToChat:false);
                return;
            }

            if (unitAvatar.TryGetComponent<LoreController>(out var loreController))
            {
                loreController.ActivateLore(this.loreEntity);
            }

        }

        // loreEntity is non-null here because Awake disabled interaction otherwise.
        if (loreEntity.displayType == ELoreDisplayType.ImagePrefab)
        {
            UIManager.Instance.GetElement<UI_LorePanel>().Open(loreEntity.imagePrefab);
        }
        else
        {
            CreateSpeechBubble(actor);
        }

    }
    /// <summary>
    /// Cancels a pending despawn so the bubble stays while the player is in range.
    /// </summary>
    void HandleInteractionHighlighted()
    {
        if (currentSaying)
        {
            currentSaying.EnableDespawnGuideOnEOS();
            autoDespawn = false;
            autoDespawnTimer.Ratio = 0f;
        }

        isHighlighted = true;
    }
    /// <summary>
    /// Starts the despawn countdown once the player is no longer in range.
    /// </summary>
    void HandleInteractionDisabled()
    {
        if (currentSaying)
        {
            currentSaying.DisableDespawnGuideOnEOS();
            autoDespawn = true;
        }

        isHighlighted = false;
    }

    private void Update()
    {
        if (currentSaying != null)
        {
            interactable.hideGuide = true;


            // The timer only advances while the bubble is due to despawn and is reset on
            // highlight, so leaving and returning within 0.5 seconds keeps the bubble.
            if (autoDespawn == true || isHighlighted == false)
            {
                currentSaying.DisableDespawnGuideOnEOS();

                if (autoDespawnTimer.Update(Time.deltaTime))
                {
                    currentSaying.Despawn();
                    currentSaying = null;

                }
            }
            else
            {
                currentSaying.EnableDespawnGuideOnEOS();
            }
        }
        else
        {
            interactable.hideGuide = false;
        }
    }

    /// <summary>
    /// A repeat interaction skips unfinished text, or schedules the despawn if the text has ended.
    /// Speech anchors the bubble on the prop; Monologue anchors it above the actor at its rendered
    /// height plus dialogOffset, for example 1.5 + 2 = 3.5. Other lore types show nothing.
    /// </summary>
    public void CreateSpeechBubble(GameObject actor)
    {
        if (currentSaying)
        {
            if (currentSaying.IsEOS == false)
            {
                currentSaying.Skip();
            }
            else
            {
                autoDespawn = true;
            }
        }
        else
        {
            if (loreEntity != null && loreEntity.type == ELoreType.Speech)
            {
                currentSaying = CreateSpeechBubble(transform, dialogOffset, "", loreEntity.GetDialogPropDescription(), false);
                currentSaying.SetSpeechSound(speechSound);
            }
            else if (loreEntity != null && loreEntity.type == ELoreType.Monologue)
            {
                float height = 1f;
                var rendering = actor.GetComponent<TopdownActorRenderingMetadata>();
                if(rendering)
                {
                    height = rendering.size.y;
                }

                currentSaying = CreateSpeechBubble(actor.transform, height + dialogOffset, "", loreEntity.GetDialogPropDescription(), false);
            }
        }
    }

    /// <summary>
    /// The bubble is placed at speakerTransform, which is also its speaker (for a Monologue, the
    /// actor) unless dialogSpeakerOverride is set.
    /// </summary>
    public UI_SpeechBubble CreateSpeechBubble(Transform speakerTransform, float height, string name, string context, bool showName = true)
    {
        autoDespawn = false;
        autoDespawnTimer.Ratio = 0f;
        var showBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(speakerTransform.position);

        var speakerName = showName ? name : "";
        bool isMonologue = loreEntity != null && loreEntity.type == ELoreType.Monologue;
        showBubble.Initialize(height, speakerName, context, 0f, isMonologue);

        var speaker = dialogSpeakerOverride;
        if (speaker == null)
            speaker = speakerTransform;

        showBubble.speaker = speaker;
        showBubble.EnableDespawnGuideOnEOS();

        return showBubble;
    }

    /// <summary>
    /// Shared by all instances; entries are added in Awake and removed in OnDestroy.
    /// </summary>
    public static Dictionary<string, List<DialogProp>> dialogPropGroup = new Dictionary<string, List<DialogProp>>();
}
