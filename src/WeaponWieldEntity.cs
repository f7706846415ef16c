using UnityEngine;

/// <summary>
/// How a legacy weapon (WeaponBasic) is held: its kind, the animator controller of its motions,
/// the shoulder's place, how many swings its combo has and whether the last swing buffers input.
/// </summary>
public class WeaponWieldEntity : ScriptableObject
{
    public EWeaponType weaponType;
    public RuntimeAnimatorController wieldingController;
    public Vector2 shoulderPosition = new Vector2(0.2f, 0.3f);
    public int countOfSwingAction = 1;
    public bool allowInputBufferOnLastSwing;
}
