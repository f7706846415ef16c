using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a cut-scene graph (cutScene): from the graph's begin node it runs each node's
/// DoMicroEvent, then goes on to the node MoveNext gives, until one leads nowhere. While it plays
/// it is Current, the one cut-scene playing, and the local player's avatar takes no input; it is
/// playable while no cut-scene plays and the local player stands in the game (placed on its floor,
/// its loading screen gone). actors holds the place's actors, lights and positions that the graph's
/// Get nodes find by id (CurrentActors).
/// </summary>
public class CutScenePlayer : MonoBehaviour
{
    public static CutScenePlayer Current { get; private set; }

    public CutSceneGraph cutScene;
    public CutSceneActors actors;

    public CutSceneActors CurrentActors => actors;

    public bool IsPlayable => Current == null && cutScene && GameCamera.Instance && GameCamera.Instance.Observer && GameCamera.Instance.Observer.loadingScreenType == -1;

    public void PlayCutScene()
    {
        Current = this;
        PlayerInputController.Instance.BlockAvatarInput = true;
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        Debug.Log($"Cut-scene {cutScene.name} starts");
        for (CutSceneNode node = cutScene.GetCutSceneBeginNode(); node; node = node.MoveNext())
        {
            yield return node.DoMicroEvent();
        }
        Debug.Log($"Cut-scene {cutScene.name} ends");
        PlayerInputController.Instance.BlockAvatarInput = false;
        Current = null;
    }
}
