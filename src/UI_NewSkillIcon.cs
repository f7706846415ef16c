/*
 * Declares an empty UI component type with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_NewSkillIcon : UIBase
{
    
}
