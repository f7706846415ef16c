/*
 * Plays each boss fight through the running engine, from spawning its arena floor to the boss's
 * death and the rewards and save flags that follow. For every test the constructor boots, chooses
 * profile 1 and runs 90 frames. Arena then spawns a floor prefab and stores its BossSpawner in the
 * spawner field, which Challenge and the assertion helpers read, so Arena must run first.
 * Challenge walks the avatar in and waits out the intro, AssertAvatarHurt waits for boss damage,
 * and Hit strikes a target on the avatar's behalf. Time advances in whole frames through
 * EngineLoop, and tests revive the avatar between stages of a fight.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The bosses: the boss arena on Tower1's mini-boss floor the start builds, from the boss's spawn to its death.</summary>
public partial class BossTests : EngineTest
{
    /// <summary>
    /// The local player's avatar, chosen in the constructor and used for every move and hit.
    /// </summary>
    readonly PlayerAvatar avatar;

    /// <summary>
    /// Set by Arena and read by Challenge, AssertClearedWithReward and the tests themselves; null
    /// until Arena has run.
    /// </summary>
    BossSpawner spawner;

    public BossTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
    }

    /// <summary>The boss floor spawned as DungeonManager.FloorAlloc does; its arena's spawner.</summary>
    BossSpawner Arena(string name)
    {
        // Placed at (0, 2000) like the battle floors, with the stage name always Tower1 whatever
        // the floor.
        GameObject go = Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(0, 2000), Quaternion.identity);
        FloorGenerator floor = go.GetComponent<FloorGenerator>();
        floor.Connect(new FloorData { guid = name, name = name, stageName = "Tower1" }, 7, 0, 0);
        NetworkServer.Spawn(go);
        floor.NetworkrequestGeneration = true;
        // Two frames run before the BossSpawner is looked up among the floor's children.
        EngineLoop.RunFrames(2, Frame);
        return spawner = go.GetComponentInChildren<BossSpawner>();
    }

    /// <summary>The avatar walks into the arena and watches the intro to its end.</summary>
    void Challenge()
    {
        // Three units left of the spawner; the 600 frames that follow must cover the intro. Fights
        // whose intro runs longer wait in their own loops instead.
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        EngineLoop.RunFrames(600, Frame);
        Assert.True(spawner.bossAI.enabled);
    }

    /// <summary>Runs up to twenty seconds until the boss's attacks hurt the avatar (they may have hurt it already).</summary>
    void AssertAvatarHurt()
    {
        // Checks once per 60 frames, at most 20 times, and stops as soon as HP is below max; if HP
        // is already down it does not wait at all.
        for (int i = 0; i < 20 && avatar.hp == avatar.MaxHp; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(avatar.hp < avatar.MaxHp);
    }

    /// <summary>The spawner's boss counts as cleared in the save, and its Sephirite lies beside its arena.</summary>
    void AssertClearedWithReward(string bossSocialID)
    {
        // The key is BossCleared_ plus the social id, read with a default of 0; the value must be
        // exactly 1.
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_" + bossSocialID, 0));
        AssertRewardBeside(spawner.transform);
    }

    /// <summary>The boss's Sephirite reward lies within 4 units of its arena.</summary>
    static void AssertRewardBeside(Transform arena)
    {
        // Any Sephirite less than 4 units from the arena in 2D passes, so Sephirites elsewhere do
        // not fail the check.
        Assert.Contains(NetworkServer.spawned.Values.Select(i => i.GetComponent<Sephirite>()).Where(s => s), s => Vector2.Distance(s.transform.position, arena.position) < 4);
    }

    void Hit(CombatBehaviour target, float damage, int staggerLevel = 0)
    {
        // staggerLevel defaults to 0; the Askard and golem fights pass 2 and 1.
        Strike(avatar, target, damage, staggerLevel);
    }

    /// <summary>
    /// Looked for under the HUD root; null when no bar is shown, which the Mole Elite fight checks
    /// after the boss dies.
    /// </summary>
    static UI_BossHPBar HpBar() => UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).GetComponentInChildren<UI_BossHPBar>();

    /// <summary>
    /// Before the challenge the AI is off and a 10-damage hit leaves HP full. Walking in opens the
    /// boss panel within 60 frames, and 600 more frames close it, enable the AI and show the HP
    /// bar. A killing hit then ends with the save flag set, the reward placed and the bar gone.
    /// </summary>
    [Fact]
    public void TheMoleEliteWaitsForItsChallengerThenFightsAndItsDeathGivesTheRewards()
    {
        UnitAvatar boss = Arena("Tower1_MiniBoss").bossObject;
        Assert.IsType<Unit_MoleElite>(boss);
        Assert.False(spawner.bossAI.enabled);
        Hit(boss, 10);
        Assert.Equal(boss.MaxHp, boss.hp);

        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        EngineLoop.RunFrames(60, Frame);
        Assert.True(UIManager.Instance.GetElement<UI_BossPanel>().IsOpened);
        EngineLoop.RunFrames(600, Frame);
        Assert.True(spawner.bossAI.enabled);
        Assert.False(UIManager.Instance.GetElement<UI_BossPanel>().IsOpened);
        Assert.NotNull(HpBar());
        AssertAvatarHurt();

        avatar.Revive(100);
        Hit(boss, 99999);
        // The death checks run 120 frames after the blow.
        EngineLoop.RunFrames(120, Frame);
        Assert.True(boss.IsDead);
        AssertClearedWithReward("Boss_MoleElite");
        Assert.Null(HpBar());
    }

    [Fact]
    public void TheMoleEliteClosesInOnAPlayerStandingJustBeyondItsRangedReachAndFires()
    {
        Unit_MoleElite boss = (Unit_MoleElite)Arena("Tower1_MiniBoss").bossObject;
        UnitAI_MoleElite ai = (UnitAI_MoleElite)spawner.bossAI;
        // The loop below runs frame by frame, up to 1200 frames, until the boss is not attacking,
        // its melee timer is not ready and either its missile timer or its robot bomb timer is
        // ready.
        Challenge();
        // Once a ranged attack is due (and no swing), the player steps back to 5.5 units and stands still.
        for (int i = 0; i < 1200 && (boss.IsAttacking || ai.tryAttackTimer.Check() || !(ai.tryMissileAttackTimer.Check() || ai.tryRobotBombAttackTimer.Check())); i++)
        {
            EngineLoop.RunFrame(Frame);
        }
        // The avatar is moved to 5.5 units from the boss, on the same side it already stood.
        Vector3 away = (avatar.transform.position - boss.transform.position).normalized;
        avatar.Revive(100);
        avatar.ReqSetPosition(boss.transform.position + away * 5.5f, true);
        Vector3 stand = avatar.transform.position;
        // Up to 8 checks of 30 frames: the avatar must not move while it waits, and in the end it
        // must be hurt, with the boss closer than its ranged attack range.
        for (int i = 0; i < 8 && avatar.hp == avatar.MaxHp; i++)
        {
            EngineLoop.RunFrames(30, Frame);
            Assert.Equal(stand, avatar.transform.position);
        }
        Assert.True(Vector2.Distance(boss.transform.position, stand) < ai.tryRangeAttackRange);
        Assert.True(avatar.hp < avatar.MaxHp);
    }

    [Fact]
    public void TheMoleEliteSpeaksUnderItsSocialNameInItsBubbleAndTheLog()
    {
        // The bubble is created on the spawner's boss AI; its name text must read Mole Elite.
        Arena("Tower1_MiniBoss").bossAI.CreateSpeechBubble("BossSpeech_MoleElite_Enter_1");
        Assert.Equal("Mole Elite", UIManager.Instance.GetComponentInChildren<UI_SpeechBubble>().nameText.text);
        // lines[^1] is the newest log line; its Key must pair the boss's name with the spoken line
        // in quotes.
        Assert.Equal("Mole Elite : \"You will not leave this floor.\"", GameLogWriter.Instance.lines[^1].Key);
    }

    /// <summary>
    /// Grassland_Boss1 must hold a Unit_SimpleBoss whose attacks hurt the avatar after the intro,
    /// and one killing hit must end in the clear flag and the reward.
    /// </summary>
    [Fact]
    public void TheSimpleBossShootsItsPatternsAndItsDeathGivesTheRewards()
    {
        UnitAvatar boss = Arena("Grassland_Boss1").bossObject;
        Assert.IsType<Unit_SimpleBoss>(boss);
        Challenge();
        AssertAvatarHurt();

        avatar.Revive(100);
        Hit(boss, 99999);
        EngineLoop.RunFrames(120, Frame);
        Assert.True(boss.IsDead);
        AssertClearedWithReward("Boss_SimpleBoss");
    }

    /// <summary>
    /// A killing hit must first move the guard to true-die phase 1 without death; 240 frames later
    /// it is in phase 2 and dead, and 90 frames after that the clear flag is set.
    /// </summary>
    [Fact]
    public void TheLibraryGuardFightsThenExplodesBeforeItDiesTruly()
    {
        Unit_LibraryGuard boss = (Unit_LibraryGuard)Arena("Library_Boss").bossObject;
        Challenge();
        AssertAvatarHurt();

        // Hidden behind its zigzag volley the boss takes no hit; it is struck down once it stands idle.
        for (int i = 0; i < 40 && (boss.hideTeleport || boss.currentState != Unit_LibraryGuard.EState.Idle); i++)
        {
            EngineLoop.RunFrames(30, Frame);
        }
        // The loop above waits, up to 40 rounds of 30 frames, until the boss is neither hidden by
        // hideTeleport nor in any state but Idle.
        avatar.Revive(100);
        Hit(boss, 99999);
        Assert.Equal(1, boss.trueDiePhase);
        Assert.False(boss.IsDead);
        EngineLoop.RunFrames(240, Frame);
        Assert.Equal(2, boss.trueDiePhase);
        Assert.True(boss.IsDead);
        EngineLoop.RunFrames(90, Frame);
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_Boss_LibraryGuard", 0));
    }

    /// <summary>
    /// The first huge hit must only start the true death (Initialized); a second leaves it at 1 HP.
    /// After 240 frames it is speaking and still alive, and after 900 more frames its phase is
    /// Completed and it is dead.
    /// </summary>
    [Fact]
    public void TheQBossSpeaksItsLastWordsBeforeItDiesTruly()
    {
        Unit_QBoss boss = (Unit_QBoss)Arena("Grassland_Boss2").bossObject;
        Challenge();
        Hit(boss, 99999);
        Assert.False(boss.IsDead);
        Assert.Equal(Unit_QBoss.ETrueDiePhase.Initialized, boss.trueDiePhase);
        Hit(boss, 99999);
        Assert.Equal(1, boss.hp);
        EngineLoop.RunFrames(240, Frame);
        Assert.True(spawner.bossAI.IsSpeaking());
        Assert.False(boss.IsDead);
        EngineLoop.RunFrames(900, Frame);
        Assert.Equal(Unit_QBoss.ETrueDiePhase.Completed, boss.trueDiePhase);
        Assert.True(boss.IsDead);
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_Boss_QBoss", 0));
    }

    /// <summary>
    /// The seed boss does not exist until the avatar stands half a unit below the seed and presses
    /// interact; after 600 frames its AI is on, and its death puts the reward beside the seed.
    /// </summary>
    [Fact]
    public void TheSeedBossComesWhenItsSeedIsTouchedAndItsDeathRevealsTheReward()
    {
        Arena("Grassland_Boss2");
        // The seed spawner is a sibling of the arena's spawner under the same parent.
        SeedBossSpawner seed = spawner.transform.parent.GetComponentInChildren<SeedBossSpawner>();
        Assert.Null(seed.bossObject);
        avatar.ReqSetPosition(seed.transform.position + new Vector3(0, -0.5f), true);
        EngineLoop.RunFrame(Frame);
        // Setting the action to 1 and then 0 makes a press followed by a release of interact.
        PlayerInputController.Instance.interactAction.Set(1f);
        PlayerInputController.Instance.interactAction.Set(0f);
        EngineLoop.RunFrames(600, Frame);
        UnitAvatar boss = seed.bossObject;
        Assert.True(seed.bossAI.enabled);
        AssertAvatarHurt();

        avatar.Revive(100);
        Hit(boss, 99999);
        EngineLoop.RunFrames(120, Frame);
        Assert.True(boss.IsDead);
        AssertRewardBeside(seed.transform);
    }

    /// <summary>
    /// Waits up to 20 seconds for the battle phase, checks that the meeting counter is 1, then
    /// drives the single life loss, the phase change, the glitched patterns and the dramatic death
    /// with its rewards.
    /// </summary>
    [Fact]
    public void AskardInItsGlitchPhaseChangesPhaseOnceThenGlitchesAndFallsAfterItsLastWords()
    {
        Unit_Askard_Chapter2 boss = (Unit_Askard_Chapter2)Arena("Askard_Chapter2_Boss").bossObject;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        for (int i = 0; i < 20 && !boss.isBattlePhase; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(spawner.bossAI.enabled);
        Assert.Equal(1, SaveManager.Current.GetInt("Askard_Chapter2_met_Count", 0));
        AssertAvatarHurt();

        // Its one life: ordinary sword blows (staggering ones, which break none of its patterns) empty
        // its HP, which heals back as the phase rises; then the players move again.
        for (int i = 0; i < 200 && !spawner.bossAI.IsLifeDecreased; i++)
        {
            avatar.Revive(100);
            // Each 20-damage hit carries stagger level 2; up to 200 rounds of 15 frames, reviving
            // each time, until IsLifeDecreased turns on.
            Hit(boss, 20, 2);
            EngineLoop.RunFrames(15, Frame);
        }
        // Avatar input is blocked while the phase changes and must be released once phase 1 begins
        // at full HP.
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        // Waits up to 20 seconds for currentPhase to leave 0; the Askard bar's phase-1 image must
        // then be active.
        for (int i = 0; i < 20 && boss.currentPhase == 0; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.False(boss.IsDead);
        Assert.Equal(1, boss.currentPhase);
        Assert.Equal(boss.MaxHp, boss.hp);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        UI_AskardBossHPBar bar = Assert.IsType<UI_AskardBossHPBar>(HpBar());
        Assert.True(bar.phaseBarImages[1].gameObject.activeSelf);

        // In the new phase its patterns glitch: echoes of it, or the glitch tentacle lobbing shells.
        bool Glitched() => NetworkServer.spawned.Values.Any(i => i.GetComponent<AskardTentacle_Glitch>() || i.GetComponent<AskardGlitchObject_Tentacle>()
            || i.GetComponent<AskardGlitchObject_Laser>() || i.GetComponent<AskardGlitchObject_Stomp>());
        // Any spawned object carrying one of the four glitch components counts; checked every 30
        // frames, up to 120 times.
        for (int i = 0; i < 120 && !Glitched(); i++)
        {
            EngineLoop.RunFrames(30, Frame);
        }
        Assert.True(Glitched());
        avatar.Revive(100);
        AssertAvatarHurt();

        // Out of its darkness it takes the last blow and speaks its last words.
        avatar.Revive(100);
        // The blow is struck every 15 frames, at most 40 times, until the dramatic death begins.
        for (int i = 0; i < 40 && !spawner.bossAI.IsDramaticDying; i++)
        {
            Hit(boss, 99999);
            EngineLoop.RunFrames(15, Frame);
        }
        Assert.True(spawner.bossAI.IsDramaticDying);
        EngineLoop.RunFrames(300, Frame);
        Assert.True(spawner.bossAI.IsSpeaking());
        // During the speech the clear flag is still 0; it must be set only after the following 600
        // frames.
        Assert.Equal(0, SaveManager.Current.GetInt("BossCleared_Boss_Askard_Chapter2", 0));
        // Its dramatic death ends with it spent, not killed: the way opens and the rewards come out.
        EngineLoop.RunFrames(600, Frame);
        Assert.False(boss.IsDead);
        AssertClearedWithReward("Boss_Askard_Chapter2");
    }

    /// <summary>
    /// Waits until the battle phase is on, no action is running and the boss stands still, then
    /// turns the AI off and starts the glitch tentacle by hand at the avatar.
    /// </summary>
    [Fact]
    public void AskardsGlitchTentacleLobsItsShellsTakesNoHitWhileHiddenAndSinksOnceBroken()
    {
        Unit_Askard_Chapter2 boss = (Unit_Askard_Chapter2)Arena("Askard_Chapter2_Boss").bossObject;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        for (int i = 0; i < 40 && (!boss.isBattlePhase || boss.CurrentAction != Unit_Askard.EAction.None || boss.IsMoving); i++)
        {
            EngineLoop.RunFrames(30, Frame);
        }
        spawner.bossAI.enabled = false;
        boss.StartTentacle_Glitch(avatar.transform, spawner.transform.position);
        EngineLoop.RunFrames(180, Frame);
        AskardTentacle_Glitch tentacle = NetworkServer.spawned.Values.Select(i => i.GetComponent<AskardTentacle_Glitch>()).Single(t => t);
        Assert.True(boss.HasGlitchTentacle);
        avatar.Revive(100);
        AssertAvatarHurt();

        DamageInstance Blow(float damage) => DamageInstance.GetDamage(avatar, "Test", tentacle.transform.position, avatar.GetHostileFactionLayers(), damage, EDamageType.Normal, EDamageFromType.DirectAttack);
        tentacle.Hide();
        // While the tentacle is hidden, even a blow equal to its full maxHp is refused with
        // Fail_Absolute; shown again, the same blow succeeds and the tentacle must be gone within
        // 60 frames, clearing the boss's flag.
        Assert.Equal(EApplyDamageResult.Fail_Absolute, tentacle.ApplyDamage(Blow(tentacle.maxHp)));
        tentacle.Show();
        EngineLoop.RunFrames(60, Frame);
        Assert.Equal(EApplyDamageResult.Success, tentacle.ApplyDamage(Blow(tentacle.maxHp)));
        EngineLoop.RunFrames(60, Frame);
        // == null is true for a destroyed Unity object.
        Assert.True(tentacle == null);
        Assert.False(boss.HasGlitchTentacle);
    }

    /// <summary>
    /// Darkness must lower canBeTarget and make the boss invulnerable; CancelCurrentAction must
    /// restore the exact saved value and end both the invulnerability and the animation.
    /// </summary>
    [Fact]
    public void AskardCancelledInItsDarknessComesOutOfItTargetableAndVulnerable()
    {
        Unit_Askard_Chapter2 boss = (Unit_Askard_Chapter2)Arena("Askard_Chapter2_Boss").bossObject;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        for (int i = 0; i < 40 && (!boss.isBattlePhase || boss.CurrentAction != Unit_Askard.EAction.None || boss.IsMoving); i++)
        {
            EngineLoop.RunFrames(30, Frame);
        }
        spawner.bossAI.enabled = false;
        // The sbyte value is saved before the darkness so it can be compared exactly afterwards.
        sbyte targetable = boss.canBeTarget;
        boss.StartDarkness(avatar.transform);
        Run(1.5f);
        Assert.True(boss.isRuningDarknessAnimation);
        Assert.True(boss.IsInvulnerable);
        Assert.True(boss.canBeTarget < targetable);

        boss.CancelCurrentAction();
        Assert.Equal(targetable, boss.canBeTarget);
        Assert.False(boss.IsInvulnerable);
        Assert.False(boss.isRuningDarknessAnimation);
    }

    [Fact]
    public void TheLizardDemonAppearsFightsAndShattersIntoItsRewards()
    {
        Unit_LizardDemon boss = (Unit_LizardDemon)Arena("LizardDemon_Boss").bossObject;
        Challenge();
        Assert.True(boss.IsAppeared);
        AssertAvatarHurt();

        // The hit is repeated every 15 frames, up to 20 times, until trueDiePhase leaves 0; phase
        // 1 is not yet death, and 240 frames later phase 2 is.
        avatar.Revive(100);
        // Hidden in its dash, it takes no hit: the blow is struck until it lands.
        for (int i = 0; i < 20 && boss.trueDiePhase == 0; i++)
        {
            Hit(boss, 99999);
            EngineLoop.RunFrames(15, Frame);
        }
        Assert.Equal(1, boss.trueDiePhase);
        Assert.False(boss.IsDead);
        EngineLoop.RunFrames(240, Frame);
        Assert.Equal(2, boss.trueDiePhase);
        Assert.True(boss.IsDead);
        AssertClearedWithReward("Boss_LizardDemon");
    }

    /// <summary>
    /// The golem counts as dead before the challenge and alive after it; attacks then hurt the
    /// avatar.
    /// </summary>
    [Fact]
    public void TheArmadilloGolemWakesAttacksWithItsHandsLosesItsLivesAndBreaksDownIntoItsRewards()
    {
        Unit_ArmadilloGolem boss = (Unit_ArmadilloGolem)Arena("ArmadilloGolem_Boss").bossObject;
        Assert.True(boss.IsDead);
        Challenge();
        Assert.False(boss.IsDead);
        AssertAvatarHurt();

        // A hit on a hand strikes the golem: emptied, its HP fills again for a life, and it says an error.
        avatar.Revive(100);
        Unit_ArmadilloGolem_Hand hand = NetworkServer.spawned.Values.Select(i => i.GetComponent<Unit_ArmadilloGolem_Hand>()).First(h => h);
        // The golem's entry in protectionOfRationalTable is set to 4 before the first hit on the
        // hand.
        DungeonManager.Instance.protectionOfRationalTable[boss] = 4;
        // Trace: a killing hit on the hand empties the golem's current life, so HP refills to max
        // and curLife becomes 1; the next hit on the golem takes curLife to 0 and the one after
        // that kills it.
        Hit(hand, 99999);
        Assert.Equal(boss.MaxHp, boss.hp);
        Assert.Equal(1, boss.curLife);
        EngineLoop.RunFrames(90, Frame);
        // After 90 frames the error line must appear both in a non-pooled speech bubble and as the
        // newest log line.
        Assert.Contains(UIManager.Instance.GetComponentsInChildren<UI_SpeechBubble_NonPool>(), b => b.contextText.text == Loc._("BossSpeech_ArmadilloGolem_Error_0"));
        Assert.Equal("Armadillo Golem : \"ERROR: CORE TEMPERATURE CRITICAL\"", GameLogWriter.Instance.lines[^1].Key);
        Hit(boss, 99999);
        Assert.Equal(0, boss.curLife);
        Hit(boss, 99999);
        Assert.True(boss.IsDead);
        // Death comes first; the dramatic destruction flag turns on only after 300 frames, with
        // the hand dead by then.
        Assert.False(boss.isDestroy_DramaticDying);
        EngineLoop.RunFrames(300, Frame);
        Assert.True(boss.isDestroy_DramaticDying);
        Assert.True(hand.IsDead);
        AssertClearedWithReward("Boss_ArmadilloGolem");
    }

    [Fact]
    public void TheArmadilloGolemKeepsAttackingUnderStaggeringHits()
    {
        Unit_ArmadilloGolem boss = (Unit_ArmadilloGolem)Arena("ArmadilloGolem_Boss").bossObject;
        Challenge();
        // Every 20 frames a 1-damage hit with stagger level 1, up to 60 times; the golem must
        // still manage to hurt the avatar.
        avatar.SetHp(avatar.MaxHp);
        // A crossbow's bolts, three a second, each staggering.
        for (int i = 0; i < 60 && avatar.hp == avatar.MaxHp; i++)
        {
            EngineLoop.RunFrames(20, Frame);
            Hit(boss, 1, 1);
        }
        Assert.True(avatar.hp < avatar.MaxHp);
    }

    /// <summary>
    /// The totem is initialized with the golem, the value 10 and a callback that stores the broken
    /// prop. Each PatternCount raises its idle level: two calls give IDLE_2 and then IDLE_3 with no
    /// shots. The third makes it refuse damage with Fail_Absolute; 40 frames later it must have
    /// fired bulletCount × bulletFireCount bullets, reported itself broken, and be gone 20 frames
    /// after that.
    /// </summary>
    [Fact]
    public void AGolemTotemLevelsUpWithTheGolemsPatternsThenFiresItsRingsAndBreaksItself()
    {
        Unit_ArmadilloGolem boss = (Unit_ArmadilloGolem)Arena("ArmadilloGolem_Boss").bossObject;
        GolemTotem totem = Object.Instantiate(boss.totemPrefab, boss.transform.position + new Vector3(0, -6), Quaternion.identity);
        NetworkServer.Spawn(totem.gameObject);
        BreakableProp broken = null;
        totem.Initialize(boss, 10, prop => broken = prop);
        EngineLoop.RunFrames(2, Frame);
        Vector2 at = totem.transform.position;
        // Counts only bullets owned by the golem that started at the totem's recorded position.
        int Shots() => NetworkServer.spawned.Values.Select(i => i.GetComponent<Bullet>()).Count(b => b && b.owner == boss && b.startPosition == at);

        totem.PatternCount();
        EngineLoop.RunFrames(20, Frame);
        Assert.Equal("IDLE_2", totem.TopdownActor.animator.CurrentStateName);
        totem.PatternCount();
        EngineLoop.RunFrames(20, Frame);
        Assert.Equal("IDLE_3", totem.TopdownActor.animator.CurrentStateName);
        Assert.Equal(0, Shots());

        totem.PatternCount();
        EngineLoop.RunFrames(30, Frame);
        Assert.Equal(EApplyDamageResult.Fail_Absolute, totem.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", at, avatar.GetHostileFactionLayers(), 5, EDamageType.Normal, EDamageFromType.DirectAttack)));
        Assert.Equal(0, Shots());
        EngineLoop.RunFrames(40, Frame);
        Assert.Equal(totem.bulletCount * totem.bulletFireCount, Shots());
        Assert.Same(totem, broken);
        EngineLoop.RunFrames(20, Frame);
        Assert.True(totem == null);
    }

    /// <summary>
    /// The king starts stealthed, and its intro runs 900 frames.
    /// </summary>
    [Fact]
    public void ThePantherRogueKingComesOutOfStealthFightsAndDiesTrulyAfterItsLastWords()
    {
        Unit_PantherRogueKing boss = (Unit_PantherRogueKing)Arena("Grassland_Boss3").bossObject;
        Assert.True(boss.isStealthed);
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        EngineLoop.RunFrames(900, Frame);
        Assert.True(spawner.bossAI.enabled);
        AssertAvatarHurt();

        avatar.Revive(100);
        UnitAI_PantherRogueKing ai = (UnitAI_PantherRogueKing)spawner.bossAI;
        // CancelAction must end the stealth; a huge hit then starts a true death that completes
        // within 600 frames and sets the clear flag.
        ai.CancelAction();
        Assert.False(boss.isStealthed);
        Hit(boss, 99999);
        Assert.False(boss.IsDead);
        // trueDiePhase is compared with Unit_QBoss's enum values cast to int.
        Assert.Equal((int)Unit_QBoss.ETrueDiePhase.Initialized, boss.trueDiePhase);
        EngineLoop.RunFrames(600, Frame);
        Assert.Equal((int)Unit_QBoss.ETrueDiePhase.Completed, boss.trueDiePhase);
        Assert.True(boss.IsDead);
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_Boss_PantherRogueKing", 0));
    }

    /// <summary>
    /// The demon has three roots, and each opens its eye after the intro.
    /// </summary>
    [Fact]
    public void TheRootDemonsRootsOpenTheirEyesAttackAndDieTogetherTheBarFollowingThem()
    {
        Unit_RootDemon boss = (Unit_RootDemon)Arena("Grassland_Boss4").bossObject;
        Assert.Equal(3, boss.roots.Count);
        Challenge();
        Assert.All(boss.roots, r => Assert.True(r.IsEyeOpened));
        UI_RootDemonBossHPBar bar = Assert.IsType<UI_RootDemonBossHPBar>(HpBar());
        Hit(boss.roots[0], boss.roots[0].MaxHp / 2);
        EngineLoop.RunFrames(2, Frame);
        Assert.True(boss.roots[0].hp < boss.roots[0].MaxHp);
        // The bar fill is hp / MaxHp; for example, half of 100 taken leaves 0.5, while the second
        // root's bar stays at 1.
        Assert.Equal(boss.roots[0].hp / boss.roots[0].MaxHp, bar.rootBarImages[0].fillAmount);
        Assert.Equal(1f, bar.rootBarImages[1].fillAmount);
        AssertAvatarHurt();

        avatar.Revive(100);
        // Each killing hit must destroy its root without killing it or the boss; only after all
        // three are destroyed and 300 frames pass must the boss and every root be dead, with the
        // clear flag set.
        foreach (Unit_RootDemonPart root in boss.roots)
        {
            Assert.False(boss.IsDead);
            Hit(root, 99999);
            Assert.True(root.isDestroyed);
            Assert.False(root.IsDead);
        }
        EngineLoop.RunFrames(300, Frame);
        Assert.True(boss.IsDead);
        Assert.All(boss.roots, r => Assert.True(r.IsDead));
        Assert.Equal(1, SaveManager.Current.GetInt("BossCleared_Boss_RootDemon", 0));
    }

    /// <summary>
    /// One killing hit must throw exactly one Sapphire die at the avatar.
    /// </summary>
    [Fact]
    public void ABossDeathThrowsEachPlayerItsSapphiresWhichLandInItsCount()
    {
        UnitAvatar boss = Arena("Grassland_Boss1").bossObject;
        int before = avatar.localDataStorage.GetSapphire();
        Challenge();
        avatar.Revive(100);
        Hit(boss, 99999);
        EngineLoop.RunFrames(60, Frame);
        Dice sapphire = NetworkServer.spawned.Values.Select(i => i.GetComponent<Dice>()).Single(d => d && d.name.StartsWith("Sapphire"));
        Assert.Same(avatar, sapphire.target);
        // The count already includes the reward 60 frames after the kill; for example, 10 before
        // with an amount of 3 expects 13.
        Assert.Equal(before + spawner.sapphireRewardAmount, avatar.localDataStorage.GetSapphire());

        // it flies into the avatar's hands and is gone, giving no die
        EngineLoop.RunFrames(240, Frame);
        // The destroyed die converts to false, and it must leave no reroll die behind.
        Assert.False(sapphire);
        Assert.Equal(0, avatar.rerollDice);
    }

    /// <summary>
    /// The east gate is open before the fight, and every GoatGate is closed 60 frames after the
    /// avatar walks in.
    /// </summary>
    [Fact]
    public void TheArenasGatesCloseWhenTheFightStartsAndTheBossDeathOpensTheWayOn()
    {
        UnitAvatar boss = Arena("Tower1_MiniBoss").bossObject;
        GoatGate east = spawner.transform.Find("GateEast").GetComponent<GoatGate>();
        Assert.True(east.IsOpened);
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        EngineLoop.RunFrames(60, Frame);
        Assert.All(spawner.GetComponentsInChildren<GoatGate>(), gate => Assert.False(gate.IsOpened));

        // the closed gate stops a walk east even without the arena's hold on its challenger
        EngineLoop.RunFrames(600, Frame);
        avatar.TopdownRigidbody.ResetPreventPosition(1);
        avatar.transform.position = east.transform.position + new Vector3(-2, 0);
        // Starting 2 units west of the gate, a 4-unit move east would end 2 units past it; the
        // closed gate must keep the avatar west of it.
        avatar.TopdownRigidbody.RequestMove(new Vector2(4, 0));
        Assert.True(avatar.transform.position.x < east.transform.position.x);

        Hit(boss, 99999);
        EngineLoop.RunFrames(120, Frame);
        Assert.True(boss.IsDead);
        Assert.All(spawner.GetComponentsInChildren<GoatGate>(), gate => Assert.True(gate.IsOpened));
        avatar.TopdownRigidbody.RequestMove(new Vector2(4, 0));
        // After the boss dies, the same move from wherever the avatar stopped must carry it more
        // than 1 unit past the gate.
        Assert.True(avatar.transform.position.x > east.transform.position.x + 1);
    }

    [Fact]
    public void AClearedBossDeathWatchedToItsEndGivesItsRewardsOnceThoughALaterIntroIsSkipped()
    {
        // The player has cleared the QBoss before, so its death could be skipped; it is watched to its end.
        SaveManager.Current.SetInt("BossCleared_Boss_QBoss", 1);
        // The watched death must leave exactly one Sephirite within 4 units, and skipping the seed
        // boss's intro afterwards must not add another.
        UnitAvatar boss = Arena("Grassland_Boss2").bossObject;
        Challenge();
        avatar.Revive(100);
        Hit(boss, 99999);
        EngineLoop.RunFrames(900, Frame);
        Assert.True(boss.IsDead);
        int Rewards() => NetworkServer.spawned.Values.Count(i => i.GetComponent<Sephirite>() && Vector2.Distance(i.transform.position, spawner.transform.position) < 4);
        Assert.Equal(1, Rewards());

        // Then the seed's boss comes and the player votes to skip its intro.
        SeedBossSpawner seed = spawner.transform.parent.GetComponentInChildren<SeedBossSpawner>();
        InteractAt(avatar, seed.transform.position + new Vector3(0, -0.5f));
        EngineLoop.RunFrames(60, Frame);
        PressInteract();
        EngineLoop.RunFrames(2, Frame);
        Assert.True(seed.bossAI.enabled);
        Assert.Equal(1, Rewards());
    }

    [Fact]
    public void TheSeedBossIntroEndsOnceEveryPlayerVotesToSkipIt()
    {
        Arena("Grassland_Boss2");
        SeedBossSpawner seed = spawner.transform.parent.GetComponentInChildren<SeedBossSpawner>();
        avatar.ReqSetPosition(seed.transform.position + new Vector3(0, -0.5f), true);
        EngineLoop.RunFrame(Frame);
        // SpawnBoss is called directly with the avatar rather than by interacting; 60 frames in,
        // the intro is still running and the AI is off.
        seed.SpawnBoss(avatar.gameObject);
        EngineLoop.RunFrames(60, Frame);
        Assert.False(seed.bossAI.enabled);

        // The one player presses interact under the skip guide: its vote is every player's.
        PressInteract();
        EngineLoop.RunFrames(2, Frame);
        // With one player, a single press must end the intro, close the boss panel and show the HP
        // bar.
        Assert.True(seed.bossAI.enabled);
        Assert.False(UIManager.Instance.GetElement<UI_BossPanel>().IsOpened);
        Assert.NotNull(HpBar());
    }

    [Fact]
    public void AskardSpeaksFightsChangesPhaseOnItsLostLifeAndItsDeathBreaksTheBarrierAndGivesTheRewards()
    {
        Unit_Askard boss = (Unit_Askard)Arena("Askard_Chapter1_Boss").bossObject;
        UnitAI_Askard ai = (UnitAI_Askard)spawner.bossAI;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        // Waits up to 20 seconds for the AI to turn on.
        for (int i = 0; i < 20 && !ai.enabled; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(boss.isBattlePhase);
        AssertAvatarHurt();

        // Half its HP gone, it speaks over its fight in a bubble of its own.
        Hit(boss, boss.MaxHp * 0.6f);
        // 0.6 of max HP passes the half mark; for example, 1000 max leaves 400. The bubble is
        // looked for under the World UI root.
        Assert.NotNull(UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).GetComponentInChildren<UI_SpeechBubble_NonPool>());
        // Its one life lost, it holds at 1 HP through its speeches, then fights on in the next phase at full HP.
        avatar.Revive(100);
        // The killing hit must set IsLifeDecreased and hold HP at exactly 1; the loop then waits
        // up to 30 seconds for it to clear.
        Hit(boss, 99999);
        Assert.True(ai.IsLifeDecreased);
        Assert.Equal(1, boss.hp);
        for (int i = 0; i < 30 && ai.IsLifeDecreased; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.Equal(1, boss.currentPhase);
        Assert.Equal(boss.MaxHp, boss.hp);

        avatar.Revive(100);
        Hit(boss, 99999);
        Assert.True(ai.IsDramaticDying);
        // The barrier must exist once the dramatic death starts; Single fails on zero barriers or
        // on several.
        AskardRootRoomBarrier barrier = NetworkServer.spawned.Values.Select(i => i.GetComponent<AskardRootRoomBarrier>()).Single(b => b);
        for (int i = 0; i < 30 && !barrier.isShown; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(barrier.isShown);
        // Waits up to 30 seconds for the clear flag; by then the barrier must be destroyed.
        for (int i = 0; i < 30 && SaveManager.Current.GetInt("BossCleared_Boss_Askard_Chapter1", 0) == 0; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.True(barrier == null);
        AssertClearedWithReward("Boss_Askard_Chapter1");
    }

    /// <summary>
    /// After an unskipped phase change, a skip pressed 30 frames into the dramatic death must leave
    /// phase 1, 1 HP and the boss panel open.
    /// </summary>
    [Fact]
    public void AVoteToSkipAskardsDeathAfterItsPhaseChangePlayedOutLeavesItsPhaseAndHpAlone()
    {
        Unit_Askard boss = (Unit_Askard)Arena("Askard_Chapter1_Boss").bossObject;
        UnitAI_Askard ai = (UnitAI_Askard)spawner.bossAI;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        for (int i = 0; i < 20 && !ai.enabled; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        // Its phase change is watched to its end, unskipped.
        Hit(boss, 99999);
        for (int i = 0; i < 30 && ai.IsLifeDecreased; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.Equal(1, boss.currentPhase);

        // In its dramatic death the player presses interact under the skip guide.
        avatar.Revive(100);
        Hit(boss, 99999);
        Assert.True(ai.IsDramaticDying);
        EngineLoop.RunFrames(30, Frame);
        PressInteract();
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(1, boss.currentPhase);
        Assert.Equal(1, boss.hp);
        Assert.True(UIManager.Instance.GetElement<UI_BossPanel>().IsOpened);
    }

    [Fact]
    public void AskardKeepsItsTargetAcrossItsWholeArena()
    {
        Arena("Askard_Chapter1_Boss");
        UnitAI_Askard ai = (UnitAI_Askard)spawner.bossAI;
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        for (int i = 0; i < 20 && !ai.enabled; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        // In the arena's far corner, 20 units from its farthest teleport point.
        for (int i = 0; i < 40; i++)
        {
            avatar.Revive(100);
            avatar.ReqSetPosition(spawner.transform.position + new Vector3(-10, 5.5f), true);
            EngineLoop.RunFrames(30, Frame);
            // Revived and moved to (-10, 5.5) from the spawner 40 times, each followed by 30
            // frames; the AI's target must be the avatar every time.
            Assert.Equal(avatar, ai.CurrentTarget);
        }
    }

    /// <summary>
    /// The tentacle is placed 1 unit right of the avatar and owned by the boss's AI, with
    /// SetDamage(5, 3). Up close, the first hit within 5 seconds must be 5; from 4 units away, 3.5
    /// seconds must bring exactly one hit of 3, and its own attacks leave its HP full. A 999 hit
    /// from the avatar then breaks it, and it must be gone 2 seconds later.
    /// </summary>
    [Fact]
    public void AskardsLastingTentacleStrikesNearShootsFartherAndBreaksOnlyUnderThePlayersBlows()
    {
        Unit_Askard boss = (Unit_Askard)Arena("Askard_Chapter1_Boss").bossObject;
        AskardTentacle tentacle = Object.Instantiate(boss.tentaclePrefab, avatar.transform.position + new Vector3(1, 0), Quaternion.identity);
        NetworkServer.Spawn(tentacle.gameObject);
        tentacle.ownerAI = spawner.bossAI;
        tentacle.SetDamage(5, 3);
        System.Collections.Generic.List<float> hits = new System.Collections.Generic.List<float>();
        // Records every damage amount the avatar takes, in order.
        avatar.OnDamagedServerside += d => hits.Add(d.damage);
        for (int i = 0; i < 5 && hits.Count == 0; i++)
        {
            Run(1f);
        }
        Assert.Equal(5f, hits[0]);
        avatar.ReqSetPosition(tentacle.transform.position + new Vector3(-4, 0), true);
        hits.Clear();
        Run(3.5f);
        // The list must be exactly one hit of 3; a second hit or a 5 fails it.
        Assert.Equal(new[] { 3f }, hits);
        Assert.Equal(tentacle.maxHp, tentacle.hp);

        Hit(tentacle, 999);
        Assert.True(tentacle.IsBroken);
        Run(2f);
        Assert.True(tentacle == null);
    }
}
