/*
 * Lists every item ID in the item database as a clickable icon with quantity 1 and narrows the
 * list as the player types in a search field. A left click adds one of the clicked item to the
 * connected avatar's inventory. Connect and Disconnect hold the avatar, OnOpened rebuilds the full
 * item list and hooks the search field, and each change of the search text clears and re-creates
 * the icons through RefreshItems. OnClosed removes the listener, empties the field and destroys
 * the icons, so each opening starts from an unfiltered list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Mirror;
using UnityEngine.InputSystem;

public class UI_ItemBoxPanel : UIBase, IUIPlayerSettable
{
    public RectTransform contents;
    public UI_ItemIcon iconPrefab;

    private UnitAvatar avatar;

    public TMP_InputField searchInput;

    private List<UI_ItemIcon> icons = new List<UI_ItemIcon>();

    // 전체 아이템 저장용 리스트
    private List<ItemMetadata> allItems = new List<ItemMetadata>();

    /// <summary>
    /// Takes the UnitAvatar component of the given player object. OnClick adds items through this
    /// avatar, so a player must be connected before icons are clicked.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        avatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        avatar = null;
    }


    public override void OnOpened()
    {
        base.OnOpened();

        // Placeholder를 TMP_InputField.placeholder.GetComponent<TMP_Text>().text로 설정
        searchInput.placeholder.GetComponent<TMP_Text>().text = "Tab으로 아이템 이름 검색...";

        // The metadata list is rebuilt on every open. Each entry gets a random instance ID from
        // the int range (int Random.Range excludes int.MaxValue) and a fixed quantity of 1.
        int[] all = ItemDatabase.GetAllItemID();

        allItems.Clear();
        foreach (var itemID in all)
        {
            // 수량은 1로 고정
            allItems.Add(new ItemMetadata(Random.Range(int.MinValue, int.MaxValue), itemID, 1));
        }

        // 전체 목록 표시
        RefreshItems();
        // The first icon of the unfiltered list, if any, becomes the panel's defaultSelectable.
        if (icons.Count > 0)
        {
            defaultSelectable = icons[0].gameObject;
        }

        // 검색창 이벤트 리스너 추가
        searchInput.onValueChanged.AddListener(OnSearchValueChanged);
    }

    private void OnSearchValueChanged(string searchText)
    {
        RefreshItems(searchText);
    }

    // --- 검색식을 이용해 SearchText가 포함된 아이템만 나타내기 ---
    private void RefreshItems(string searchText = "")
    {
        // Every refresh destroys the current icons and instantiates a new one for each matching
        // item, so the work grows with the size of the item database on every change of the search
        // text.
        Clear();
        foreach (var itemNode in allItems)
        {
            var entity = ItemDatabase.FindItemById(itemNode.entityID);

            // 검색
            if (!string.IsNullOrEmpty(searchText))
            {
                // 카테고리(#) 검색 모드
                if (searchText.StartsWith("#"))
                {
                    // With a # prefix, the rest of the text is matched without case against
                    // category names. An item is kept if any category whose name contains the
                    // filter lists the item by id; for example, #sw keeps items whose categories
                    // include the id of a category named Sword. A lone # skips every item, leaving
                    // the list empty.
                    string categoryFilter = searchText.Substring(1).ToLower();
                    if (string.IsNullOrEmpty(categoryFilter))
                    {
                        continue;
                    }

                    // 아이템의 카테고리 이름 확인
                    bool categoryMatch = false;
                    // The category assets are loaded from the Resources folder ItemCategory once
                    // for each item checked in this loop.
                    var allCategories = Resources.LoadAll<ItemCategoryEntity>("ItemCategory");
                    foreach (var cat in allCategories)
                    {
                        if (cat == null)
                        {
                            continue;
                        }
                        string catName = cat.categoryName?.ToString();
                        if (string.IsNullOrEmpty(catName))
                        {
                            continue;
                        }
                        if (catName.ToLower().Contains(categoryFilter))
                        {
                            if (entity.categories != null && entity.categories.Contains(cat.id))
                            {
                                categoryMatch = true;
                                break;
                            }
                        }
                    }

                    if (!categoryMatch)
                    {
                        continue;
                    }
                }
                // @ 플레이버/디스크립션 검색 모드
                else if (searchText.StartsWith("@"))
                {
                    // An @ prefix searches effect and flavor texts instead; a lone @ also empties
                    // the list.
                    string descFilter = searchText.Substring(1).ToLower();
                    if (string.IsNullOrEmpty(descFilter))
                    {
                        continue;
                    }

                    bool descMatch = false;

                    // 마법 부여품은 resourcePrefab에서 Charm_Basic을 가져와 GetEffectString으로 비교
                    if (entity.type == EItemType.Charm && entity.resourcePrefab != null)
                    {
                        // For charms with a prefab, each effect string built with
                        // GetEffectString(i, 1, 0, false) is searched first. A charm prefab
                        // without a Charm_Basic component never matches.
                        var charmComponent = entity.resourcePrefab.GetComponent<Charm_Basic>();
                        if (charmComponent != null)
                        {
                            int effectCount = charmComponent.GetEffectStringCount();

                            for (int i = 0; i < effectCount; i++)
                            {
                                string effectString = charmComponent.GetEffectString(i, 1, 0, false);

                                if (!string.IsNullOrEmpty(effectString))
                                {
                                    effectString = effectString.ToLower();
                                    if (effectString.Contains(descFilter))
                                    {
                                        descMatch = true;
                                        break;
                                    }
                                }
                            }

                            // 효과 검색에 실패했을 경우 Charm_StatusInstance의 stats(상태이상) 검색
                            if (!descMatch)
                            {
                                // Only when no effect text matched, a Charm_StatusInstance is
                                // searched through its status groups. Each status ID loads
                                // Status/<id>, that status's statKeyword loads Keyword/<keyword>,
                                // and the keyword's visual text is compared.
                                var statusInstance = charmComponent as Charm_StatusInstance;
                                if (statusInstance != null && statusInstance.stats != null && statusInstance.stats.Length > 0)
                                {
                                    foreach (var statGroup in statusInstance.stats)
                                    {
                                        var statusEntity = Resources.Load<StatusEntity>("Status/" + statGroup.statusID);
                                        if (statusEntity != null && !string.IsNullOrEmpty(statusEntity.statKeyword))
                                        {
                                            var keywordEntity = Resources.Load<KeywordEntity>("Keyword/" + statusEntity.statKeyword);
                                            if (keywordEntity != null)
                                            {
                                                string visualText = keywordEntity.GetVisualText();
                                                if (visualText.ToLower().Contains(descFilter))
                                                {
                                                    descMatch = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // 일반 ItemEntity 설명 (l:aName + '\n' + aFlavorText) 대신 aFlavorText만 검색
                        string flavorText = entity.aFlavorText.ToString();
                        // Items that are not charms, or charms without a prefab, are matched on
                        // their flavor text alone.
                        if (!string.IsNullOrEmpty(flavorText.ToLower()) && flavorText.ToLower().Contains(descFilter))
                        {
                            descMatch = true;
                        }
                    }

                    if (!descMatch)
                    {
                        continue;
                    }
                }
                // 일반 (이름 / ID) 검색 모드
                else
                {
                    // Plain text is matched without case against the internal name and the
                    // localized name, and as typed against the ID digits. For example, 12 keeps
                    // items with IDs such as 12, 120 or 312.
                    string filterLower = searchText.ToLower();
                    bool nameMatch = entity.Name.ToLower().Contains(filterLower);
                    bool loclMatch = entity.aName.ToString().ToLower().Contains(filterLower);
                    bool idMatch = entity.id.ToString().Contains(searchText);

                    if (!nameMatch && !loclMatch && !idMatch)
                    {
                        continue;
                    }
                }
            }

            var icon = Instantiate(iconPrefab, contents);
            icon.SetItem(itemNode, OnClick);
            icons.Add(icon);
        }
    }

	private void Update()
	{
        // Tab으로 InputField를 바로 선택
        if (Keyboard.current.tabKey.wasPressedThisFrame)
        {
            // Pressing Tab focuses and activates the search field in any frame where this Update
            // runs.
            searchInput.Select();
            searchInput.ActivateInputField();
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // 닫힐 때 이벤트 리스너 제거
        searchInput.onValueChanged.RemoveListener(OnSearchValueChanged);

        // 닫힐 때 검색창 초기화 (potential issue 방지)
        searchInput.text = "";

        // The listener was removed before the text was reset, so no refresh ran for the closing
        // panel; Clear now destroys the icons still shown.
        Clear();
    }

    /// <summary>
    /// Destroys every instantiated icon object and empties the list. Unity's Destroy takes effect
    /// at the end of the frame, so the objects still exist until then.
    /// </summary>
    private void Clear()
    {
        foreach (var item in icons)
        {
            Destroy(item.gameObject);
        }
        icons.Clear();
    }

    private void OnClick(PointerEventData.InputButton button, UI_ItemIcon icon)
    {
        // 아이템 보관함은 좌클릭시에만 아이템을 획득
        if(button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // The icon's metadata is not reused. A new entry with instance ID -1 and quantity 1 is
        // built from its entity ID, and the inventory call is given a fresh random int.
        var item = icon.Item;
        var items = new ItemMetadata[]
        {
            new ItemMetadata(-1, item.entityID, 1)
        };

        avatar.Inventory.AddItemsWithGenerateInstanceID(Random.Range(int.MinValue, int.MaxValue)
            , items
            , true);
    }
}
