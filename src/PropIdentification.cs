/*
 * Holds a string id for a prop and saves or loads it as XML under a propIdentification element.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Identification Object for save
/// </summary>
public class PropIdentification : MonoBehaviour, IXml
{
    public const string NotInitialized = "NOT-INITIALIZED";
    
    /// <summary>
    /// The id stays NotInitialized until set. In that state Export writes an element with no id
    /// child, and Import on such data leaves the id untouched.
    /// </summary>
    public string id = NotInitialized;
    
    public void Import(XElement element)
    {
        XElement propIdentification = element.Element("propIdentification");
        if (propIdentification != null)
        {
            XElement idElement = propIdentification.Element("id");
            if (idElement != null)
            {
                id = idElement.Value;
            }
        }
    }

    public XElement Export()
    {
        XElement propIdentification = new XElement("propIdentification");
        if (!id.Equals(NotInitialized))
        {
            XElement idElem = new XElement("id") { Value = id };
            propIdentification.Add(idElem);
        }

        return propIdentification;
    }

    /// <summary>
    /// Returns a new GUID string without assigning it to id, so the caller decides where it goes.
    /// </summary>
    public string GenerateRandomGuid()
    {
        return Guid.NewGuid().ToString();
    }
}
