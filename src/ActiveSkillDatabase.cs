using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// The casting-circle effect of each magic class, as the SpriteFx pool id to spawn, read from
/// Resources/Data/ActiveSkills.xml.
/// </summary>
public static class ActiveSkillDatabase
{
    private static readonly Dictionary<EMagicClass, string> castingCircles = new Dictionary<EMagicClass, string>();

    public static int Count => castingCircles.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("ActiveSkills").Elements("CastingCircle"))
        {
            castingCircles[DatabaseFile.Enum(e, "class", EMagicClass.Fire)] = (string)e.Attribute("fx");
        }
    }

    public static void Destroy()
    {
        castingCircles.Clear();
    }

    /// <summary>
    /// The casting-circle fx id of the class, or null when the class has none.
    /// </summary>
    public static string FindCastingCircleByClass(EMagicClass magicClass)
    {
        return castingCircles.GetValueOrDefault(magicClass);
    }
}
