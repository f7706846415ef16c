/*
 * Spawns a prefab at the position of the Transform connected to instantiatePosition, plus an
 * offset, and can tag it with a searchable ID. It parents the prop under that Transform; if that
 * Transform carries a PlayerAvatar, it parents under the floor generator whose guid matches the
 * avatar's current floor instead. It then waits a configurable time before the graph moves on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 기타/컷씬 프롭 생성(Instantiate)"), 1000)]
public class CutSceneInstantiatePropNode : CutSceneNode
{
    public GameObject propPrefab;
    public Vector3 offset = Vector3.zero;

    [Header("Searchable")]
    public bool setSearchablePositionID = false;
    public string searchableID = "";

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public Transform instantiatePosition;
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    [Header("Timer")]
    public float waitTimeAfterInstantiate = 0.5f;

    public override IEnumerator DoMicroEvent()
    {
        // A missing prefab logs an error and ends the step immediately, skipping the wait.
        if (!propPrefab)
        {
            Debug.LogError($"CutSceneInstantiatePropNode : propPrefab is null");
            yield break;
        }

        // The explicit null fallback means that when nothing is connected, no prop is spawned, but
        // the wait below still runs.
        Transform instantiatePos = GetInputValue("instantiatePosition", (Transform)null);
        if (instantiatePos)
        {
            Vector3 spawnPosition = instantiatePos.transform.position;
            Transform parent = instantiatePos.transform;

            PlayerAvatar avatar = null;

            // For a player avatar, the parent becomes the matching floor generator. If no
            // generator guid matches, the avatar's own transform stays the parent.
            if (instantiatePos.TryGetComponent<PlayerAvatar>(out avatar))
            {
                foreach (FloorGenerator generator in FloorGenerator.FloorGenerators)
                {
                    if (avatar.currentFloorGuid == generator.guid)
                    {
                        parent = generator.transform;
                        break;
                    }
                }
            }

            // The prop is created with identity rotation and no parent. SetParent below keeps its
            // world position by default, so parenting does not move it.
            GameObject instantiatedProp = GameObject.Instantiate(propPrefab, spawnPosition + offset, Quaternion.identity);

            if (setSearchablePositionID)
            {
                // The searchable ID is set whether the prefab already has the component or one has
                // to be added.
                if (instantiatedProp.TryGetComponent<SearchablePositionProp>(out SearchablePositionProp prop))
                {
                    prop.searchID = searchableID;
                }
                else
                {
                    prop = instantiatedProp.AddComponent<SearchablePositionProp>();
                    prop.searchID = searchableID;
                }
            }

            if (parent != null)
            {
                instantiatedProp.transform.SetParent(parent);
            }
        }

        // A value of zero or less skips the wait. WaitForSeconds counts scaled time.
        if (waitTimeAfterInstantiate > 0)
        {
            yield return new WaitForSeconds(waitTimeAfterInstantiate);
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
}
