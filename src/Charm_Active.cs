/*
 * Defines the contract for abilities the player can cast, and implements it for charm items.
 * FireCasting is the entry point on either side: it stops if the avatar is missing or dead, shows
 * a failure message if the charm effect is disabled, and otherwise runs FireCastingServer. A
 * client reaches FireCastingServer through the CmdFireCasting command; the server calls it
 * directly. Subclasses supply the actual effect by overriding FireCastingServer and the cooldown
 * through GetCooldownTime, which also feeds the tooltip's TIME keyword.
 */
using Cysharp.Threading.Tasks;
using Febucci.UI;
using Mirror;
using System.Text;
using UnityEngine;

public enum EActiveType
{
    Charm,
    Arbiter,
    Unit,
    Room,
    SafeRoom
}

public interface IActiveCasting
{
    EActiveType ActiveType { get; }
    bool autoBindQuickSlotClientside { get; set; }
    void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget);
    string GetNameString();
    string GetEffectString();
    string GetEffectHeaderString();
    string GetEffectValueString();
    Sprite GetIcon();
}

public class Charm_Active : Charm_StatusInstance, IActiveCasting
{
    public EActiveType ActiveType => EActiveType.Charm;
    public bool autoBindQuickSlotClientside { get; set; } = true;
    public Sprite activeIcon;
    public LocalizedString activeText = new LocalizedString("CharmActive_Effect");

    /// <summary>
    /// Replaces the elemental section of the tooltip with a single bulleted line: the localized
    /// active text with its keywords filled in.
    /// </summary>
    protected override void AppendElementalString(StringBuilder builder, string bullet, string endl, int level, int virtualLevelOffset, bool showAllLevel)
    {
        var keywords = BuildActiveKeywords(level, virtualLevelOffset);
        builder.Append(bullet);
        builder.Append(Loc.Convert(activeText.ToString(), keywords));
        builder.AppendLine(endl);
    }

    /// <summary>
    /// The TIME value uses "0.#", so 12.5 shows as "12.5" and 3 shows as "3". It gets the level
    /// color only when the cooldown override reports that it changes with level.
    /// </summary>
    protected virtual Loc.KeywordValue[] BuildActiveKeywords(int level, int virtualLevelOffset)
    {
        float cd = GetCooldownTime(out bool changeByLevel, level, virtualLevelOffset);
        if (changeByLevel)
        {
            return new Loc.KeywordValue[] {
                new Loc.KeywordValue("TIME", cd.ToString("0.#"), Charm_Basic.GetPositiveColor(virtualLevelOffset))
            };
        }
        else
        {
            return new Loc.KeywordValue[] {
                new Loc.KeywordValue("TIME", cd.ToString("0.#"))
            };
        }
    }

    /// <summary>
    /// The base returns 0 and no level dependence, so TIME reads "0" until a subclass overrides
    /// this.
    /// </summary>
    public virtual float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = false;
        return 0;
    }

    public virtual float GetCooldownRatio()
    {
        return 0;
    }

    public virtual void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        if (!NetworkAvatar || NetworkAvatar.IsDead) return;

        if (!IsEffectEnabled)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._($"SystemMessage_UseSkill{ECanUseSkillResult.Failed_Common}"), 2.5f);
            return;
        }

        // A client cannot run the effect locally, so it forwards the aim point and target through
        // the command to run on the server.
        if (!isServer)
        {
            CmdFireCasting(aimedPosition, aimedTarget);
        }
        else
        {
            FireCastingServer(aimedPosition, aimedTarget);
        }
    }
    /// <summary>
    /// A Mirror command: the call is sent from the client and the body runs on the server.
    /// </summary>
    [Command]
    void CmdFireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        FireCastingServer(aimedPosition, aimedTarget);
    }
    protected virtual void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
    }

    /// <summary>
    /// Falls back to an empty name when there is no item or entity.
    /// </summary>
    public string GetNameString()
    {
        if (Item != null && Item.Entity != null)
            return Item.Entity.Name;
        return "";
    }

    public string GetEffectString()
    {
        return "";
    }

    public string GetEffectHeaderString()
    {
        return "";
    }

    public string GetEffectValueString()
    {
        return "";
    }

    /// <summary>
    /// An explicitly assigned activeIcon takes priority over the item's own icon. The result is
    /// null when neither is available.
    /// </summary>
    public Sprite GetIcon()
    {
        if (activeIcon)
            return activeIcon;

        if (Item != null && Item.Entity != null)
            return Item.Entity.icon;
        return null;
    }
}
