/*
 * Asks the player for confirmation and, after a Yes and a screen fade, moves them to the floor
 * named by floorName at spawnPoint; its settings are saved and loaded as XML. Awake hooks
 * HandleInteraction to the Interactable on the same object. The Yes callback starts ScreenFader's
 * fade-out, and the fade's completion callback calls MoveFloor, which resolves the floor by name
 * through DungeonManager. Unlike PortalToAnotherFloor it has no switch gate, and its XML uses its
 * own element name and carries no switch fields.
 */
using System.Xml.Linq;
using UnityEngine;

public class PortalToAnotherFloor_Dark : MonoBehaviour, IXml
{
    public string floorName = "Grasstown";
    public string spawnPoint = "FLOORSTARTING";
    public LocalizedString goString = new LocalizedString("PortalToGrassland_Go");
    public bool sepiaSet;

    public bool recordHistory = true;
    public bool allowSave = true;
    public bool keepPrevFloor = false;

    protected Interactable interactable;

    protected virtual void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    protected virtual void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    protected virtual void HandleInteraction(GameObject actor)
    {
        // Travel starts only from the Yes callback, so the dialog always stands between the
        // interaction and the fade.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(goString.ToString(), () =>
        {
            ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () =>
            {
                // The PlayerAvatar check runs only after the fade, so an actor without one still
                // gets the prompt and the fade-out but no floor change.
                if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar playerAvatar))
                {
                    MoveFloor(playerAvatar);
                }
            }, true, 0.2f, 1, 0);
        });

    }

    protected virtual void MoveFloor(PlayerAvatar unit)
    {
        // A floor name that DungeonManager doesn't know only logs an error with that name.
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
        // This element name differs from PortalToAnotherFloor's, so data written by one is not
        // picked up by the other's Import.
        XElement portalToAnotherFloor = new XElement("portalToAnotherFloor_Dark");

        portalToAnotherFloor.Add(new XElement("floorName", floorName));
        portalToAnotherFloor.Add(new XElement("spawnPoint", spawnPoint));
        portalToAnotherFloor.Add(new XElement("recordHistory", recordHistory));
        portalToAnotherFloor.Add(new XElement("allowSave", allowSave));
        portalToAnotherFloor.Add(new XElement("keepPrevFloor", keepPrevFloor));

        return portalToAnotherFloor;
    }

    public void Import(XElement element)
    {
        // Import reads the portalToAnotherFloor_Dark child of the element it is given. Missing
        // children leave their fields unchanged, and bool.Parse throws on anything but true or
        // false.
        XElement portalToAnotherFloor = element.Element("portalToAnotherFloor_Dark");

        if (portalToAnotherFloor != null)
        {
            XElement floorNameElement = portalToAnotherFloor.Element("floorName");
            if (floorNameElement != null)
            {
                floorName = floorNameElement.Value;
            }

            XElement spawnPointElement = portalToAnotherFloor.Element("spawnPoint");
            if (spawnPointElement != null)
            {
                spawnPoint = spawnPointElement.Value;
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
