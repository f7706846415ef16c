using UnityEngine;
using Xunit;

/// <summary>U24: Askard's third chapter on its boss floor the start builds.</summary>
public partial class BossTests
{
    [Fact]
    public void AskardChapter3sDarknessLasersHurtAndItsDramaticDeathGivesTheRewards()
    {
        Unit_Askard_Chapter3 boss = (Unit_Askard_Chapter3)Arena("Askard_Chapter3_Boss").bossObject;
        UnitAI_Askard_Chapter3 ai = (UnitAI_Askard_Chapter3)spawner.bossAI;
        Challenge();
        float laserDamage = 0f;
        avatar.OnDamagedServerside += damage => laserDamage += damage.id == "DarknessLaser" ? damage.damage : 0f;

        // The darkness comes once its timer has run between the other patterns; its lasers rise from the arena's edges at the avatar.
        for (int i = 0; i < 40 && laserDamage == 0f; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(laserDamage > 0f);
        Assert.Equal(Unit_Askard.EAction.Darkness, boss.CurrentAction);

        // Out of the darkness, the blow is struck until it lands (a laser sweep leaves the boss invulnerable).
        avatar.Revive(100);
        for (int i = 0; i < 40 && !ai.IsDramaticDying; i++)
        {
            EngineLoop.RunFrames(30, Frame);
            Hit(boss, 99999);
        }
        Assert.True(ai.IsDramaticDying);
        Assert.Equal(1, boss.hp);
        EngineLoop.RunFrames(300, Frame);
        Assert.True(boss.isRuningDyingAnimation);
        Assert.Equal(Unit_Askard.EAction.None, boss.CurrentAction);
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_Boss_Askard_Chapter3", 0));
        AssertRewardBeside(spawner.transform);
    }
}
