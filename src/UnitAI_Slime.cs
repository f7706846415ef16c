/*
 * Chases the current target: along the path when one exists, otherwise straight at the target.
 */
using UnityEngine;

public class UnitAI_Slime : UnitAI_NewBasic
{
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        Vector2 direction;
        if (IsPathAvailable)
        {
            direction = CurrentPathNode - transform.position;
            if(direction.magnitude < 0.5f)
            {
                // Within 0.5 of a node, the slime advances to the next node and doesn't move on
                // that frame.
                MoveNextPathNode();
                return;
            }
        }
        else
        {
            direction = CurrentTarget.transform.position - transform.position;
        }
        Avatar.Move(direction);
    }
}
