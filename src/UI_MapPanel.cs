using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map of the floor. AddIcon marks an object with the icon of a minimap element (an id of
/// UIMinimapElementImages), RemoveIcon takes its icon off, and UseIcon shows it as used (a
/// dispenser or shrine spent) or not.
/// </summary>
public class UI_MapPanel : UIBase
{
    public class Icon
    {
        public string elementName;
        public bool used;
    }

    public readonly Dictionary<Transform, Icon> icons = new Dictionary<Transform, Icon>();

    public void AddIcon(Transform target, string elementName)
    {
        icons[target] = new Icon { elementName = elementName };
    }

    public void RemoveIcon(Transform target)
    {
        icons.Remove(target);
    }

    public void UseIcon(Transform target, bool used = true)
    {
        if (icons.TryGetValue(target, out Icon icon))
        {
            icon.used = used;
        }
    }
}
