/*
 * Adds a final death sequence to a boss. Once trueDiePhase is above zero, the animation machine
 * leaves its idle, airborne or falling states for TRUE_DIE and then always goes on to TRUE_DIE2.
 */
using System.Collections.Generic;

public class Unit_QBoss : UnitAvatar
{
    public enum ETrueDiePhase { None, Initialized, Completed }

    /// <summary>
    /// Nothing in this class sets it, and any value above zero starts the sequence.
    /// </summary>
    public ETrueDiePhase trueDiePhase;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> dataList = base.SetAnimationTransition();

        dataList.Add(new FSMTransitionMetadata("IDLE", "TRUE_DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        dataList.Add(new FSMTransitionMetadata("AIRBORNE", "TRUE_DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        dataList.Add(new FSMTransitionMetadata("DEADAIRBORNE", "TRUE_DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        dataList.Add(new FSMTransitionMetadata("FALL", "TRUE_DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        dataList.Add(new FSMTransitionMetadata("DEADFALL", "TRUE_DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        dataList.Add(new FSMTransitionMetadata("TRUE_DIE", "TRUE_DIE2", new FSMTransitionCriteria(() => true), true));

        return dataList;
    }
}
