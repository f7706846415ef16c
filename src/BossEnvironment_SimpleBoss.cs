using UnityEngine;

/// <summary>The simple boss's arena: the points its tetris pattern fires from, toward the arena's far side.</summary>
public class BossEnvironment_SimpleBoss : BossEnvironment
{
    public Transform[] fireStartPoints = new Transform[0];
}
