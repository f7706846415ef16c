/// <summary>
/// A skeleton soldier that keeps a tight band around its target and strikes when its timer is
/// ready (UnitAI_LizardSkeleton).
/// </summary>
public class Unit_LizardSkeleton : Unit_Soldier
{
}
