/*
 * Empty marker type that lets strict ports link a phase to its choices.
 */
using XNode;

[System.Serializable]
public class CutSceneChoiceOutput
{
}
