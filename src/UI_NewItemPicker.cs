/*
 * Shows a cursor-following icon for whatever the player has picked up: an inventory item, a
 * sub-bag, a temporary draggable, a sephirite reward, a replenishment or a player skill. Each Pick
 * method stores its instance and nulls the other five references, so at most one pick is held at a
 * time. It then sets the sprite, size, rotation and material of iconImage, or blanks the icon when
 * given null. Every frame, Update reapplies the held pick's rotation in quarter turns and moves
 * the picker under the mouse within the parent canvas.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Febucci.UI;
using FMODUnity;
using FMOD.Studio;

public class UI_NewItemPicker : UIBase
{
	/// <summary>
	/// The image drawn at the cursor. Every Pick method rewrites its sprite and size, and Update
	/// rewrites its rotation each frame.
	/// </summary>
	public Image iconImage;

	/// <summary>
	/// Its RectTransform and worldCamera are used in Update to turn the mouse's screen position
	/// into a canvas position.
	/// </summary>
	public Canvas parentCanvas;

	/// <summary>
	/// Fallback sprite for when a resolved icon is null. Sub-bag picks never use it.
	/// </summary>
	public Sprite defaultItemSprite;

	public StudioEventEmitter pickSound;
	
	/// <summary>
	/// Stone tablet icons get tabletMaterial when the ColorblindMode option is 0, and the
	/// colorblind variant for any other value. All other icons are reset to the image's default
	/// material.
	/// </summary>
	[Header("Colorblind mode for tablet")] 
	public Material tabletMaterial;
	public Material tabletMaterial_Colorblind;

	public UI_PlayerSkillIcon CurrentPlayerSkill { get; private set; }

	public UI_NewInventoryIcon CurrentPickedUp { get; private set; }

	public UI_SubBagIcon CurrentSubBag { get; private set; }

	public UI_DraggableTempItemIcon CurrentDraggable { get; private set; }

	public UI_SephiriteRewardElement CurrentSephiriteReward { get; private set; }

	public UI_ReplenishmentIcon CurrentReplenishment { get; private set; }

	/// <summary>
	/// Leaves out CurrentSubBag and CurrentPlayerSkill, so this is false for those picks even
	/// though Update still tracks them.
	/// </summary>
	public bool CurrentAny
	{
		get
		{
			return CurrentPickedUp != null || CurrentDraggable != null
			                               || CurrentSephiriteReward != null
			                               || CurrentReplenishment != null;
		}
	}

	void Update()
	{
		// Only the first non-null branch below runs. Rotations are in quarter turns: a rotation of
		// 3 gives 270 degrees.
		bool has_current = false;

		if (CurrentPickedUp != null)
		{
			has_current = true;
			// A picked-up icon with no Item still follows the cursor, but its rotation is left as
			// the Pick method set it.
			if (CurrentPickedUp.Item != null)
			{
				if (CurrentPickedUp.Item.StoneTablet)
				{
					UpdateStoneTabletRotation(CurrentPickedUp.Item.StoneTablet.rotation);
				}
			}
		}
		else if (CurrentSephiriteReward != null)
		{
			has_current = true;
			UpdateStoneTabletRotation(CurrentSephiriteReward.rotation);
		}
		else if (CurrentDraggable != null)
		{
			has_current = true;
			UpdateStoneTabletRotation(CurrentDraggable.Rotation);
		}
		else if (CurrentReplenishment != null)
		{
			has_current = true;
			UpdateStoneTabletRotation(CurrentReplenishment.rotation);
		}
		else if (CurrentSubBag != null)
		{
			// Sub-bag and skill picks are forced back to zero rotation every frame.
			has_current = true;
			UpdateStoneTabletRotation(0);
		}
		else if (CurrentPlayerSkill != null)
		{
			has_current = true;
			UpdateStoneTabletRotation(0);
		}
		
		if (has_current)
		{
			// Converts the mouse's screen point to a canvas-local point through the canvas camera,
			// then back to world space, so the picker sits under the pointer.
			var canvasRect = parentCanvas.transform as RectTransform;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, UnityEngine.InputSystem.Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out Vector2 canvasPos);
			transform.position = parentCanvas.transform.TransformPoint(canvasPos);
		}
	}

	/// <summary>
	/// Passing null clears the pick and collapses the icon to zero size. The rotation is always
	/// reset to 0 here, and the next Update applies CurrentDraggable.Rotation.
	/// </summary>
	public void PickDraggable(UI_DraggableTempItemIcon instance, bool playSound)
	{
		if (playSound && pickSound)
		{
			pickSound.Play();
		}
		CurrentPlayerSkill = null;
		CurrentPickedUp = null;
		CurrentDraggable = instance;
		CurrentSephiriteReward = null;
		CurrentReplenishment = null;
		CurrentSubBag = null;
		if (CurrentDraggable == null)
		{
			iconImage.sprite = null;
			iconImage.rectTransform.sizeDelta = new Vector2(0, 0);
			iconImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
		}
		else
		{
			// The item is resolved by EntityID. An unknown id leaves the sprite null.
			var item = ItemDatabase.FindItemById(CurrentDraggable.EntityID);
			if (item)
			{
				iconImage.sprite = item.Icon;
				if (iconImage.sprite == null)
				{
					iconImage.sprite = defaultItemSprite;
				}
				iconImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
			}
			else
			{
				iconImage.sprite = null;
				iconImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
			}
			// Sized from the image's preferred size, so this must come after the sprite is
			// assigned.
			iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
			if (item && (item.type == EItemType.StoneTablet))
			{
				if (OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 0)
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
				iconImage.material = iconImage.defaultMaterial;
			}
		}
	}
	
	/// <summary>
	/// Looks up the sub-bag's entry in subBagMatrix by its X. If there is no entry, it only logs an
	/// error: the pick stays set, and the sprite, size and material from before are left as they
	/// were.
	/// </summary>
	public void PickSubBagIcon(UI_SubBagIcon instance, bool playSound)
	{
		if (playSound && pickSound)
		{
			pickSound.Play();
		}
		CurrentSubBag = instance;
		CurrentPlayerSkill = null;
		CurrentPickedUp = null;
		CurrentDraggable = null;
		CurrentSephiriteReward = null;
		CurrentReplenishment = null;
		if (CurrentSubBag == null)
		{
			iconImage.sprite = null;
			iconImage.rectTransform.sizeDelta = new Vector2(0, 0);
			iconImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
		}
		else
		{
			if (CurrentSubBag.Inventory.subBagMatrix.TryGetValue(CurrentSubBag.X, out var data))
			{
				var item = ItemDatabase.FindItemById(data.entityID);
				if (item)
				{
					iconImage.sprite = item.Icon;
				}
				else
				{
					iconImage.sprite = null;
					iconImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
				}
				iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
				if (item && (item.type == EItemType.StoneTablet))
				{
					if (OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 0)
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
					iconImage.material = iconImage.defaultMaterial;
				}
			}
			else
			{
				Debug.LogError("UI_NewItemPicker PickSubBagIcon : metadata not found");
			}
		}
	}
	
	/// <summary>
	/// Refuses picks from an inventory whose IsPickable is false. It returns before the sound plays
	/// or any state changes, so the previous pick stays. A null instance passes this check and
	/// clears the pick.
	/// </summary>
	public void PickItemIcon(UI_NewInventoryIcon instance, bool playSound)
	{
		if (instance && !instance.Inventory.IsPickable)
		{
			return;
		}
		
		if (playSound && pickSound)
		{
			pickSound.Play();
		}
		CurrentPickedUp = instance;
		CurrentPlayerSkill = null;
		CurrentDraggable = null;
		CurrentSephiriteReward = null;
		CurrentReplenishment = null;
		CurrentSubBag = null;
		if ((CurrentPickedUp == null))
		{
			iconImage.sprite = null;
			iconImage.rectTransform.sizeDelta = new Vector2(0,0);
			iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
		}
		else
		{
			// An icon with no Item gets a blank sprite, zero rotation and the default material,
			// but is still held as the pick.
			if (CurrentPickedUp.Item != null)
			{
				var item = CurrentPickedUp.Item.Entity;
				iconImage.sprite = item.Icon;
				if (CurrentPickedUp.Item.StoneTablet)
				{
					// The tablet's rotation in quarter turns sets the initial angle. For example,
					// rotation 2 gives 180 degrees.
					iconImage.rectTransform.eulerAngles = new Vector3(0,0,CurrentPickedUp.Item.StoneTablet.rotation * 90);
				}
				else
				{
					iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
				}
				if (iconImage.sprite == null)
				{
					iconImage.sprite = defaultItemSprite;
				}
				if (item && (item.type == EItemType.StoneTablet))
				{
					if (OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 0)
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
					iconImage.material = iconImage.defaultMaterial;
				}
			}
			else
			{
				iconImage.sprite = null;
				iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
				iconImage.material = iconImage.defaultMaterial;
			}
			iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
		}
	}

	/// <summary>
	/// Plays no pick sound, unlike the item, sub-bag and draggable picks.
	/// </summary>
	public void PickSephiriteReward(UI_SephiriteRewardElement instance)
	{
		CurrentSephiriteReward = instance;
		CurrentPickedUp = null;
		CurrentDraggable = null;
		CurrentReplenishment = null;
		CurrentPlayerSkill = null;
		CurrentSubBag = null;
		if ((CurrentSephiriteReward == null))
		{
			iconImage.sprite = null;
			iconImage.rectTransform.sizeDelta = new Vector2(0,0);
			iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
		}
		else
		{
			var item = ItemDatabase.FindItemById(CurrentSephiriteReward.reward.entityID);
			if (item)
			{
				iconImage.sprite = item.Icon;
				// The initial rotation is only taken from the reward when the item's prefab has a
				// rotatable StoneTablet. Otherwise it stays 0.
				int rot = 0;
				if (item.type == EItemType.StoneTablet)
				{
					var tab = item.resourcePrefab.GetComponent<StoneTablet>();
					if (tab.isRotatable)
					{
						rot = instance.rotation;
					}
				}
				iconImage.rectTransform.eulerAngles = new Vector3(0,0,rot * 90);
				if (iconImage.sprite == null)
				{
					iconImage.sprite = defaultItemSprite;
				}
			}
			else
			{
				iconImage.sprite = null;
				iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
			}
			// Size is set after the sprite, including the null-sprite case for an unknown id.
			iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
			if (item && (item.type == EItemType.StoneTablet))
			{
				if (OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 0)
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
				iconImage.material = iconImage.defaultMaterial;
			}
		}
	}
	
	/// <summary>
	/// The purchased check applies only when the instance has a Shop and its index is within
	/// replenishments. A missing shop or an out-of-range index lets the pick go ahead.
	/// </summary>
	public void PickReplenishment(UI_ReplenishmentIcon instance)
	{
		// Prevent picking up already purchased replenishment items
		if (instance != null && instance.Shop)
		{
			int replenishmentIdx = instance.ReplenishmentIdx;
			if (replenishmentIdx >= 0 && replenishmentIdx < instance.Shop.replenishments.Count)
			{
				var replenishment = instance.Shop.replenishments[replenishmentIdx];
				if (replenishment != null && replenishment.purchased)
				{
					return; // Don't pick up purchased items
				}
			}
		}
		
		// There is no playSound flag, so the sound plays on every pick that passes the check,
		// including a null instance.
		if (pickSound)
		{
			pickSound.Play();
		}
		CurrentReplenishment = instance;
		CurrentPickedUp = null;
		CurrentDraggable = null;
		CurrentSephiriteReward = null;
		CurrentPlayerSkill = null;
		CurrentSubBag = null;
		if ((CurrentReplenishment == null))
		{
			iconImage.sprite = null;
			iconImage.rectTransform.sizeDelta = new Vector2(0,0);
			iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
		}
		else
		{
			// The entity is read straight from the icon rather than looked up by id.
			var item = CurrentReplenishment.Entity;
			if (item)
			{
				iconImage.sprite = item.Icon;
				int rot = 0;
				if (item.type == EItemType.StoneTablet)
				{
					// Same rule as for sephirite rewards: the instance rotation is used only when
					// the prefab's StoneTablet is rotatable.
					var tab = item.resourcePrefab.GetComponent<StoneTablet>();
					if (tab.isRotatable)
					{
						rot = instance.rotation;
					}
				}
				iconImage.rectTransform.eulerAngles = new Vector3(0,0,rot * 90);
				if (iconImage.sprite == null)
				{
					iconImage.sprite = defaultItemSprite;
				}
			}
			else
			{
				iconImage.sprite = null;
				iconImage.rectTransform.eulerAngles = new Vector3(0,0,0);
			}
			iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
			if (item && (item.type == EItemType.StoneTablet))
			{
				if (OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 0)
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
				iconImage.material = iconImage.defaultMaterial;
			}
		}
	}
	
	/// <summary>
	/// Plays no sound, always uses the default material, and keeps no rotation state.
	/// </summary>
	public void PickPlayerSkillIcon(UI_PlayerSkillIcon instance)
	{
		CurrentPlayerSkill = instance;
		CurrentPickedUp = null;
		CurrentDraggable = null;
		CurrentSephiriteReward = null;
		CurrentReplenishment = null;
		CurrentSubBag = null;
		if (CurrentPlayerSkill)
		{
			// The sprite is copied from the skill icon's own Image, and the default sprite is used
			// when that image has none.
			iconImage.sprite = CurrentPlayerSkill.icon.sprite;
			if (iconImage.sprite == null)
			{
				iconImage.sprite = defaultItemSprite;
			}
		}
		else
		{
			iconImage.sprite = null;
		}
		if (iconImage.sprite)
		{
			// Unlike the other picks, the size here is the sprite's rect in pixels, not the
			// image's preferred size.
			iconImage.rectTransform.sizeDelta = new Vector2(iconImage.sprite.rect.width, iconImage.sprite.rect.height);
		}
		else
		{
			iconImage.rectTransform.sizeDelta = new Vector2(0, 0);
		}
		iconImage.material = iconImage.defaultMaterial;
	}
	
	/// <summary>
	/// Sets the icon's world-space z angle to rotation times 90 degrees. Update calls this every
	/// frame while a pick is held.
	/// </summary>
	private void UpdateStoneTabletRotation(int rotation)
	{
		iconImage.rectTransform.eulerAngles = new Vector3(0,0,rotation * 90);
	}
}
