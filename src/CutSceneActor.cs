/// <summary>
/// An actor of a cut-scene's place under its id.
/// </summary>
[System.Serializable]
public class CutSceneActor
{
    public string actorID = "";
    public TopdownActorRenderingMetadata obj;
}
