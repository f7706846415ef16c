/*
 * Declares a UIBase panel that adds no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SaveFileChapter34RestorePanel : UIBase
{
}
