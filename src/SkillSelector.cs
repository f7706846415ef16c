/*
 * Area prop type with no behaviour beyond what AreaProp provides.
 */
using Mirror;
using UnityEngine;

public class SkillSelector : AreaProp
{
    
}
