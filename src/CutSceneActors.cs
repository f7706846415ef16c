using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The actors, lights and positions of a cut-scene's place, each under the id that the graph's Get
/// nodes name.
/// </summary>
public class CutSceneActors : MonoBehaviour
{
    public List<CutSceneActor> actors = new List<CutSceneActor>();
    public List<CutSceneLight> lights = new List<CutSceneLight>();
    public List<CutScenePosition> positions = new List<CutScenePosition>();

    public List<CutSceneActor> GetActors() => actors;

    public List<CutSceneLight> GetLights() => lights;

    public List<CutScenePosition> GetPositions() => positions;
}
