/*
 * Reads an enemy spawner actor and a reward position from its inputs, looks up the actor's
 * EnemySpawner component, waits one frame and then follows its single output.
 */
using System.Collections;
using XNode;
using UnityEngine;

[CreateNodeMenu("컷씬 기타/에너미 스포너 보상 생성", 1000)]
public class CutSceneEnemySpawnerSpawnRewardNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public TopdownActorRenderingMetadata enemySpawner;
    [Input(typeConstraint = TypeConstraint.Strict)] public Transform rewardPosition;
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        // A missing input connection gives null through the fallback argument, and the lookup is
        // then skipped.
        TopdownActorRenderingMetadata enemySpawner = GetInputValue<TopdownActorRenderingMetadata>("enemySpawner", null);
        Transform rewardPosition = GetInputValue<Transform>("rewardPosition", null);

        if (enemySpawner)
        {
            enemySpawner.TryGetComponent<EnemySpawner>(out EnemySpawner spawner);
        }

        yield return null;
    }

    /// <summary>
    /// Follows the single to link; an unconnected output gives null.
    /// </summary>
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
