/*
 * A networked interactable pot. On server start it may hide itself through a seeded roll. When the
 * locally observed player with charms interacts with it, it opens the pot panel and the character
 * status panel in MysticPot mode bound to this pot. Callers toggle up to three items through
 * SetSelectedItem, which notifies the status panel and OnUpdateSelectedItems listeners. Use marks
 * the pot spent, so CheckInteractable blocks further interaction. A save flag makes sure the
 * tutorial is shown only once.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

public class MysticPot : NetworkBehaviour, IRandomID, IXml
{
  [Header("Minimap Element")]
  public string minimapElementName = "";

  [Header("Light")]
  public GameObject lightObject;

  [Header("Mystic Pot")]
  public Interactable interactable;
  public FMODUnity.StudioEventEmitter openSound;
  public LocalizedString noItemString = new LocalizedString("SystemMessage_NoCharm");
  /// <summary>
  /// False until Use is called; CheckInteractable returns its negation.
  /// </summary>
  bool used = false;

  /// <summary>
  /// Holds at most three entries with no duplicates, because SetSelectedItem removes an item that
  /// is already present instead of adding it again.
  /// </summary>
  List<NewItemOwnInstance> selectedItems = new List<NewItemOwnInstance>();

  [Header("Random")]
  public bool useRandomAppear = false;
  public float appearRate = 0.18f;

  /// <summary>
  /// A SyncVar, so clients see the server's value; it seeds the appearance roll in OnStartServer.
  /// </summary>
  [SyncVar] public int randomID = -1;
  public int RandomID => randomID;

  public void SetRandomID(int id)
  {
    randomID = id;
  }

  [Space(10)]
  [SyncVar(hook = nameof(HandleIsGeneratedChanged))] public bool isGenerated = true;

  void HandleIsGeneratedChanged(bool oldValue, bool newValue)
  {
    // Only a change to false does anything: the pot is deactivated, made non-interactable, and its
    // minimap icon is removed.
    if(!newValue)
    {
      gameObject.SetActive(false);
      interactable.enabled = false;
      if(UIManager.Instance)
      {
        UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
      }
    }
  }

  [Header("Tutorial")]
  public LocalizedString tutorialTitle = new LocalizedString("");
  public RectTransform[] tutorialImagePrefabs;
  public RectTransform[] tutorialTextPrefabs;

  public System.Collections.Generic.List<NewItemOwnInstance> SelectedItems => selectedItems;

  public event System.Action OnUpdateSelectedItems;

  void Awake()
  {
    interactable.OnInteraction += HandleInteractive;
    interactable.CheckInteractable += CheckInteractable;
  }

  public override void OnStartServer()
  {
    base.OnStartServer();
    if(useRandomAppear)
    {
      // Seeded with RandomID, so the same id always gives the same outcome. With appearRate 0.18,
      // a first NextDouble of 0.5 exceeds it and hides the pot, while 0.1 keeps it.
      System.Random rand = new System.Random(RandomID);
      if(rand.NextDouble() > appearRate)
      {
        isGenerated = false;
      }
    }
  }

  protected virtual void Start()
  {
    // An icon is added only when a minimap element name is set.
    if(UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
    {
      UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
    }
  }

  protected virtual void OnDestroy()
  {
    interactable.OnInteraction -= HandleInteractive;
    interactable.CheckInteractable -= CheckInteractable;
    if(UIManager.Instance)
    {
      UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
    }
  }

  public void Use()
  {
    used = true;

    if(used && UIManager.Instance)
    {
      UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
    }

    lightObject.SetActive(false);
  }

  void HandleInteractive(GameObject actor)
  {
    // Only the player this client is observing opens the UI; interactions by other actors are
    // ignored here.
    if(actor != GameCamera.Instance.Observer.gameObject)
    {
      return;
    }

    // Without any charm, a message shows for 2.75 seconds and no panel opens.
    if(!actor.GetComponent<UnitAvatar>().Inventory.HasAnyItemOfType(EItemType.Charm))
    {
      UIManager.Instance.GetElement<UI_SystemMessage>().Open(noItemString.ToString(), 2.75f);
      return;
    }

    if(openSound)
    {
      openSound.Play();
    }
    UI_MysticPotPanel mysticPotPanel = UIManager.Instance.GetElement<UI_MysticPotPanel>();
    mysticPotPanel.Open(this);

    UI_CharacterStatusPanel characterStatusPanel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
    // The status panel is linked to the pot panel, opened, switched to MysticPot inventory mode
    // and given this pot as its binding.
    characterStatusPanel.ControlCombine(mysticPotPanel);
    characterStatusPanel.Open();
    characterStatusPanel.SetInventoryMode(UI_CharacterStatusPanel.EInventoryMode.MysticPot);
    characterStatusPanel.MysticPotBinding = this;

    // The tutorial runs only while the save flag is unset and the actor has a PlayerAvatar.
    if(!SaveManager.Current.GetBool("MysticPotTutorialEnd", false))
    {
      if(actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar player))
      {
        StartCoroutine(Tutorial(player.isInDungeon > 0));
      }
    }
  }

  bool CheckInteractable()
  {
    return !used;
  }

  /// <summary>
  /// Toggles an item and returns whether it is now selected. For example, with two items selected a
  /// new item is added and returns true, while a fourth is rejected with false and no notification.
  /// Picking an already selected item removes it and returns false, but still notifies.
  /// </summary>
  public bool SetSelectedItem(NewItemOwnInstance item)
  {
    if(item == null)
    {
      return false;
    }

    bool activated = false;
    if(selectedItems.Contains(item))
    {
      selectedItems.Remove(item);
      activated = false;
    }
    else if(selectedItems.Count < 3)
    {
      selectedItems.Add(item);
      activated = true;
    }
    else
    {
      return false;
    }

    UIManager.Instance.GetElement<UI_CharacterStatusPanel>().ActivateSelectedItem(item, activated);
    OnUpdateSelectedItems?.Invoke();

    return activated;
  }

  /// <summary>
  /// Clears the list without notifying the status panel or OnUpdateSelectedItems listeners.
  /// </summary>
  public void ClearSelectedItems()
  {
    selectedItems.Clear();
  }

  IEnumerator Tutorial(bool isInDungeon)
  {
    yield return new WaitForSeconds(0.4f);
    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenMultiImageYes(tutorialTitle.ToString(), tutorialImagePrefabs, tutorialTextPrefabs);

    // The flag is set once the box is opened, not when it is dismissed. Outside a dungeon it is
    // written to disk right away; inside, it stays only in the current save data.
    SaveManager.Current.SetBool("MysticPotTutorialEnd", true);
    if(!isInDungeon)
    {
      SaveManager.Save();
    }
  }

  #region Save & Load
  public XElement Export()
  {
    XElement mysticPotElem = new XElement("mysticPot");

    // Formatting a bool gives True or False, which bool.Parse in Import reads back.
    mysticPotElem.Add(new XElement("useRandomAppear", string.Format("{0}", this.useRandomAppear)));

    if(this.useRandomAppear)
    {
      // appearRate is written only when random appearance is on, matching Import, which reads it
      // only in that case.
      mysticPotElem.Add(new XElement("appearRate", string.Format("{0}", this.appearRate)));
    }

    return mysticPotElem;
  }

  public void Import(XElement element)
  {
    if(element == null)
    {
      return;
    }

    XElement mysticPot = element.Element("mysticPot");
    if(mysticPot != null)
    {
      XElement useRandomAppear = mysticPot.Element("useRandomAppear");
      if(useRandomAppear != null)
      {
        this.useRandomAppear = bool.Parse(useRandomAppear.Value);
      }

      if(this.useRandomAppear)
      {
        XElement appearRate = mysticPot.Element("appearRate");
        if(appearRate != null)
        {
          this.appearRate = BratavexUtility.ParseToFloat(appearRate.Value);
        }
      }
    }
  }
  #endregion
}
