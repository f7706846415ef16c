/*
 * Gives the mini ballista, alone or with the lightning, cloud and stormcloud charms, puts the
 * ballista that follows the avatar four units left of the dummy, runs frames, then checks the
 * dummy's health, the cloud count and the burn the dummy carries.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The last charms: the mini ballista and the blazing stormcloud.</summary>
public partial class CharmTests
{
    [Fact]
    public void TheBallistaHoversAndShootsFoes()
    {
        Give("Charm_MiniBallista");
        // Single throws unless exactly one unit follows the avatar, so this also checks that the
        // charm made one ballista.
        UnitAvatar ballista = UnitAvatar.AllUnits.Single(unit => unit.Leader == avatar);
        ballista.SetPosition(dummy.transform.position + new Vector3(-4f, 0f), true);
        EngineLoop.RunFrames(4 * 60, Frame);
        // Precision 0 compares after rounding, so any height that rounds to 5 passes; 196 is 4
        // below the dummy's starting 200.
        Assert.Equal(5f, ballista.TopdownRigidbody.YPosition, 0);
        Assert.Equal(196f, dummy.hp);
    }

    [Fact]
    public void TheDarkCloudStrikesWhatTheBallistaHitsAndTheStormcloudSetsItBurning()
    {
        Give("Charm_BasicLightning");
        Give("Charm_CompanionCloud");
        Give("Charm_BlazingStormcloud");
        SwingAtTheDummy(1.2f, 2);
        Give("Charm_MiniBallista");
        UnitAvatar.AllUnits.Single(unit => unit.Leader == avatar).SetPosition(dummy.transform.position + new Vector3(-4f, 0f), true);
        // until the ballista's first bolt brings the cloud's strike down
        ComboEffect_DarkCloud cloud = (ComboEffect_DarkCloud)avatar.Inventory.FindComboEffect("DARKCLOUD");
        // Runs at most 300 frames and stops as soon as the count reaches zero; the next assert
        // tells a timeout apart from a strike.
        for (int i = 0; i < 300 && cloud.CloudCount > 0; i++) EngineLoop.RunFrame(Frame);
        Assert.Equal(0, cloud.CloudCount);
        // Two swings leave 180, then 4 for the bolt and 10 for the cloud's strike.
        Assert.Equal(180f - 4f - 10f, dummy.hp);
        Assert.Single(dummy.Debuffs, debuff => debuff.ID == "BURN" && debuff.NetworkAttacker == avatar);
    }

    [Fact]
    public void AGuardMakesTheEnhancedBallistaFireAnExtraBolt()
    {
        // The rapier form's mini ballista add-on enhances it.
        Give("Charm_MiniBallista");
        UnitAvatar.AllUnits.Single(unit => unit.Leader == avatar).SetPosition(dummy.transform.position + new Vector3(-4f, 1f), true);
        GuardTheDummysBlow(33);
        EngineLoop.RunFrames(30, Frame);
        Assert.Equal(196f, dummy.hp);
    }
}
