/*
 * Runs a boss fight on the server in four parts: an intro of speech bubbles, attack patterns drawn
 * from a shuffled bag while the boss stands idle, a scripted phase change when a life is lost, and
 * a staged death sequence. Server coroutines pace each part with fixed waits and by polling
 * IsSpeaking. Screen flashes, camera shakes, camera targets and glitches go to every client
 * through ClientRpc methods. ActivateDramaticDie reads the arena environment and fills the
 * teleport points, center point and barrier, which later pattern and death code reads, and it
 * hands laser, tentacle and darkness points to the Unit_Askard component that performs each
 * attack. Each Skip method stops its coroutine and applies that sequence's final steps directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using RoboRyanTron.SearchableEnum;
using FMODUnity;
using TMPro;
using Febucci.UI;

public class UnitAI_Askard : UnitAI_BossBasic
{
    [Header("Askard")]
    public LocalizedString enterSpeech_0 = new LocalizedString("BossSpeech_Askard_Enter_0");
    public LocalizedString enterSpeech_1 = new LocalizedString("BossSpeech_Askard_Enter_1");

    public LocalizedString changePhasepeech_0 = new LocalizedString("BossSpeech_Askard_Phase2_0");
    public LocalizedString changePhasepeech_1 = new LocalizedString("BossSpeech_Askard_Phase2_1");
    public LocalizedString changePhasepeech_2 = new LocalizedString("BossSpeech_Askard_Phase2_2");

    public LocalizedString deadlySpeech_1 = new LocalizedString("BossSpeech_Askard_Die_0");
    public LocalizedString deadlySpeech_2 = new LocalizedString("BossSpeech_Askard_Die_1");
    public LocalizedString halfHpSpeech = new LocalizedString("BossSpeech_Askard_halfHp_0");

    /// <summary>
    /// Gap between pattern picks; a new pattern is drawn only on a frame where its Update returns
    /// true while the boss is idle.
    /// </summary>
    public Timer tentaclePatternDelay = new Timer(2f);

    public override int Life => 1;
    public UI_SpeechBubble_NonPool speechBubblePrefab;

    private Unit_Askard askard;

    /// <summary>
    /// Arena teleport destinations, filled by ActivateDramaticDie; savedPrevMovePoint is the last
    /// point moved to, so a random move can avoid repeating it.
    /// </summary>
    List<Transform> teleportPoints;
    Transform savedPrevMovePoint;
    Transform centerPoint;

    int patternCounter = 0;

    /// <summary>
    /// Bag of pattern ids, consumed from the front and refilled only when empty, so every entry in
    /// a bag is used once before the next refill.
    /// </summary>
    List<int> patterns = new List<int>();

    Transform caveDoorTransform;
    AskardRootRoomBarrier barrier;

    /// <summary>
    /// Holds the picked pattern id only while it is dispatched, and is -1 otherwise.
    /// </summary>
    int actionCommand = -1;

    /// <summary>
    /// One-shot flag, so the half-HP line is considered at most once per fight.
    /// </summary>
    bool halfHpSpeechChance = true;

    private Coroutine dramaticDieCoroutine;
    private Coroutine currentChangePhaseCoroutine = null;

    protected override void Awake()
    {
        base.Awake();

        askard = GetComponent<Unit_Askard>();
    }

    /// <summary>
    /// Removes the hidden camera target made by RpcCreateCaveDoorTransform, if it exists on this
    /// instance.
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();

        if (caveDoorTransform != null)
            Destroy(caveDoorTransform.gameObject);
    }

    /// <summary>
    /// Setting the battle flag here opens the pattern loop in OnAIUpdate_FoundEnemy without playing
    /// the intro.
    /// </summary>
    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);

        askard.NetworkisBattlePhase = true;
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        // Timeline: 2 s pause, first line, battle begins, 2 s pause, second line, 1 s pause, then
        // the battle flag is set. Each 0.33 s wait comes after the bubble is created and before
        // IsSpeaking is polled.
        yield return new WaitForSeconds(2f);

        Avatar.Aim(challenger.transform.position);
        Vector2 direction = (challenger.transform.position - transform.position);

        CreateSpeechBubble(enterSpeech_0.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking())
            yield return null;

        askard.BeginBattlePhase();

        yield return new WaitForSeconds(2f);

        CreateSpeechBubble(enterSpeech_1.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking())
            yield return null;

        yield return new WaitForSeconds(1f);

        // Patterns start only from here, because OnAIUpdate_FoundEnemy returns early while
        // isBattlePhase is false.
        askard.NetworkisBattlePhase = true;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // No patterns during the intro or while a phase change has IsLifeDecreased set.
        if (!askard.isBattlePhase || IsLifeDecreased)
            return;

        // A pattern starts only when the boss is neither moving nor running an action, so attacks
        // never overlap.
        if (!askard.IsMoving && askard.CurrentAction == Unit_Askard.EAction.None)
        {
            if (tentaclePatternDelay.Update(Time.deltaTime))
            {
                // Refill example: in phase 0 the bag holds 0,0,1,1, then 2 or 3 chosen by coin
                // flip, then 4, for six entries. From phase 1 on, 5 and 6 are added for eight
                // entries. Shuffle then randomizes the order.
                if (patterns.Count == 0)
                {
                    patterns.Add(0); //패턴1
                    patterns.Add(0); //패턴1
                    patterns.Add(1); //패턴2
                    patterns.Add(1); //패턴2
                    if (UnityEngine.Random.Range(0, 2) == 0)
                        patterns.Add(2);
                    else
                        patterns.Add(3); //패턴4

                    patterns.Add(4); //패턴5

                    if (askard.currentPhase >= 1)
                    {
                        patterns.Add(5);
                        patterns.Add(6);
                    }

                    patterns.Shuffle();
                }

                actionCommand = patterns[0];
                patterns.RemoveAt(0);
                switch (actionCommand)
                {
                    case 0:
                        askard.StartTentacle_Point(CurrentTarget.transform);
                        break;
                    // The line tentacle runs in the move's end callback, so it starts only after
                    // the boss reaches the teleport point farthest from the target.
                    case 1:
                        StartFastMove_Faraway(CurrentTarget.transform.position, () =>
                        {
                            askard.StartTentacle_Line(CurrentTarget.transform);
                        });
                        break;
                    case 2:
                        askard.StartTentacle_Fill(CurrentTarget.transform);
                        break;
                    case 3:
                        askard.StartTentacle_Wave(CurrentTarget.transform);
                        break;
                    case 4:
                        askard.StartHomingBullet(CurrentTarget.transform);
                        break;
                    case 5:
                        askard.StartLaser(CurrentTarget.transform);
                        break;
                    case 6:
                        // The stomp gets the arena center, so centerPoint must already be set by
                        // ActivateDramaticDie.
                        askard.StartStomp(CurrentTarget.transform, centerPoint.position);
                        break;
                    case 7:
                        askard.StartDarkness(CurrentTarget.transform, false);
                        break;
                }

                actionCommand = -1;

                patternCounter++;
            }

            return;
        }
    }

    /// <summary>
    /// Draws from [0, max) until the result differs from previusIndex. For example, max 3 with
    /// previous 1 yields 0 or 2, and a previous of -1 accepts the first draw.
    /// </summary>
    private int GetPatternIndex(int max,  int previusIndex)
    {
        int result = -1;
        do
        {
            result = UnityEngine.Random.Range(0, max);
        }
        while (result == previusIndex);
        return result;
    }

    protected override void CheckDeadlyDamage(DamageInstance damage)
    {
        // The flag is cleared even when HP has already reached 0, so a killing blow past half HP
        // drops the line for good instead of showing it.
        if(Avatar.HpRatio <= 0.5f && halfHpSpeechChance)
        {
            halfHpSpeechChance = false;
            if(Avatar.hp > 0)
            {
                CreateInstantSpeechBubble(halfHpSpeech.key, false);
            }
            
        }
        // The death check runs after the speech check, so on a fatal hit the dead animation and
        // flash follow.
        base.CheckDeadlyDamage(damage);

        if (IsDramaticDying)
        {
            // When the base check marks a dramatic death, the server starts the dead animation and
            // tells clients to flash the screen.
            askard.StartDead();
            RpcCreateDieEffect();
        }
    }

    /// <summary>
    /// A faint white flash on each client, followed by a half-second wait set on the same flash
    /// element.
    /// </summary>
    [ClientRpc]
    private void RpcCreateDieEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, .2f), 2, EFlashScreenTImeType.SCALED);
        UIManager.Instance.GetElement<UI_FlashScreen>().SetWaitTime(0.5f);
    }

    protected override void OnLifeDecreased(int currentLife)
    {
        base.OnLifeDecreased(currentLife);

        // Losing a life always leads into the phase-two sequence.
        BeginPhaseChange();
    }

    protected override void BeginPhaseChange()
    {
        base.BeginPhaseChange();

        // The handle is kept so SkipPhaseChange can stop the sequence partway.
        currentChangePhaseCoroutine = StartCoroutine(ChangePhase2Coroutine());
    }

    /// <summary>
    /// Jumps to the end state of ChangePhase2Coroutine: full heal, phase up, observer free,
    /// targetable again and patterns resumed. It ends the phase change here, so the stopped
    /// coroutine never reaches its own EndPhaseChange.
    /// </summary>
    public override void SkipPhaseChange()
    {
        base.SkipPhaseChange();

        if (currentChangePhaseCoroutine != null)
            StopCoroutine(currentChangePhaseCoroutine);

        currentChangePhaseCoroutine = null;

        // Heals by a large fixed amount here, where the coroutine uses a percentage heal.
        Avatar.Heal(9999, false);
        askard.PhaseUp();
        DestroyCurrentSpeechBubble();
        Avatar.StopLifeInvincible();
        RpcObserverSetMove(true);

        // Undoes the canBeTarget decrement that ran as soon as the coroutine started, keeping the
        // counter balanced.
        Avatar.canBeTarget++;
        IsLifeDecreased = false;

        EndPhaseChange();
    }

    /// <summary>
    /// Timeline: untargetable at once, 1.5 s, flash and full heal with impact attack and observer
    /// frozen, 1.5 s, three speech lines each waited out, 1 s, then phase up and release. The --
    /// and ++ on canBeTarget must stay paired.
    /// </summary>
    IEnumerator ChangePhase2Coroutine()
    {
        IsLifeDecreased = true;

        Avatar.canBeTarget--;

        yield return new WaitForSeconds(1.5f);

        RpcPhase2ScreenEffect();

        Avatar.HealPercent(100, true);

        askard.CreateImpactAttack();
        RpcObserverSetMove(false);

        // Faces the body toward the observer on x. For example, an observer to the left gives a
        // negative dir.x and Direction -1.
        Vector3 dir = GameCamera.Instance.Observer.transform.position - transform.position;
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);

        yield return new WaitForSeconds(1.5f);
        CreateSpeechBubble(changePhasepeech_0.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking()) yield return null;

        yield return new WaitForSeconds(0.1f);
        CreateSpeechBubble(changePhasepeech_1.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking()) yield return null;

        yield return new WaitForSeconds(0.1f);
        CreateSpeechBubble(changePhasepeech_2.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking()) yield return null;

        yield return new WaitForSeconds(1f);

        askard.PhaseUp();

        Avatar.StopLifeInvincible();
        RpcObserverSetMove(true);

        Avatar.canBeTarget++;
        IsLifeDecreased = false;

        EndPhaseChange();
    }

    /// <summary>
    /// Same opening as phase two, then the camera is locked one unit above the boss, darkness is
    /// cast at the target, and the phase and HP bar advance. The boss stays untargetable for one
    /// more second after invincibility ends.
    /// </summary>
    IEnumerator ChangePhase3Coroutine()
    {
        IsLifeDecreased = true;

        Avatar.canBeTarget--;

        yield return new WaitForSeconds(1f);

        RpcPhase3ScreenEffect();

        Avatar.HealPercent(100, true);

        askard.CreateImpactAttack();

        RpcObserverSetMove(false);

        Vector3 dir = GameCamera.Instance.Observer.transform.position - transform.position;
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);

        yield return new WaitForSeconds(.5f);
        RpcLockCameraPosition(true);

        yield return new WaitForSeconds(2f);

        askard.StartDarkness(CurrentTarget.transform, true);

        yield return new WaitForSeconds(.5f);

        RpcObserverSetMove(true);
        askard.PhaseUp();
        RpcHpBarPhaseUp();
        Avatar.StopLifeInvincible();

        yield return new WaitForSeconds(1f);

        Avatar.canBeTarget++;
        IsLifeDecreased = false;
    }

    [ClientRpc]
    public void RpcPhase2ScreenEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1,0,0,.5f), .8f, EFlashScreenTImeType.SCALED);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f);
        GameCamera.Instance.radialDistortion.Play(transform.position);
    }

    [ClientRpc]
    public void RpcLockCameraPosition(bool value)
    {
        // True locks the camera one unit above the boss's current position, and false releases it.
        if (value)
        {
            GameCamera.Instance.targetTracker.LockPosition(transform.position + Vector3.up * 1);
        }
        else
        {
            GameCamera.Instance.targetTracker.UnlockPosition();
        }
    }

    [ClientRpc]
    public void RpcObserverSetMove(bool value)
    {
        GameCamera.Instance.Observer.CanMove = value;
    }

    /// <summary>
    /// Only a UI_AskardBossHPBar advances a phase, and any other bar type is left alone by the as
    /// cast.
    /// </summary>
    [ClientRpc]
    public void RpcHpBarPhaseUp()
    {
        if (curHpBar)
        {
            var ashHpBar = curHpBar as UI_AskardBossHPBar;
            ashHpBar?.PhaseUp();
        }
            
    }

    [ClientRpc]
    public void RpcPhase3ScreenEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 0, 0, .5f), .8f, EFlashScreenTImeType.SCALED);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f);
        GameCamera.Instance.radialDistortion.Play(transform.position);
    }

    /// <summary>
    /// Arena setup runs only for a BossEnvironment_Askard. The barrier is instantiated and spawned
    /// on the server, and the cave door point is made on clients.
    /// </summary>
    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        if (environment is BossEnvironment_Askard)
        {
            var _environment = environment as BossEnvironment_Askard;

            barrier = Instantiate(_environment.barrierPrefab, _environment.barrierCreatePoint.position, Quaternion.identity);
            NetworkServer.Spawn(barrier.gameObject);

            RpcCreateCaveDoorTransform(_environment.caveDoor.position);

            this.teleportPoints = _environment.teleportPoints;
            // Seeding the previous point with the first teleport point makes the first random move
            // avoid it.
            savedPrevMovePoint = teleportPoints[0];
            this.centerPoint = _environment.teleportCenterPoint;

            askard.SetLaserPoints(_environment.cornerPoints.ToArray());
            askard.NetworkdarknessTeleportPoint = _environment.darknessPoint.position;
            askard.NetworkcenterPoint = centerPoint.position;

            List<Transform> lines = new List<Transform>();

            foreach(var item in  _environment.tentacleLines)
            {
                lines.Add(item);
            }

            // Tentacle lines are passed in two calls: first tentacleLines, then tentacleLines_H.
            askard.SetTentacleLine(lines.ToArray());

            lines.Clear();
            foreach (var item in _environment.tentacleLines_H)
            {
                lines.Add(item);
            }

            askard.SetTentacleLine(lines.ToArray());

            askard.SetTentacleRemainArea(_environment.remainArea_lb.position, _environment.remainArea_rt.position);
        }
    }

    /// <summary>
    /// Creates a hidden, plain GameObject at the cave door as a camera target for
    /// RpcDramaticDying_ShowCaveDoor.
    /// </summary>
    [ClientRpc]
    public void RpcCreateCaveDoorTransform(Vector3 position)
    {
        caveDoorTransform = new GameObject("CaveDoorCameraPoint").transform;
        caveDoorTransform.position = position;
        caveDoorTransform.gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    [ClientRpc]
    public void RpcChangeBodyDir(Vector2 dir)
    {
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);
    }

    /// <summary>
    /// Copies the points so removing the previous point leaves the field intact. With idx -1 or
    /// past the end, it picks at random among the rest; for example, with 4 points and the previous
    /// one removed, 3 remain. Any other idx picks that point directly.
    /// </summary>
    void StartFastMove(int idx = -1, Action endAction = null)
    {
        if (!isServer)    return;

        List<Transform> teleportPoints = new List<Transform>(this.teleportPoints.ToArray());

        Transform point = null;

        if (idx == -1 || idx >= this.teleportPoints.Count)
        {
            if (savedPrevMovePoint != null)
                teleportPoints.Remove(savedPrevMovePoint);

            point = teleportPoints.GetRandom();
        }
        else
        {
           point = this.teleportPoints[idx];
        }

        askard.StartFastMove(point.position, endAction);
        savedPrevMovePoint = point;
    }

    /// <summary>
    /// Moves to the teleport point farthest from targetPos. The comparer returns -1 when a is
    /// farther, so the list sorts by descending distance; distances 3, 8, 5 put the point at 8
    /// first.
    /// </summary>
    void StartFastMove_Faraway(Vector3 targetPos, Action endAction = null)
    {
        if (!isServer)    return;

        List<Transform> teleportPoints = new List<Transform>(this.teleportPoints.ToArray());

        teleportPoints.Sort((a, b) =>
        {
            Vector3 dirA = targetPos - a.position;
            Vector3 dirB = targetPos - b.position;

            if (dirA.magnitude > dirB.magnitude)    return -1;
            else if(dirA.magnitude < dirB.magnitude)    return 1;

            return 0;
        });

        askard.StartFastMove(teleportPoints[0].position, endAction);

        savedPrevMovePoint = teleportPoints[0];
    }    

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // The handle is kept so SkipDramaticDie can stop this sequence.
        dramaticDieCoroutine = StartCoroutine(DramaticDyingCoroutine());
    }

    /// <summary>
    /// Shake handles collected on each client so RpcClearShakeCameras can stop them all at once.
    /// </summary>
    List<ShakeCamera> shakeCameras = new List<ShakeCamera>();
    [ClientRpc]
    public void RpcAskardDeadCameraShaking()
    {
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f * 2f, 1.4f));
    }

    [ClientRpc]
    public void RpcAskardDeadEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 0, 0, .5f), .8f, EFlashScreenTImeType.SCALED);
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f));
        GameCamera.Instance.radialDistortion.Play(transform.position);
    }

    [ClientRpc]
    public void RpcAskardDeadEffect2()
    {
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.one * 0.075f, 0.2f));
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0, 0, 0, .5f), .4f, EFlashScreenTImeType.SCALED);
    }

    /// <summary>
    /// Timeline: 2 s, first line, 2.5 s, dead loop ends, 0.67 s, second line waited out, 1 s,
    /// barrier shown, 1.5 s, camera moves to the cave door, 1 s, two rounds of glitch 2 plus shake
    /// one second apart, glitch 1, 1.5 s, barrier destroyed without the true flag, 2.5 s, camera
    /// reset, then completion.
    /// </summary>
    IEnumerator DramaticDyingCoroutine()
    {
        yield return new WaitForSeconds(2f);
        
        CreateSpeechBubble(deadlySpeech_1.key);

        yield return new WaitForSeconds(2.5f);

        askard.DeadLoopEnd();
        yield return new WaitForSeconds(0.67f);

        CreateSpeechBubble(deadlySpeech_2.key);

        while (IsSpeaking())
            yield return null;

        yield return new WaitForSeconds(1f);

        DramaticDying_SetBarrier(0);

        yield return new WaitForSeconds(1.5f);

        RpcDramaticDying_ShowCaveDoor();

        yield return new WaitForSeconds(1f);

        for (int i = 0; i < 2; i++)
        {
            RpcDramaticDying_Glitch(2);
            RpcDramaticDying_CameraEffect();
            yield return new WaitForSeconds(1f);
        }

        RpcDramaticDying_Glitch(1);

        yield return new WaitForSeconds(1.5f);

        DramaticDying_SetBarrier(1);

        yield return new WaitForSeconds(2.5f);

        RpcDramaticDying_ResetCamera();

        DramaticDieCompleted();
    }

    [ClientRpc]
    public void RpcDramaticDying_ShowCaveDoor()
    {
        GameCamera.Instance.targetTracker.ResetTempTarget();
        // Resets any earlier temporary target first, then follows the hidden cave door point made
        // by RpcCreateCaveDoorTransform.
        GameCamera.Instance.targetTracker.SetTempTarget(caveDoorTransform, Vector2.zero, 999, false);
    }

    [ClientRpc]
    public void RpcDramaticDying_CameraEffect()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.1875f, 0.2f);
    }

    [ClientRpc]
    public void RpcDramaticDying_ResetCamera()
    {
        GameCamera.Instance.targetTracker.ResetTempTarget();
    }

    [ClientRpc]
    public void RpcDramaticDying_Glitch(int idx)
    {
        GameCamera.Instance.glitch.Play(idx);
    }

    [ClientRpc]
    public void RpcClearShakeCameras()
    {
        // Null handles are skipped, and the list is emptied so later effects start fresh.
        foreach (var item in shakeCameras)
        {
            if(item != null)
                item.Deactivate();
        }
        shakeCameras.Clear();
    }

    /// <summary>
    /// 0 shows the barrier, 1 destroys it with false and 2 destroys it with true. Any other value
    /// does nothing.
    /// </summary>
    public void DramaticDying_SetBarrier(int value)
    {
        if(value == 0)
            barrier.ShowBarrier();
        else if(value == 1)
            barrier.DestroyBarrier(false);
        else if(value == 2)
            barrier.DestroyBarrier(true);
    }

    /// <summary>
    /// Jumps to the death end state. The boss goes straight from dead start to loop end, and the
    /// barrier is shown and then destroyed with the true flag in the same call. Shakes are cleared
    /// and the camera reset, then the running coroutine is stopped.
    /// </summary>
    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        askard.StartDead();
        askard.DeadLoopEnd();
        DramaticDying_SetBarrier(0);
        DramaticDying_SetBarrier(2);
        RpcClearShakeCameras();

        DramaticDieCompleted();
        RpcDramaticDying_ResetCamera();

        DestroyCurrentSpeechBubble();
        StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;
    }

    /// <summary>
    /// Server entry point; each client builds its own non-pooled bubble from the key, so only the
    /// key and options cross the network.
    /// </summary>
    [Server]
    public void CreateInstantSpeechBubble(string key, bool showName = true, float time = 2.5f, Loc.KeywordValue[] keywords = null)
    {
        RpcCreateInstantSpeechBubble(key, showName, time, keywords);
    }

    [ClientRpc]
    private void RpcCreateInstantSpeechBubble(string key, bool showName, float time, Loc.KeywordValue[] keywords)
    {
        // Parented under the world UI root and placed at the boss position, then attached to the
        // boss transform as its speaker.
        var bubble = Instantiate(speechBubblePrefab, transform.position, Quaternion.identity, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);

        string name;
        
        // A false showName gives an empty speaker name, as used by the half-HP line.
        if (showName)
            name = Avatar.Name.ToString();
        else
            name = "";

        string content;
        // With keywords, the localized text has them filled in by Loc.Convert; without them it is
        // used as is.
        if (keywords == null)
            content = Loc._(key);
        else
            content = Loc.Convert(Loc._(key), keywords);
        
        bubble.Initialize(0, name, content, time, true, true);
        bubble.gameObject.SetActive(true);
        bubble.SetSpeaker(transform);
        bubble.SetTopdownActor(Avatar.TopdownActor);

        // Every client logs the line with the boss name and the resolved text.
        GameLogWriter.Instance.WriteLog($"{Avatar.Name} : \"{content}\"");
    }
}
