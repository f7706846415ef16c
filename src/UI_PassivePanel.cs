/*
 * Builds the talent panel: one UI_PassiveElement per passive the player may use, plus the count of
 * points still free. Connect must run before the panel opens, because CreateUI reads the connected
 * avatar's passive stats and maximum; it also subscribes to stat changes and perk activation until
 * Disconnect removes both handlers. Opening shows a one-time tutorial, and closing saves the
 * passive stats unless the player is inside a dungeon.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class UI_PassivePanel : UIBase, IUIPlayerSettable
{
    [Header("Tutorial")]
    public LocalizedString tutorialTitle = new LocalizedString("UI_PassivePanel_TalentTutorialTitle");

    [Header("Dimension Pocket Tutorial")]
    public LocalizedString dimensionPocketTutorialTitle = new LocalizedString("UI_PassivePanel_DimensionPocketTutorialTitle");
    public RectTransform[] dimensionPocketTutorialImagePrefab = new RectTransform[0];
    public RectTransform[] dimensionPocketTutorialTextPrefab = new RectTransform[0];

    [Header("System Message")]
    public LocalizedString dimensionPocketDisableWarningString = new LocalizedString("UI_PassivePanel_DimensionPocketDisableWarning");
    public LocalizedString cannotAddPointString = new LocalizedString("UI_PassivePanel_CannotAddPoint");

    /// <summary>
    /// Elements keyed by passive id, rebuilt from scratch by CreateUI each time the panel opens.
    /// </summary>
    public Dictionary<ulong, UI_PassiveElement> icons = new Dictionary<ulong, UI_PassiveElement>();

    public RectTransform contentsZone;
    public UI_PassiveElement prefab;
    public TextMeshProUGUI pointText;

    private PlayerAvatar playerAvatar;

    public RectTransform tutorialImagePrefab;
    public RectTransform tutorialTextPrefab;

    public FMODUnity.StudioEventEmitter perkUnlockSound;

    public override void OnOpened()
    {
        base.OnOpened();

        // The flag defaults to true, so the tutorial shows on the first open and OpenTutorial
        // turns it off.
        if(SaveManager.Current.GetBool("TalentTutorial2", true))
        {
            StartCoroutine(OpenTutorial());
        }

        CreateUI();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Inside a dungeon nothing is saved; a missing IsInDungeon entry counts as outside.
        if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out int isInDungeon))
        {
            if (isInDungeon != 0)
            {
                return;
            }
        }
        if (playerAvatar)
        {
            playerAvatar.SavePassiveStat();
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        playerAvatar.passiveStats.Callback += HandleCallback;

        playerAvatar.OnPassivePerkActivatedClientside += PlayPassiveUnlockSound;
    }

    /// <summary>
    /// Must follow Connect on the same avatar, since it unsubscribes from playerAvatar and then
    /// drops the reference.
    /// </summary>
    public void Disconnect()
    {
        playerAvatar.passiveStats.Callback -= HandleCallback;
        playerAvatar.OnPassivePerkActivatedClientside -= PlayPassiveUnlockSound;

        playerAvatar = null;
    }

    public void ResetPoints()
    {
        // Same dungeon guard as UI_PassiveElement.AddPoint, applied before asking the avatar to
        // reset all passive stats.
        if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out int isInDungeon))
        {
            if (isInDungeon != 0 && !ScreenFader.Instance.IsTestMode)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotAddPointString.ToString(), 3, false); //.UI_PassivePanel_CannotAddPoint
                return;
            }
        }

        playerAvatar.CmdResetPassiveStat();
    }

    private void CreateUI()
    {
        ClearUI();

        foreach (PassiveEntity entity in PassiveDatabase.GetAll())
        {
            // A passive is listed when it is a default one, when test mode is on, or when its
            // Passive_{id}_Unlocked destiny switch is set.
            if (entity.isDefault || 
                ScreenFader.Instance.IsTestMode || 
                SwitchManager.GetDestinySwitch($"Passive_{entity.id}_Unlocked", false))
            {
                var element = Instantiate(prefab, contentsZone);
                element.Initialize(playerAvatar, entity);

                // ClearUI has just emptied the map, so this fires only when the database yields
                // the same id twice; the later element replaces the earlier one.
                if (icons.ContainsKey(entity.id) && icons[entity.id])
                {
                    Destroy(icons[entity.id].gameObject);
                }
                icons[entity.id] = element;
            }
        }

        if (icons.Count > 0)
        {
            var firstIcon = icons.First().Value;
            // The first element enumerated supplies the panel's default selectable.
            this.defaultSelectable = firstIcon.defaultSelectable;
        }

        int usedPoint = 0;
        foreach (var haveStat in playerAvatar.passiveStats)
        {
            usedPoint += haveStat.Value;
        }

        // Free points are the maximum minus the sum of all spent stats: a maximum of 30 with 5 and
        // 7 spent shows 18.
        int remainPoint = playerAvatar.maxPassivePoint - usedPoint;
        pointText.text = remainPoint.ToString();
    }

    private void ClearUI()
    {
        foreach (var element in icons)
        {
            Destroy(element.Value.gameObject);
        }

        icons.Clear();
    }

    private void ClearAllPoints()
    {
        foreach(var entry in icons)
        {
            entry.Value.UpdatePointUI(0);
        }
        Debug.Log($"ClearAllPoints: {playerAvatar.maxPassivePoint}");
        pointText.text = playerAvatar.maxPassivePoint.ToString();
    }

    private IEnumerator OpenTutorial()
    {
        // Waits 0.3 seconds after opening before the tutorial box appears.
        yield return new WaitForSeconds(0.3f);

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(
            this.tutorialTitle.ToString(),
            this.tutorialImagePrefab, this.tutorialTextPrefab);

        // The flag is cleared and saved right after the box opens, so the tutorial is not shown on
        // later opens.
        SaveManager.Current.SetBool("TalentTutorial2", false);
        SaveManager.Save(true);
    }


    // EVENT FUNCTIONS
    private void PlayPassiveUnlockSound()
    {
        if(perkUnlockSound)
        {
            perkUnlockSound.Play();
        }
    }
}
