/*
 * Spawns an effect prefab at an actor from the fxPosition input and keeps the spawned transform so
 * other nodes can read it through this node's ports. The instance is created in world space at the
 * actor's position plus offset, optionally mirrored, then parented to the actor or, for a player
 * avatar, to the floor the player stands on. GetValue returns that last instance for every port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 FX/컷씬 FX 생성", 1000)]
public class CutSceneCreateFxNode : CutSceneNode
{
    public GameObject fxPrefab;
    public float waitTime = 0.5f;
    public bool flipX = false;
    public Vector3 offset = Vector3.zero;

    [Input(typeConstraint = TypeConstraint.Strict)] public TopdownActorRenderingMetadata fxPosition;
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    /// <summary>
    /// Latest spawned instance; a run that spawns nothing leaves the earlier value.
    /// </summary>
    public Transform fxInstance;

    public override IEnumerator DoMicroEvent()
    {
        if (fxPrefab)
        {
            TopdownActorRenderingMetadata position = GetInputValue<TopdownActorRenderingMetadata>("fxPosition", null);
            if (position)
            {
                Vector3 spawnPos = position.transform.position;
                Transform parent = position.transform;
                // A player is parented to the floor whose guid matches its currentFloorGuid; with
                // no match it stays parented to the actor.
                if (position.TryGetComponent<PlayerAvatar>(out PlayerAvatar avatar))
                {
                    foreach (var floor in FloorGenerator.FloorGenerators)
                    {
                        if (avatar.currentFloorGuid == floor.guid)
                        {
                            parent = floor.transform;
                            break;
                        }
                    }
                }

                // parent로 바로 생성하면 스케일 문제가 생기는 경우가 있어서 일단 월드 공간에 생성한 후 부모 설정
                GameObject instance = Object.Instantiate(fxPrefab, spawnPos + offset, Quaternion.identity);

                // flipX 처리
                if (flipX && instance != null)
                {
                    Vector3 scale = instance.transform.localScale;
                    // Negating the x scale mirrors the effect horizontally, e.g. 1 becomes -1.
                    scale.x *= -1f;
                    instance.transform.localScale = scale;
                }

                if (parent != null)
                {
                    instance.transform.SetParent(parent);
                }

                if (instance)
                {
                    fxInstance = instance.transform;
                }
            }
        }

        // A zero or negative waitTime ends the step in the same frame.
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }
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

    public override object GetValue(NodePort port)
    {
        if (fxInstance)
        {
            return fxInstance;
        }
        return null;
    }
}
