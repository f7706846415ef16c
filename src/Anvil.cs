/*
 * Offers a player a short list of enhancements for the weapon they hold. The list is drawn from a
 * seed built from this anvil's RandomID, the player's RandomID and a reroll offset, so the same
 * IDs always give the same list. HandleInteraction builds localWeaponList once and opens the
 * enhancement panel. Reroll bumps the offset and rebuilds the list. Both draw through
 * GetRandomEnhancement, which pulls from the shared candidates pool. EnhanceClient marks the anvil
 * spent, after which Ckeck makes it non-interactable and HandleInteraction returns early.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Anvil : NetworkBehaviour, IRandomID {
    private Interactable interactable;
    [Header("Minimap Element")]
    public string minimapElementName = "";
    public StudioEventEmitter enhanceSoundEvent;
    public int enhanceSlotCount = 3;
    /// <summary>
    /// Enhancements currently offered to the player. HandleInteraction builds it once, Reroll
    /// rebuilds it, and the panel is refreshed through UpdateList.
    /// </summary>
    public List<EnhancementMetadata> localWeaponList = new List<EnhancementMetadata>();
    /// <summary>
    /// Shuffled draw pool shared by every call to GetRandomEnhancement. It is refilled only when
    /// empty, so later draws continue from whatever earlier draws left behind.
    /// </summary>
    public List<EnhancementMetadata> candidates = new List<EnhancementMetadata>();
    public bool enhanced;
    public LocalizedString cannotOpenInBattleState = new LocalizedString("");
    private bool localWeaponListInitialized = false;
    public int RandomID {
        get; private set;
    }

    private void Awake() {
        interactable = GetComponent<Interactable>();
        interactable.CheckInteractable += Ckeck;
        interactable.OnInteraction += HandleInteraction;
    }

    private void Start() {
        if(UIManager.Instance && !string.IsNullOrEmpty(minimapElementName)) {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
        }
    }

    bool Ckeck() {
        return !enhanced;
    }

    private void OnDestroy() {
        interactable.CheckInteractable -= Ckeck;
        interactable.OnInteraction -= HandleInteraction;

        if(UIManager.Instance) {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    /// <summary>
    /// Removes and returns one random entry from candidates. The alreadyList filter is applied only
    /// when the pool is refilled, not to entries still sitting in it.
    /// </summary>
    EnhancementMetadata GetRandomEnhancement(System.Random random, WeaponEntity weapon, IEnumerable<WeaponEntity> alreadyList) {

        if(candidates.Count == 0) {
            var list = WeaponDatabase.GetWeaponEnhancements(weapon.id);

            if(list != null) {
                foreach(var item in list) {
                    if (item == null) continue;

                    if(alreadyList == null || !alreadyList.Contains(item.enhanced)) {
                        candidates.Add(item);
                    }
                }

                candidates.Shuffle(random);
            }
        }

        int index = random.Next(0, candidates.Count);

        var result = candidates[index];
        candidates.RemoveAt(index);

        return result;
    }

    void HandleInteraction(GameObject actor) {
        if(enhanced) {
            return;
        }

        if(actor.TryGetComponent(out PlayerAvatar player)) {
            if(player.IsInBattle) {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotOpenInBattleState.ToString(), 3.0f);
                return;
            }

            var controller = player.GetComponent<WeaponControllerSimple>();
            if(controller == null) {
                return;
            }

            var weapon = controller.currentWeapon;

            if(weapon == null) {
                return;
            }

            var entity = WeaponDatabase.FindWeaponById(weapon.entityId);
            if(entity == null) {
                return;
            }

            // The flag is set before building, so the list is built only on the first interaction
            // that gets this far. Later interactions reopen the panel with the same list.
            if(!localWeaponListInitialized) {
                localWeaponListInitialized = true;

                // Example: anvil RandomID 5 and player RandomID 7 with no rerolls give seed 12.
                // After one Reroll the offset is 10000 and the seed becomes 10012.
                int seed = RandomID + player.RandomID + localRerollSeedOffset;

                Debug.Log("Initialize local weapon list seed: " + seed);

                var random = new System.Random(seed);
                int max = enhanceSlotCount;
                if(player) {
                    max += player.GetCustomStatUnsafe("EXTRAWEAPONCHOICES");
                }

                var list = WeaponDatabase.GetWeaponEnhancements(entity.id);

                if(list != null) {
                    // Draw count is capped by the enhancements available. Three slots plus an
                    // EXTRAWEAPONCHOICES stat of 1 give 4 draws, but only 2 if the weapon has two
                    // enhancements.
                    for(int count = Mathf.Min(max, list.Count), i = 0; i < count; i++) {
                        var enhancement = GetRandomEnhancement(random, entity, null);
                        localWeaponList.Add(enhancement);
                    }
                }
            }

            UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>().Open(this);
        }
    }

    public void EnhanceClient() {
        enhanced = true;

        if(UIManager.Instance) {
            // Brief white flash, then the minimap icon is marked as used so the spent anvil reads
            // differently on the map.
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.1f), 0.2f, EFlashScreenTImeType.SCALED);
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform);
        }

        if(enhanceSoundEvent) {
            enhanceSoundEvent.Play();
        }
    }

    public void SetRandomID(int id) {
        RandomID = id;
    }

    public int localRerollSeedOffset = 0;
    [Client]
    public void Reroll(PlayerAvatar player) {
        if(!player) {
            return;
        }

        var controller = player.GetComponent<WeaponControllerSimple>();
        if(controller == null) {
            return;
        }

        var weapon = controller.currentWeapon;

        if(weapon == null) {
            return;
        }

        var entity = WeaponDatabase.FindWeaponById(weapon.entityId);
        if(entity == null) {
            return;
        }

        // Each reroll shifts the seed by 10000, so the new list differs from the last one yet
        // stays reproducible for the same reroll count.
        localRerollSeedOffset += 10000;

        int seed = RandomID + player.RandomID + localRerollSeedOffset;

        Debug.Log("Reroll local weapon list seed: " + seed);

        var random = new System.Random(seed);
        localWeaponList.Clear();

        int max = enhanceSlotCount;
        if(player) {
            max += player.GetCustomStatUnsafe("EXTRAWEAPONCHOICES");
        }

        var list = WeaponDatabase.GetWeaponEnhancements(entity.id);
        // Leftovers of another weapon's pool are dropped; the held weapon's unseen entries stay.
        if(list != null && candidates.Exists(c => !list.Exists(e => e.enhanced == c.enhanced))) {
            candidates.Clear();
        }

        if(list != null) {
            for(int count = Mathf.Min(max, list.Count), i = 0; i < count; i++) {
                // Entries already drawn in this rebuild are passed in, so a refill of candidates
                // skips them.
                var alreadyList = localWeaponList.Select(e => e.enhanced).ToArray();
                var enhancement = GetRandomEnhancement(random, entity, alreadyList);
                localWeaponList.Add(enhancement);
            }
        }

        if(UIManager.Instance) {
            UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>().UpdateList();
        }
    }
}
