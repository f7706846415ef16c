using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks an object of the world with an id (searchID) under which cut-scenes find it: FindByGuid
/// gives the active prop with that id, FindActorByGuid its object's actor.
/// </summary>
public class SearchablePositionProp : MonoBehaviour
{
    static readonly List<SearchablePositionProp> props = new List<SearchablePositionProp>();

    public string searchID = "";

    void OnEnable()
    {
        props.Add(this);
    }

    void OnDisable()
    {
        props.Remove(this);
    }

    public static SearchablePositionProp FindByGuid(string guid)
    {
        return props.Find(prop => prop.searchID == guid);
    }

    public static TopdownActorRenderingMetadata FindActorByGuid(string guid)
    {
        SearchablePositionProp prop = FindByGuid(guid);
        return prop ? prop.GetComponent<TopdownActorRenderingMetadata>() : null;
    }
}
