/*
 * Shows one offered reward item in the UI. Initialize looks up the item by the reward's entityID
 * and sets the icon, rotation, rarity background, sub icons, level badge, legendary effect, screen
 * flash and tablet material. Selecting the element opens the tooltip for its item type; for a
 * paired element it also highlights the unique pair in the character status panel, which
 * deselecting or disabling clears through isPairHighlighted. Right clicks, left-button drags and
 * OnButtonClick are passed to listeners as events. Each frame, Update pulses the category frame
 * and, for rare or legendary items, spawns pooled cursor effects around the element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_SephiriteRewardElement : MonoBehaviour, ISelectHandler , IDeselectHandler , IUITooltipOpener, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Set by Initialize. Rotate, OnSelect and Initialize all look up its entityID in ItemDatabase,
    /// so it must be assigned before the element is selected or rotated.
    /// </summary>
    public SephiriteRewardMetadata reward;
    /// <summary>
    /// Assigned only in Initialize; its rotation sets the starting icon rotation for rotatable
    /// stone tablets.
    /// </summary>
    public Sephirite Sephirite { get; private set; }

    public UI_SephiriteRewardPanel parentPanel;
    public Image bgImage;
    public Image dualBgImage;
    public Image categoryFrameImage;
    public Image iconImage;
    /// <summary>
    /// Initialize clears every slot, then fills as many slots as the charm reports.
    /// </summary>
    public Image[] subIconImages = new Image[0];
    public Text nameText;
    public Image levelImage;
    public RectTransform rectTransform => transform as RectTransform;

    /// <summary>
    /// Counted in quarter turns, so 3 gives a 270 degree Z rotation of the icon. It stays 0 unless
    /// the item is a rotatable stone tablet, and it is passed to the stone tablet tooltip.
    /// </summary>
    public int rotation = 0;

    private float categoryFrameAlpha = 1f;
    /// <summary>
    /// Chosen by rarity in Initialize. Any rarity not matched there, including Eternal, falls back
    /// to the common sprite.
    /// </summary>
    public Sprite cummonBGSprite;
    public Sprite uncummonBGSprite;
    public Sprite rareBGSprite;
    public Sprite legendBGSprite;

    public GameObject pairImage;
    public GameObject favoriteImage;
    public bool isPair = false;
    public int targetItemInstanceID = -1; // This is for pair
    /// <summary>
    /// True only from a paired OnSelect until the next OnDeselect or OnDisable, so this element
    /// only undoes a highlight it turned on itself.
    /// </summary>
    private bool isPairHighlighted = false;

    public Animator2D_Basic legendaryFxAnimation;


    // Show기반 Tooltip 알림을 위한 변수들
    public bool Showing { get; set; } = false; // 이 객체의 자세한 정보를 띄우는 중인지
    public UI_BaseTooltip LastTooltip { get; set; } // 이 객체가 열었던 UI Tooltip

    // 성능 최적화
    [Header("Good Item")]
    public UI_CursorFx[] pooled = new UI_CursorFx[0];
    /// <summary>
    /// Advanced in Update by GameTimeManager.UnscaledDeltaTime; one effect spawns each time Update
    /// on the timer returns true.
    /// </summary>
    public Timer goodItemFxTimer = new Timer(0.2f);
    /// <summary>
    /// Initialize sets this only for Rare or Legend; Eternal items get no cursor effects.
    /// </summary>
    public bool isGoodItem = false;
    /// <summary>
    /// Index of the next pooled effect, wrapped back to 0 in Update.
    /// </summary>
    private int poolCount = 0;

    [Header("Colorblind mode for tablet")]
    public Material tabletMaterial;
    public Material tabletMaterial_Colorblind;

    /// <summary>
    /// OnLeftClicked is raised by OnButtonClick and OnRightClicked by a right pointer click. The
    /// drag events fire for the left button only.
    /// </summary>
    public event System.Action<UI_SephiriteRewardElement> OnLeftClicked;
    public event System.Action<UI_SephiriteRewardElement> OnRightClicked;
    public event System.Action<UI_SephiriteRewardElement, PointerEventData> OnBeginDragged;
    public event System.Action<UI_SephiriteRewardElement, PointerEventData> OnEndDragged;

    /// <summary>
    /// Clears Showing and removes a pair highlight this element turned on, so a hidden element does
    /// not leave the status panel highlighted; the panel lookup is null-checked before use.
    /// </summary>
    void OnDisable()
    {
        Showing = false; // obj (highlight) close when disabled (event)

        if(isPairHighlighted) // 대칭쌍 하이라이트를 끈다
        {
            UI_CharacterStatusPanel stat = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
            if(stat)
            {
                stat.UnhighlightUniquePair();
            }
            isPairHighlighted = false;
        }
    }

    /// <summary>
    /// Resets Showing so a re-enabled element does not report an open tooltip.
    /// </summary>
    void OnEnable()
    {
        Showing = false; // obj (highlight) close when disabled (event)
    }

    void Update()
    {
        if (isGoodItem)
        {
            if (goodItemFxTimer.Update(GameTimeManager.UnscaledDeltaTime))
            {
                // Wraps before use: with 4 pooled effects the indices run 0, 1, 2, 3, then back to
                // 0.
                if (poolCount >= pooled.Length) poolCount = 0;
                pooled[poolCount].Spawn();
                // Places the effect at a random point within 40 units of the element.
                pooled[poolCount].transform.position = (Vector2)transform.position + UnityEngine.Random.insideUnitCircle * 40f;
                ++poolCount;
            }
        }

        // Category frame animation
        Color categoryFrameColor = categoryFrameImage.color;
        // Sin runs from -1 to 1, so (0..2) * 0.25 + 0.5 gives an alpha between 0.5 and 1.0,
        // repeating about every 1.57 seconds.
        categoryFrameAlpha = (Mathf.Sin(Time.time * 4f)+1f) * 0.25f + 0.5f;
        categoryFrameColor.a = categoryFrameAlpha;
        categoryFrameImage.color = categoryFrameColor;

    }

    /// <summary>
    /// Returns without changes if the item is not found. Otherwise the rotation is reset to 0, and
    /// the requested value is kept only for rotatable stone tablets; every other item shows an
    /// unrotated icon.
    /// </summary>
    public void Rotate(int rotation)
    {
        ItemEntity itemEntity = ItemDatabase.FindItemById(reward.entityID);
        if (itemEntity == null) return;
        this.rotation = 0;

        if (itemEntity.type == EItemType.StoneTablet)
        {
            if (itemEntity.resourcePrefab.GetComponent<StoneTablet>().isRotatable)
            {
                this.rotation = rotation;
                // For example, a rotation of 2 turns the icon 180 degrees.
                iconImage.rectTransform.rotation = Quaternion.Euler(0f, 0f, rotation * 90);
            }
            else
            {
                iconImage.rectTransform.rotation = Quaternion.identity;
            }
            
        }
        else
        {
            iconImage.rectTransform.rotation = Quaternion.identity;
        }

        // If this element is selected, calling OnSelect again reopens the tooltip, so the stone
        // tablet tooltip receives the new rotation through SetCustomRotation. OnSelect does not
        // read eventData, so null is accepted.
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            OnSelect(null);
        }
    }

    /// <summary>
    /// Picks the tooltip by item type. Charms are opened first and then given their guides and
    /// category set; stone tablets and other items get their guides, and the tablet its rotation,
    /// before Open.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        ItemEntity item = ItemDatabase.FindItemById(reward.entityID);
        if (item.type == EItemType.Charm)
        {
            UIManager.Instance.GetElement<UI_CharmTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, item);
            UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateSephiriteSelectGuide();
            UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateCategorySet(true);
        }
        else if(item.type == EItemType.StoneTablet)
        {
            UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateSephiriteSelectGuide();
            UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateRotateGuide();
            UIManager.Instance.GetElement<UI_StoneTabletTooltip>().SetCustomRotation(rotation);
            UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, item);
        }
        else
        {
            UIManager.Instance.GetElement<UI_ItemTooltip>().ActivateSephiriteSelectGuide();
            UIManager.Instance.GetElement<UI_ItemTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, item);
        }

        // Recording isPairHighlighted lets OnDeselect and OnDisable know they must undo the
        // highlight.
        if(isPair) // 대칭쌍 하이라이트를 켠다
        {
            isPairHighlighted = true;
            UIManager.Instance.GetElement<UI_CharacterStatusPanel>().HighlightUniquePair(targetItemInstanceID);
        }
    }

    /// <summary>
    /// Same cleanup as OnDisable: clears Showing and removes the pair highlight only if this
    /// element set it.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false; // obj (highlight) close when disabled (event)

        if(isPairHighlighted) // 대칭쌍 하이라이트를 끈다
        {
            UI_CharacterStatusPanel stat = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
            if(stat)
            {
                stat.UnhighlightUniquePair();
            }
            isPairHighlighted = false;
        }
    }

    /// <summary>
    /// Resets rotation, the pair marker (id -1) and the favorite marker first, so no state from an
    /// earlier reward remains. The category frame is shown only when containsCategory is true.
    /// </summary>
    public void Initialize(Sephirite sephirite, bool containsCategory, SephiriteRewardMetadata reward)
    {
        this.Sephirite = sephirite;
        this.reward = reward;
        rotation = 0;
        categoryFrameImage.gameObject.SetActive(containsCategory);
        SetPairImage(false, -1);
        SetFavorite(false);

        ItemEntity itemEntity = ItemDatabase.FindItemById(reward.entityID);

        if(itemEntity.type == EItemType.StoneTablet)
        {
            if(itemEntity.resourcePrefab.GetComponent<StoneTablet>().isRotatable)
            {
                // The saved rotation comes from the sephirite, not from the rotation argument
                // Rotate uses.
                rotation = sephirite.rotation;
                iconImage.rectTransform.rotation = Quaternion.Euler(0f, 0f, rotation * 90);
            }
            else
            {
                iconImage.rectTransform.rotation = Quaternion.identity;
            }
            
        }
        else if(itemEntity.type == EItemType.Charm)
        {
            iconImage.rectTransform.rotation = Quaternion.identity;
            if (itemEntity.resourcePrefab)
            {
              Charm_Basic c = itemEntity.resourcePrefab.GetComponent<Charm_Basic>();
              if (c)
              {
                // maxLevel is passed for both arguments, so the badge shows the charm at its
                // maximum level.
                levelImage.sprite = CombatManager.Instance.GetItemLevelMiniSprite(c.maxLevel, c.maxLevel);
                 levelImage.rectTransform.sizeDelta = new Vector2(levelImage.preferredWidth, levelImage.preferredHeight);
              }
            }
        }
        else
        {
            iconImage.rectTransform.rotation = Quaternion.identity;
        }

        iconImage.sprite = itemEntity.icon;


        // Sizes the icon to its sprite's preferred size; sub icons and the level badge are sized
        // the same way.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        
        if (nameText) nameText.text = itemEntity.Name;
        
        // Cleared before the charm fills some slots, so non-charms and charms with fewer sub icons
        // leave the other slots empty.
        foreach (var subIconImage in subIconImages)
        {
            subIconImage.sprite = null;
        }
        bgImage.sprite = itemEntity.rarity switch
        {
            EItemRarity.Uncommon => uncummonBGSprite,
            EItemRarity.Rare => rareBGSprite,
            EItemRarity.Legend => legendBGSprite,
            _ => cummonBGSprite
        };
        // dualBgImage may be unassigned; when present it is shown only for dual items.
        if (dualBgImage)
        {
            dualBgImage.enabled = itemEntity.isDual;
        }

        // Eternal and Legend both enable the effect and restart it from its entry state if it
        // already ran. They then flash the screen in the rarity color for 0.5 in scaled time.
        // Every other rarity hides the effect.
        if(itemEntity.rarity == EItemRarity.Eternal)
        {
            legendaryFxAnimation.gameObject.SetActive(true);
            if (legendaryFxAnimation.IsReady) // 이미 활성화 되었던 녀석이라면 Idle 상태
            {
                legendaryFxAnimation.SetEntryState();
            }

            // Doubling brightens the RGB channels, and the alpha is then overwritten to 0.15.
            Color color = ItemDatabase.EternalColor * 2f;
            color.a = 0.15f;
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(color, 0.5f, EFlashScreenTImeType.SCALED);
        }
        else if(itemEntity.rarity == EItemRarity.Legend)
        {
            legendaryFxAnimation.gameObject.SetActive(true);
            if (legendaryFxAnimation.IsReady) // 이미 활성화 되었던 녀석이라면 Idle 상태
            {
                legendaryFxAnimation.SetEntryState();
            }

            Color color = ItemDatabase.LegendColor * 2f;
            color.a = 0.15f;
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(color, 0.5f, EFlashScreenTImeType.SCALED);
        }
        else
        {
            legendaryFxAnimation.gameObject.SetActive(false);
        }

        if (itemEntity.type == EItemType.Charm && itemEntity.resourcePrefab)
        {
            Charm_Basic charm = itemEntity.resourcePrefab.GetComponent<Charm_Basic>();
            for (int i = 0; i < charm.GetSubIconCount(); ++i)
            {
                // Sub icons beyond the available slots are logged and skipped rather than indexed.
                if (i >= subIconImages.Length)
                {
                    Debug.LogError("UI_SephiriteRewardElement Initialize : Sub icon index out of range : " + i);
                    continue;
                }

                subIconImages[i].sprite = charm.GetSubIconImage(new ItemPosition(), false, i);
                subIconImages[i].rectTransform.anchoredPosition = charm.GetSubIconImageOffset(i);
            }
        }
        foreach (var subIconImage in subIconImages)
        {
            subIconImage.rectTransform.sizeDelta = new Vector2(subIconImage.preferredWidth, subIconImage.preferredHeight);
        }

        isGoodItem = itemEntity.rarity == EItemRarity.Rare || itemEntity.rarity == EItemRarity.Legend;

        // Hides every pooled effect so effects left from an earlier reward stop showing.
        foreach(var fx in pooled)
        {
            fx.gameObject.SetActive(false);
        }

        if (itemEntity && itemEntity.type == EItemType.StoneTablet)
        {
            int colorblindMode = OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0);
            if (colorblindMode == 0)
            {
                iconImage.material = tabletMaterial;
            }
            else
            {
                iconImage.material = tabletMaterial_Colorblind;
            }
        }
        else
        {
            // Non-tablet items get the default material back, so a tablet material does not carry
            // over from an earlier reward.
            iconImage.material = iconImage.defaultMaterial;
        }
    }

    /// <summary>
    /// Only the right button is handled here; left clicks arrive through OnButtonClick.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClicked?.Invoke(this);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnBeginDragged?.Invoke(this, eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Left)
        {
            OnEndDragged?.Invoke(this, eventData);
        }
    }

    /// <summary>
    /// Left empty. Unity only sends begin-drag and end-drag events to objects that also implement
    /// IDragHandler.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Raises OnLeftClicked; nothing in this class calls it.
    /// </summary>
    public void OnButtonClick()
    {
        OnLeftClicked?.Invoke(this);
    }

    /// <summary>
    /// A target id of -1 means no paired item. The id is passed to HighlightUniquePair when the
    /// element is selected.
    /// </summary>
    public void SetPairImage(bool isPair, int targetItemInstanceID = -1)
    {
        this.isPair = isPair;
        this.targetItemInstanceID = targetItemInstanceID;
        pairImage.SetActive(isPair);
    }

    /// <summary>
    /// Toggles only the marker image; no favorite flag is stored on the element.
    /// </summary>
    public void SetFavorite(bool isFavorite)
    {
        favoriteImage.SetActive(isFavorite);
    }
}
