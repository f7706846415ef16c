/*
 * Grants a one-time inventory storage bonus to the first player avatar passed to
 * AddInventoryStorage, then disables the pickup and plays its feedback. Awake caches the
 * Interactable so the grant can switch it off, and the acquired flag turns every later call into a
 * no-op.
 */
using Febucci.UI;
using FMODUnity;
using Heathen.SteamworksIntegration.UI;
using UnityEngine;
using UnityEngine.Serialization;

public class InventoryOrb : AreaProp
{
    /// <summary>
    /// Slots added per pickup. With storage = 1 the status key becomes INVENTORY_SLOT/1 and the
    /// popup text ends in +1.
    /// </summary>
    public short storage = 1;
    public LocalizedString acquireText = new LocalizedString("InventoryOrb_Acquire");

    // System Data
    private bool acquired;

    // Components
    public GameObject orbImage;
    public GameObject acquireFxPrefab;
    private Interactable interactable;
    public StudioEventEmitter acquireSound;

    #region MonoBehaviour Callback

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
    }

    #endregion

    #region Main Method

    public void AddInventoryStorage(GameObject actor)
    {
        if (acquired)
            return;

        if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar playerAvatar))
        {
            // Set before any effect runs, so a later call returns at the guard above even though
            // the orb object stays in the scene.
            acquired = true;

            // 스토리지 획득
            playerAvatar.CmdAddOrphanedStatusInstance("INVENTORY_SLOT/" + storage.ToString());
            playerAvatar.ShowDamageParticle(transform.position,
                $"{"<sprite=\"Keyword\" name=Inventory>"} +{storage}", Color.white, 0);
            interactable.enabled = false;
            orbImage.SetActive(false);
            uint id = SpriteFx.Pool.Spawn(acquireFxPrefab, transform.position).SetBodyYPos(orbImage.transform.localPosition.y);
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.12f), 0.5f);
            playerAvatar.WriteLog(Loc.Convert(acquireText.ToString(), "STORAGE", storage.ToString()), Color.white);
            if (acquireSound)
                acquireSound.Play();

            MapElementUse();
        }
    }

    #endregion
}
