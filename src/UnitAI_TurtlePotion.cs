/*
 * Puts the turtle into its shell when an enemy is found and takes it out while peaceful or
 * following a leader. On the frame it enters the shell it does nothing else; after that it throws
 * a potion each time its 2 s timer, scaled by attack speed, fills.
 */
using UnityEngine;

public class UnitAI_TurtlePotion : UnitAI_NewBasic
{
    public Unit_TurtlePotion turtlePotion;

    #region public Timers & Vars
    public Timer tryAttackTimer = new Timer(2f);

    #endregion
    protected override void OnAIUpdate_FollowLeader(UnitAvatar leader)
    {
        base.OnAIUpdate_FollowLeader(leader);
        if (turtlePotion.isInShell)
        {
            // Written through the Network-prefixed property so the shell state is synced, and only
            // when it actually changes.
            turtlePotion.NetworkisInShell = false;
        }
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();
        if(turtlePotion.isInShell)
        {
            turtlePotion.NetworkisInShell = false;
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (turtlePotion.isInShell == false)
        {
            turtlePotion.NetworkisInShell = true;
            // Returning here means the attack timer starts counting only from the next frame.
            return;
        }

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        // A bonus of 100 gives a speed of 2, so a potion is thrown every 1 s instead of every 2 s.
        if (tryAttackTimer.Update(Time.deltaTime * attackSpeed))
        {
            turtlePotion.ThrowPotion();
        }
    }
}
