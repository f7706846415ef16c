/*
 * Shows a one-time tutorial popup once the screen is quiet near the start. It also opens the
 * dimension pocket panel, filled from saved pocket items and eligible unlocked charms. The popup's
 * seen flag lives in the save under "StartingFountain" and is cleared only when the player
 * confirms the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartingFountain : MonoBehaviour
{
    [Header("Tutorial")] 
    public LocalizedString popupTitle;
    public RectTransform[] popupImagePrefabs = new RectTransform[0];
    public RectTransform[] popupTextPrefabs = new RectTransform[0];

    /// <summary>
    /// Advances only on frames where every condition in Update holds, so one second of
    /// uninterrupted quiet is needed.
    /// </summary>
    private Timer popupDelayTimer = new Timer(1f);
    /// <summary>
    /// Set after the first check passes, even if the save says the tutorial was already seen, so
    /// Update stops checking for this object.
    /// </summary>
    private bool showPopup = false;
    
    private void Update()
    {
        if (UIManager.Instance.CurrentControlStack != null)
            return;

        if (showPopup == false)
        {
            if (UIManager.Instance.GetElement<UI_BossPanel>().IsOpened) return;
            
            if (ScreenFader.Instance == null || ScreenFader.Instance.IsFading || GameCamera.Instance.Observer.loadingScreenType != -1)
                return;
            
            // Cut 신 중에는 팝업을 띄우지 않음
            if (CutScenePlayer.Current == null && UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().IsOpened == false)
            {
                if (popupDelayTimer.Update(Time.deltaTime))
                {
                    // Defaults to true, so a save without the key shows the tutorial; the confirm
                    // callback writes false and saves immediately.
                    if (SaveManager.Current.GetBool("StartingFountain", true))
                    {
                        UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(popupTitle.ToString(), popupImagePrefabs,
                            popupTextPrefabs, 
                        () =>
                            {
                                SaveManager.Current.SetBool("StartingFountain", false);
                                SaveManager.Save();
                            });
                    }

                    showPopup = true;
                }
            }
        }
        
    }

    public void OpenUI(GameObject actor)
    {
        var avatar = actor.GetComponent<PlayerAvatar>();

        // Nothing opens unless the actor is a player whose pocket level is above zero.
        if (avatar && avatar.Inventory && avatar.Inventory.dimensionPocket > 0)
        {
            int dimensionPocketCount = SaveManager.Current.GetInt("DimensionPocketCount", 0);
            
            var dimensionPocketItems = new List<ItemMetadata>();
            // Slots are read by index from DimensionPocket{i}_* keys. A slot whose EntityID is
            // missing (default -1) or negative is skipped, and the quantity defaults to 1.
            for (int i = 0; i < dimensionPocketCount; i++)
            {
                var instanceId = SaveManager.Current.GetInt(string.Format("DimensionPocket{0}_InstanceID", i), -1);
                var entityId = SaveManager.Current.GetInt(string.Format("DimensionPocket{0}_EntityID", i), -1);
                var qty = SaveManager.Current.GetInt(string.Format("DimensionPocket{0}_Quantity", i), 1);
                
                if (entityId >= 0)
                {
                    dimensionPocketItems.Add(new ItemMetadata(instanceId, entityId, (sbyte)qty));
                }
            }

            var charms = new List<ItemMetadata>();
            
            foreach (var unlockedCharmId in avatar.spawner.unlockedCharms)
            {
                var charm = ItemDatabase.FindItemById(unlockedCharmId);
                // A charm is offered only if its rarity's capacity fits the pocket level; for
                // example, a pocket level of 2 excludes a charm whose rarity needs 3.
                // Reward-excluded and dual charms are left out as well.
                if (UI_DimensionPocketPanel.GetCapacity(charm.rarity) <= avatar.Inventory.dimensionPocket)
                {
                    if (charm.cannotBeReward == false && charm.isDual == false)
                    {
                        charms.Add(new ItemMetadata(-1, unlockedCharmId, 1));
                    }
                }
            }
            
            
            UIManager.Instance.GetElement<UI_DimensionPocketPanel>().Open(avatar, avatar.Inventory.dimensionPocket,
                dimensionPocketItems, charms,
                (p, items) =>
            {
                // The panel hands back the final item list, which is stored in the player's local
                // data storage.
                p.localDataStorage.SetDimensionPocket(items);
            });
        }
    }
}
