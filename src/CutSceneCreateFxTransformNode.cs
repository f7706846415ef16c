/*
 * Spawns an effect prefab as a child of a transform from the fxPosition input, placed at that
 * transform's world position, then waits waitTime seconds before following its single output.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 FX/컷씬 FX 생성 Transform", 1000)]
public class CutSceneCreateFxTransformNode : CutSceneNode
{
    public GameObject fxPrefab;
    public float waitTime = 0.5f;

    [Input(typeConstraint = TypeConstraint.Strict)] public Transform fxPosition;
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    /// <summary>
    /// Set to the newest instance after each spawn.
    /// </summary>
    public Transform fxInstance;

    public override IEnumerator DoMicroEvent()
    {
        if (fxPrefab)
        {
            Transform position = GetInputValue<Transform>("fxPosition", null);
            // Passing the parent to Instantiate makes the effect follow the target's later
            // movement.
            GameObject instance = position ? Object.Instantiate(fxPrefab, position.transform.position, Quaternion.identity, position.transform) : null;
            if (instance)
            {
                fxInstance = instance.transform;
            }
        }
        // The wait happens even when no prefab is set.
        yield return new WaitForSeconds(waitTime);
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}
