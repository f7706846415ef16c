/*
 * Drives scenes on the lobby square frame by frame through the engine loop that SquareTest
 * provides. The first test checks the villager's stats and wandering, then the guard and Valter.
 * The guard's talk opens the basement door and sends him to a corner of a quest point, and
 * Valter's talk plays one action before he returns to idle. The other two tests spawn a
 * doppelganger on the server five units from the player, let it fight with its quarterstaff, and
 * then move the player sixty units away to end the combat.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The town NPCs of the lobby as the player meets
/// them, and the doppelganger as a battle spawns it.
/// </summary>
public class TownNpcAndDoppelgangerTests : SquareTest
{
    [Fact]
    public void TheVillagerWandersArmedTheGuardGoesDownOnceTheDoorOpensAndValterActs()
    {
        Unit_Villager villager = square.Find("Villager").GetComponent<Unit_Villager>();
        foreach (ECustomStat stat in new[] { ECustomStat.PhysicalDamage, ECustomStat.FireDamage, ECustomStat.IceDamage, ECustomStat.LightningDamage })
        {
            // Each of the four damage stats must equal the villager's attack value.
            Assert.Equal(villager.attack, villager.GetCustomStat(stat));
        }
        Animator2D_Basic villagerBody = villager.GetComponent<Animator2D_Basic>();
        HashSet<string> played = new HashSet<string>();
        // The set keeps every animator state seen in 300 frames, and the sorted comparison
        // requires exactly IDLE and MOVE, with no other state.
        for (int i = 0; i < 300; i++)
        {
            EngineLoop.RunFrame(Frame);
            played.Add(villagerBody.CurrentStateName);
        }
        Assert.Equal(new[] { "IDLE", "MOVE" }, played.OrderBy(s => s));

        // The guard's talk opens the basement door: it walks to the quest point's corner, and
        // follows the point only while the door stays open.
        Transform guard = TalkTo("SalonGuard");
        GameObject.Find("Yes").GetComponent<Button>().onClick.Invoke();
        Run(3f);
        Assert.True(SwitchManager.GetSwitch("SalonBasementDoorOpen"));
        Transform questPoint = square.Find("ConorSalonQuestPoint_2");
        Assert.True(Vector2.Distance(guard.position, questPoint.position + new Vector3(-1, -1)) < 0.3f, $"guard at {guard.position}");
        // With the switch off, the point moves six units right. A guard who still followed would
        // end near the new corner, so a distance above three units shows that he stopped.
        SwitchManager.SetSwitch("SalonBasementDoorOpen", false);
        questPoint.position += new Vector3(6, 0);
        Run(3f);
        Assert.True(Vector2.Distance(guard.position, questPoint.position + new Vector3(-1, -1)) > 3f, $"guard at {guard.position}");

        Animator2D_Basic valter = TalkTo("Valter").GetComponent<Animator2D_Basic>();
        EngineLoop.RunFrame(Frame);
        // ACTION must already show on the first frame after the talk, and IDLE must be back within
        // 1.2 seconds.
        Assert.Equal("ACTION", valter.CurrentStateName);
        Run(1.2f);
        Assert.Equal("IDLE", valter.CurrentStateName);
    }

    [Fact]
    public void TheDoppelgangerSweepsFirstThenSwingsThePlayersQuarterstaffAndDropsItOutOfCombat()
    {
        UnitAvatar doppelganger = UnitDatabase.GetSpawnEntity("Doppelganger").Spawn(0, avatar.transform.position + new Vector3(5, 0), null);
        NetworkServer.Spawn(doppelganger.gameObject);
        WeaponControllerSimple hands = doppelganger.GetComponent<WeaponControllerSimple>();
        Assert.IsType<WeaponSimple_QuartterStaff>(hands.currentWeapon);
        int swings = 0, sweeps = 0;
        hands.OnBeginAttackAnimation += _ => swings++;
        // A special attack counts as a sweep only while no basic swing has started yet, so sweeps
        // > 0 shows that it came first.
        hands.OnBeginSpecialAttackAnimation += _ => { if (swings == 0) sweeps++; };
        float hp = avatar.hp;
        // The loop stops after 1800 frames, or earlier once three swings have started and the
        // player has lost hp.
        for (int i = 0; i < 1800 && (swings < 3 || avatar.hp == hp); i++)
        {
            EngineLoop.RunFrame(Frame);
        }

        // The special attack, ready first, went before the basic combos of three swings.
        Assert.True(sweeps > 0 && swings >= 3);
        // Lower mp shows that mp was spent, lower hp shows that a hit landed, and a melee line
        // warning must exist among the UI's children, including inactive ones.
        Assert.True(doppelganger.mp < doppelganger.MaxMp && avatar.hp < hp);
        Assert.Contains(UIManager.Instance.GetComponentsInChildren<UI_AOEWarning>(true), w => w is UI_AOEWarning_MeleeAttackLine);

        // Out of sight the fight ends: the attack is released mid-combo.
        avatar.transform.position += new Vector3(60, 0);
        Run(1f);
        Assert.Equal(EMonsterAttackPhase.None, doppelganger.attackPhase);
    }

    [Fact]
    public void TheDoppelgangerLeftMidComboTurnsToThePlayerWhoComesBack()
    {
        UnitAvatar doppelganger = UnitDatabase.GetSpawnEntity("Doppelganger").Spawn(0, avatar.transform.position + new Vector3(5, 0), null);
        NetworkServer.Spawn(doppelganger.gameObject);
        WeaponControllerSimple hands = doppelganger.GetComponent<WeaponControllerSimple>();
        bool swung = false;
        hands.OnBeginAttackAnimation += _ => swung = true;
        for (int i = 0; i < 1800 && !swung; i++)
        {
            EngineLoop.RunFrame(Frame);
        }

        // The player runs out of sight mid-combo, then comes back on its other side.
        avatar.transform.position += new Vector3(60, 0);
        Run(1f);
        // The player reappears three units on the opposite side from where they left. A
        // doppelganger that kept its old aim would point away, so the aimed position must be
        // within half a unit of the player.
        avatar.transform.position = doppelganger.transform.position + new Vector3(-3, 0);
        Run(1f);
        Assert.True(Vector2.Distance(doppelganger.AimedPosition, avatar.transform.position) < 0.5f, $"aims at {doppelganger.AimedPosition}, player at {avatar.transform.position}");
    }
}
