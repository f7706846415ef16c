/*
 * Asset that stores a hard boss entry's icon, id, localized name and effect strings.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Dungeon/BossHardEntity")]
public class BossHardEntity : ScriptableObject
{
    public Sprite icon;
    public string id = "";
    public LocalizedString aName = new LocalizedString("BossHard_XXX_Name");
    public string[] effects = new string[] { };
}
