using UnityEngine;

/// <summary>
/// A position of a cut-scene's place under its id.
/// </summary>
[System.Serializable]
public class CutScenePosition
{
    public string positionID = "";
    public Transform position;
}
