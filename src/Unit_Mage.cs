using System.Collections.Generic;

/// <summary>
/// A mage of the town: a unit that stands and walks (IDLE and MOVE); variants add their own
/// animations to these transitions.
/// </summary>
public class Unit_Mage : UnitAvatar
{
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> customTransitionList = base.SetAnimationTransition();
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));
        return customTransitionList;
    }
}
