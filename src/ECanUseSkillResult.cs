/// <summary>
/// Why a skill or an active charm can't be used; its name picks the system message
/// "SystemMessage_UseSkill{result}".
/// </summary>
public enum ECanUseSkillResult
{
    Failed_Common
}
