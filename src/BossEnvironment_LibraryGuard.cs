using UnityEngine;

/// <summary>The Library Guard's altar arena: the guns on its left and right walls that the zigzag pattern raises and fires.</summary>
public class BossEnvironment_LibraryGuard : BossEnvironment
{
    public LibraryGuardZigzagGun[] zigzagLeft = new LibraryGuardZigzagGun[0];
    public LibraryGuardZigzagGun[] zigzagRight = new LibraryGuardZigzagGun[0];
}
