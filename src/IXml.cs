using System.Xml.Linq;

/// <summary>
/// An object that saves its state to an XML element and restores it from one.
/// </summary>
public interface IXml
{
    void Import(XElement element);
    XElement Export();
}
