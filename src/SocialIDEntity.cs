using UnityEngine;

/// <summary>
/// A named NPC identity: its personality, the avatar prefab spawned for it, its starting money
/// and whether it overrides its peaceful AI. Loaded by SocialIDDatabase; its name is the
/// identity's name.
/// </summary>
public class SocialIDEntity : ScriptableObject
{
    public LocalizedString aName = new LocalizedString();
    public EPersonality personality;
    public GameObject avatarPrefab;
    public int startingMoney;
    public bool overridePeacrfulAIType;
}
