/*
 * Moves the interacting player to the floor named by floorName at the spawnPoint marker, unless a
 * switch gate blocks it, and saves or loads its settings as XML. Awake hooks HandleInteraction to
 * the Interactable on the same object. An interaction runs the switch check, and then MoveFloor
 * looks the floor up by name in DungeonManager and hands over its guid and the travel flags.
 * Subclasses override Awake, HandleInteraction and MoveFloor to change one step of this path, and
 * Export writes the fields that Import reads back.
 */
using System.Xml.Linq;
using UnityEngine;

public class PortalToAnotherFloor : MonoBehaviour, IXml
{
    public string floorName = "Grasstown";
    public string spawnPoint = "FLOORSTARTING";
    public LocalizedString goString = new LocalizedString("PortalToGrassland_Go");
    public LocalizedString cantGoString = new LocalizedString("PortalToGrassland_CantGo");

    public string switchKey = "";
    public bool reverseSwitch = false;

    public bool recordHistory = true;
    public bool allowSave = true;
    public bool keepPrevFloor = false;

    protected Interactable interactable;

    protected virtual void Awake()
    {
        // An Interactable on the same GameObject is required; without one, subscribing here fails
        // and so does OnDestroy.
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    protected virtual void OnDestroy()
    {
        // Unsubscribing stops an Interactable that outlives this portal from calling back into it.
        interactable.OnInteraction -= HandleInteraction;
    }

    protected virtual void HandleInteraction(GameObject actor)
    {
        bool can_go = false;
        if (switchKey.Length > 0)
        {
            // A true can_go means the portal is closed. With reverseSwitch off, a switch reading
            // false blocks travel: switch false gives can_go true, and the player gets the
            // cantGoString message. reverseSwitch flips this, so a switch reading true blocks. An
            // empty switchKey never blocks.
            can_go = !SwitchManager.GetSwitch(switchKey, false);
            if (reverseSwitch)
                can_go = !can_go;
        }

        if (can_go)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantGoString.ToString(), 2f);
            return;
        }

        // Only an actor with a PlayerAvatar travels; any other actor passes the gate and nothing
        // happens.
        if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar playerAvatar))
        {
            MoveFloor(playerAvatar);
        }
    }

    protected virtual void MoveFloor(PlayerAvatar unit)
    {
        // The lookup is by name, so floorName must match a floor DungeonManager knows; a miss only
        // logs an error with the name, and the player stays where they are.
        FloorData floor = DungeonManager.Instance.FindFloorByName(floorName);

        if (floor != null)
        {
            DungeonManager.Instance.MoveFloor(unit, floor.guid, spawnPoint, 0, recordHistory, allowSave, keepPrevFloor);
        }
        else
        {
            Debug.LogError(floorName + " : 장소 찾을 수 없음");
        }

    }

    public XElement Export()
    {
        // Export returns this element itself, while Import expects a parent that holds it;
        // goString and cantGoString are not written.
        XElement portalToAnotherFloor = new XElement("portalToAnotherFloor");

        portalToAnotherFloor.Add(new XElement("floorName", floorName));
        portalToAnotherFloor.Add(new XElement("spawnPoint", spawnPoint));
        portalToAnotherFloor.Add(new XElement("switchKey", switchKey));
        portalToAnotherFloor.Add(new XElement("reverseSwitch", reverseSwitch));
        portalToAnotherFloor.Add(new XElement("recordHistory", recordHistory));
        portalToAnotherFloor.Add(new XElement("allowSave", allowSave));
        portalToAnotherFloor.Add(new XElement("keepPrevFloor", keepPrevFloor));

        return portalToAnotherFloor;
    }

    public void Import(XElement element)
    {
        // Import looks for the portalToAnotherFloor child of the element it is given, so the
        // caller passes the container that Export's output was added to; if that child is missing,
        // nothing changes.
        XElement portalToAnotherFloor = element.Element("portalToAnotherFloor");

        if (portalToAnotherFloor != null)
        {
            XElement floorNameElement = portalToAnotherFloor.Element("floorName");
            // Each missing child leaves its field at its current value, so partial data only
            // overrides what it contains.
            if (floorNameElement != null)
            {
                floorName = floorNameElement.Value;
            }

            XElement spawnPointElement = portalToAnotherFloor.Element("spawnPoint");
            if (spawnPointElement != null)
            {
                spawnPoint = spawnPointElement.Value;
            }

            XElement switchKeyElement = portalToAnotherFloor.Element("switchKey");
            if (switchKeyElement != null)
            {
                switchKey = switchKeyElement.Value;
            }

            XElement reverseSwitch = portalToAnotherFloor.Element("reverseSwitch");
            if (reverseSwitch != null)
            {
                // bool.Parse accepts true or false in any case, with surrounding whitespace, and
                // throws FormatException otherwise; XElement writes bools as lowercase true or
                // false, so Export's output reads back.
                this.reverseSwitch = bool.Parse(reverseSwitch.Value);
            }

            XElement recordHistoryElement = portalToAnotherFloor.Element("recordHistory");
            if (recordHistoryElement != null)
            {
                recordHistory = bool.Parse(recordHistoryElement.Value);
            }

            XElement allowSaveElement = portalToAnotherFloor.Element("allowSave");
            if (allowSaveElement != null)
            {
                allowSave = bool.Parse(allowSaveElement.Value);
            }

            XElement keepPrevFloorElement = portalToAnotherFloor.Element("keepPrevFloor");
            if (keepPrevFloorElement != null)
            {
                keepPrevFloor = bool.Parse(keepPrevFloorElement.Value);
            }
        }
    }
}
