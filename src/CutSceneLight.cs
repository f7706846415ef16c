using UnityEngine.Rendering.Universal;

/// <summary>
/// A light of a cut-scene's place under its id.
/// </summary>
[System.Serializable]
public class CutSceneLight
{
    public string lightID = "";
    public Light2D light;
}
