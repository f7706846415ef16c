/*
 * Runs a boss encounter. It plays entry speeches chosen by a saved meeting count, then, while the
 * battle phase is on, picks attack patterns from a shuffled bag and runs a timed blood rain when
 * hard patterns are active. From phase 1 onward, some picks become glitch variants and every
 * seventh pick becomes darkness. Losing a life starts a phase-change sequence that heals, plays
 * effects and resets the bag, and a dramatic death runs a scripted chain of effects, speeches and
 * barrier steps. The environment points that patterns use are stored only in ActivateDramaticDie,
 * so it has to run before any pattern does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mirror;

public class UnitAI_Askard_Chapter2 : UnitAI_BossBasic
{
    [Header("Askard")]
    public List<LocalizedString> firstEnterSpeechs = new List<LocalizedString>();
    [Message("아스카드를 여러번 만났을 때 랜덤으로 출력되는 대사들들")]
    public List<EnterSpeechData> enterSpeechs = new List<EnterSpeechData>();
    [System.Serializable]
    public class EnterSpeechData
    {
        public List<LocalizedString> speechs = new List<LocalizedString>();
    }

    public List<LocalizedString> changePhaseSpeechs = new List<LocalizedString>();
    public List<LocalizedString> deadlySpeechs = new List<LocalizedString>();
    public LocalizedString halfHpSpeech = new LocalizedString("BossSpeech_Askard_halfHp_0");

    /// <summary>
    /// Gates how often a new pattern is picked; when hard patterns are active it advances 1.25
    /// times faster, so picks come sooner.
    /// </summary>
    public Timer tentaclePatternDelay = new Timer(2f);
    /// <summary>
    /// Checked only on updates where the pattern delay did not fire, and only with hard patterns
    /// active and an Askard environment set.
    /// </summary>
    public Timer bloodyRainPatternTimer = new Timer(14f);

    BossEnvironment_Askard askardEnvironment;
    Unit_Askard_Chapter2 askard;

    List<Transform> teleportPoints;
    Transform savedPrevMovePoint;
    Transform centerPoint;

    /// <summary>
    /// Bag of pattern ids consumed from the front and refilled and reshuffled when empty.
    /// </summary>
    List<int> patterns = new List<int>();
    /// <summary>
    /// Glitch picks for the current bag; id 0 stands for any tentacle pattern (0 to 3), and 4 to 6
    /// match their own spell.
    /// </summary>
    List<int> glitchPatterns = new List<int>();
    /// <summary>
    /// Glitch ids already used across bags, so later bags prefer ones not yet seen until the
    /// history is cleared.
    /// </summary>
    List<int> pickedBeforeGlitchPatterns = new List<int>();

    /// <summary>
    /// Holds the chosen pattern id only during a pick and is set back to -1 afterwards.
    /// </summary>
    int curPatternIndex = -1;
    /// <summary>
    /// Counts picks since the last phase change and drives the darkness pick every seventh time.
    /// </summary>
    int patternCounter = 0;

    /// <summary>
    /// Lets the half-HP speech fire at most once.
    /// </summary>
    bool halfHpSpeechChance = true;

    List<ShakeCamera> shakeCameras = new List<ShakeCamera>();

    AskardRootRoomBarrier barrier;
    Coroutine dramaticDieCoroutine;

    public override int Life
    {
        get => 1;
    }
    protected override void Awake()
    {
        base.Awake();
        askard = GetComponent<Unit_Askard_Chapter2>();
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(2f);

        Avatar.Aim(challenger.transform.position);
        askard.BeginBattlePhase();

        // Example with three entries: count 1 uses entry 0 and saves 2, and count 3 uses entry 2
        // and saves 4; count 4 clamps to entry 2 and saves 3, so the last entry keeps repeating.
        int metCount = SaveManager.Current.GetInt("Askard_Chapter2_met_Count", 0);
        if (metCount > 0)
        {
            int speechIndex = metCount - 1;
            if (speechIndex >= enterSpeechs.Count)
            {
                speechIndex = enterSpeechs.Count - 1;
                SaveManager.Current.SetInt("Askard_Chapter2_met_Count", enterSpeechs.Count);
            }
            else
            {
                SaveManager.Current.SetInt("Askard_Chapter2_met_Count", metCount + 1);
            }

            foreach (var speech in enterSpeechs[speechIndex].speechs)
            {
                // Each line waits 0.33 seconds, then until the bubble finishes, then another 0.33
                // seconds before the next line.
                CreateSpeechBubble(speech.key, false, 2.5f, false);
                yield return new WaitForSeconds(0.33f);
                while (IsSpeaking())
                    yield return null;
                yield return new WaitForSeconds(0.33f);
            }
        }
        else
        {
            SaveManager.Current.SetInt("Askard_Chapter2_met_Count", 1);

            foreach (var speech in firstEnterSpeechs)
            {
                CreateSpeechBubble(speech.key, false, 2.5f, false);
                yield return new WaitForSeconds(0.33f);
                while (IsSpeaking())
                    yield return null;
                yield return new WaitForSeconds(0.33f);
            }
        }

        yield return new WaitForSeconds(1f);
        // Pattern updates return early until this flag is set, so attacks start only after the
        // speeches end.
        askard.NetworkisBattlePhase = true;
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);
        // Skipping the entry still has to turn the battle phase on, or the AI would stay idle.
        askard.NetworkisBattlePhase = true;
    }

    protected override void CheckDeadlyDamage(DamageInstance damage)
    {
        // Checked before the base damage handling; the flag is cleared even if this hit kills, but
        // the speech appears only if some HP remains.
        if (Avatar.HpRatio <= 0.5f && halfHpSpeechChance)
        {
            halfHpSpeechChance = false;
            if(Avatar.hp > 0)
            {
                CreateSpeechBubble(halfHpSpeech.key, false, 2.5f, false);
            }
        }

        base.CheckDeadlyDamage(damage);

        // Runs after the base call so the flash appears only when that call has just switched to
        // dramatic dying.
        if (IsDramaticDying)
            RpcCreateDieEffect();
    }

    [ClientRpc]
    void RpcCreateDieEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.5f), 2f, EFlashScreenTImeType.SCALED);
        UIManager.Instance.GetElement<UI_FlashScreen>().SetWaitTime(0.5f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // No patterns are picked before the battle phase, during a phase change, or while dying.
        if (askard.isBattlePhase == false)
            return;

        if (IsLifeDecreased)
            return;

        if (IsDramaticDying)
            return;

        // Advances before the busy check, so blood rain time builds up even while Askard is moving
        // or acting.
        bloodyRainPatternTimer.AddTimer(Time.deltaTime);

        // A new pattern is picked only when Askard is idle; the pattern delay does not advance
        // until then.
        if (askard.IsMoving || askard.CurrentAction != Unit_Askard.EAction.None)
            return;

        float tentaclePatternDelayBonus = 1f;
        if(hardPatternActivated)
            tentaclePatternDelayBonus = 1.25f;

        if (tentaclePatternDelay.Update(Time.deltaTime * tentaclePatternDelayBonus))
        {
            int phaseIndex = askard.currentPhase;

            // A refill happens only when the bag is empty, so glitch choices are made once per
            // bag.
            if (patterns.Count == 0)
            {
                // 1페이즈 부터는 기믹 패턴들이 랜덤으로 나옴
                if (phaseIndex >= 1 && glitchPatterns.Count == 0)
                {
                    // The glitch pool has four ids (0, 4, 5, 6), so the history is cleared once
                    // all have been used.
                    if (pickedBeforeGlitchPatterns.Count >= 4)
                        pickedBeforeGlitchPatterns.Clear();

                    List<int> candidateGlitchPatterns_tentacle = new List<int>();
                    if (pickedBeforeGlitchPatterns.Contains(0) == false)
                    {
                        candidateGlitchPatterns_tentacle.Add(0);
                    }

                    int glitchPatternCandidateCount = 2;
                    for (int i = 4; i <= 6; i++)
                    {
                        if (pickedBeforeGlitchPatterns.Contains(i) == false)
                        {
                            candidateGlitchPatterns_tentacle.Add(i);
                        }
                    }

                    // If a glitch tentacle already exists, tentacle glitch is dropped but recorded
                    // as used so the history still fills up.
                    if (candidateGlitchPatterns_tentacle.Contains(0) && askard.HasGlitchTentacle)
                    {
                        candidateGlitchPatterns_tentacle.Remove(0);
                        pickedBeforeGlitchPatterns.Add(0);
                    }

                    candidateGlitchPatterns_tentacle.Shuffle();
                    // At most two glitch ids per bag; for example, history {0,4} leaves candidates
                    // {5,6}, both are taken, and the history reaches four and is cleared on the
                    // next refill.
                    int count = Mathf.Min(glitchPatternCandidateCount, candidateGlitchPatterns_tentacle.Count);
                    for (int i = 0; i < count; i++)
                    {
                        glitchPatterns.Add(candidateGlitchPatterns_tentacle[i]);
                        pickedBeforeGlitchPatterns.Add(candidateGlitchPatterns_tentacle[i]);
                    }
                }

                // Eight picks per bag: two point tentacles, two line tentacles, one of fill or
                // wave, and the three spells.
                patterns.Add(0);
                patterns.Add(0);
                patterns.Add(1);
                patterns.Add(1);
                if (Random.Range(0, 2) == 0)
                {
                    patterns.Add(2);
                }
                else
                {
                    patterns.Add(3);
                }
                
                patterns.Add(4);
                patterns.Add(5);
                patterns.Add(6);

                patterns.Shuffle();
            }

            bool isGlitchPattern = false;

            // The counter check needs a count above zero, so the first pick after a reset is not
            // darkness; darkness does not use up a bag entry.
            if (askard.currentPhase >= 1 && (patternCounter % 7) == 0 && patternCounter > 0)
            {
                curPatternIndex = 7;   // 기믹: 어둠
            }
            else
            {
                curPatternIndex = patterns[0];
                patterns.RemoveAt(0);
                
                // Any tentacle id (below 4) uses up glitch slot 0, while spells use up only their
                // own id.
                if(glitchPatterns.Count > 0)
                {
                    if (curPatternIndex < 4)
                    {
                        if (glitchPatterns.Contains(0))
                        {
                            glitchPatterns.Remove(0);
                            isGlitchPattern = true;
                        }
                    }
                    else
                    {
                        if (glitchPatterns.Contains(curPatternIndex))
                        {
                            glitchPatterns.Remove(curPatternIndex);
                            isGlitchPattern = true;
                        }
                    }
                }
            }
            
            // A glitch tentacle replaces the normal tentacle call entirely but still counts as a
            // pick.
            if(isGlitchPattern && curPatternIndex < 4)
            {
                askard.StartTentacle_Glitch(CurrentTarget.transform,centerPoint.position);
                curPatternIndex = -1;
                patternCounter++;
                return;
            }

            switch (curPatternIndex)
            {
                case 0: // 기믹: 촉수
                    askard.StartTentacle_Point(CurrentTarget.transform);
                    break;
                case 1:    // 기믹: 촉수 선형
                    // Askard first moves to the teleport point farthest from the target, and the
                    // line tentacle starts from the move's end callback.
                    StartFastMove_Faraway(CurrentTarget.transform.position, () => askard.StartTentacle_Line(CurrentTarget.transform));
                    break;
                case 2:
                    askard.StartTentacle_Fill(CurrentTarget.transform);
                    break;
                case 3:
                    askard.StartTentacle_Wave(CurrentTarget.transform);
                    break;
                case 4:    // 스펠: 유도탄
                    askard.StartHomingBullet(CurrentTarget.transform, centerPoint.position, isGlitchPattern);
                    break;
                case 5:    // 스펠: 레이저
                    askard.StartLaser(CurrentTarget.transform, isGlitchPattern);
                    break;
                case 6:    // 스펠: 팔 내리찍기
                    askard.StartStomp(CurrentTarget.transform, centerPoint.position, isGlitchPattern);
                    break;
                case 7:    // 스펠: 어둠
                    askard.StartDarkness(CurrentTarget.transform, false);
                    break;
                case 8:    // 스펠: 단순 총알 발사
                    askard.StartSimpleBullet();
                    break;
            }
            
            curPatternIndex = -1;
            patternCounter++;
        }
        else
        {
            if (hardPatternActivated == false)
                return;

            if (askardEnvironment == null)
                return;

            if (bloodyRainPatternTimer.Update())
            {
                // Picks a side at random; the direction argument is 1 from the left point and -1
                // from the right point.
                if (Random.Range(0, 2) == 0)
                    askard.StartBloodyRain(askardEnvironment.bloodRainLeftsidePoint.position, 1f);
                else
                    askard.StartBloodyRain(askardEnvironment.bloodRainRightsidePoint.position, -1f);
            }
        }
    }

    protected override void OnLifeDecreased(int currentLife)
    {
        base.OnLifeDecreased(currentLife);

        BeginPhaseChange();
    }

    Coroutine currentChangePhaseCoroutine;

    bool isOnPhaseChangeDontFall;
    /// <summary>
    /// The coroutine is kept so SkipPhaseChange can stop it partway through.
    /// </summary>
    protected override void BeginPhaseChange()
    {
        base.BeginPhaseChange();

        currentChangePhaseCoroutine = StartCoroutine(ChangePhase2Coroutine());
    }

    public override void SkipPhaseChange()
    {
        base.SkipPhaseChange();

        if (currentChangePhaseCoroutine != null)
            StopCoroutine(currentChangePhaseCoroutine);
        currentChangePhaseCoroutine = null;

        // Skipping applies the end state of the phase change at once: full heal, HP bar phase-up
        // and forced animation.
        Avatar.HealPercent(100f);

        DestroyCurrentSpeechBubble();
        RpcHpBarPhaseUp();
        askard.ForceChangePhase2Animation();

        // The flag is set only where the end state is applied, so this block does not run again if
        // the coroutine already did it; otherwise the targetable counter would be raised twice.
        if (isOnPhaseChangeDontFall == false)
        {
            Avatar.StopLifeInvincible();
            RpcObserverSetMove(true);
            // Undoes the decrement made at the start of ChangePhase2Coroutine.
            Avatar.NetworkcanBeTarget += 1;
            isOnPhaseChangeDontFall = true;
            askard.StartDarkness(CurrentTarget.transform, phaseStartMode: true);
            
            patternCounter = 0;
            patterns.Clear();
            askard.PhaseUp();
            IsLifeDecreased = false;
            EndPhaseChange();
        }
    }

    public override void ActivateDramaticDie(BossEnvironment environment, System.Action beginDramaticDie, System.Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        // With any other environment type, the points, barrier and center stay unset.
        if (environment is BossEnvironment_Askard environmentAskard)
        {
            askardEnvironment = environmentAskard;

            barrier = Instantiate(environmentAskard.barrierPrefab, environmentAskard.barrierCreatePoint.position, Quaternion.identity);
            NetworkServer.Spawn(barrier.gameObject);

            teleportPoints = environmentAskard.teleportPoints;
            // Starts the previous move point at the first teleport point.
            savedPrevMovePoint = teleportPoints[0];
            centerPoint = environmentAskard.teleportCenterPoint;
            askard.SetLaserPoints(environmentAskard.cornerPoints.ToArray());
            askard.NetworkdarknessTeleportPoint = environmentAskard.darknessPoint.position;
            askard.NetworkcenterPoint = centerPoint.position;

            // One list is reused for both line sets; ToArray makes a separate array, so clearing
            // the list does not change the array already passed.
            List<Transform> tentacleLine = new List<Transform>();
            foreach (var item in environmentAskard.tentacleLines)
            {
                tentacleLine.Add(item);
            }
            askard.SetTentacleLine(tentacleLine.ToArray());
            tentacleLine.Clear();
            foreach (var item in environmentAskard.tentacleLines_H)
            {
                tentacleLine.Add(item);
            }
            askard.SetTentacleLine(tentacleLine.ToArray());

            askard.SetTentacleRemainArea(environmentAskard.remainArea_lb.position, environmentAskard.remainArea_rt.position);
        }
    }

    IEnumerator ChangePhase2Coroutine()
    {
        // Stops pattern updates for the whole sequence.
        IsLifeDecreased = true;
        RpcObserverSetMove(false);

        // Lowered here and raised back at the end, so Askard cannot be targeted during the
        // transition.
        Avatar.NetworkcanBeTarget -= 1;


        yield return new WaitForSeconds(1.5f);
        RpcChangePhaseScreenEffect();
        Avatar.HealPercent(100f);
        askard.CreateImpactAttack();

        yield return new WaitForSeconds(1f);
        // Turns Askard to face the camera observer's side before the staff appears.
        var dir = GameCamera.Instance.Observer.transform.position - transform.position;
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);
        askard.SummonStaff();

        yield return new WaitForSeconds(1f);
        CreateSpeechBubble(changePhaseSpeechs[0].key, false, 2.5f, false);
        yield return new WaitForSeconds(0.5f);

        // Cleared by the StartPhaseUp callback; the loop below waits one end-of-frame at a time
        // until that happens.
        bool wait = true;
        askard.StartPhaseUp(() => wait = false);

        yield return new WaitForSeconds(0.33f);
        
        RpcPlayGlitchEffect(1);
        RpcHpBarPhaseUp();
        

        while (wait)
            yield return waitForEndOfFrame;

        yield return new WaitForSeconds(0.5f);

        // 잠시 쾅쿵!
        Avatar.StopLifeInvincible();
        RpcObserverSetMove(true);
        Avatar.NetworkcanBeTarget += 1;
        isOnPhaseChangeDontFall = true;
        askard.StartDarkness(CurrentTarget.transform, phaseStartMode: true);

        // Resetting the counter restarts the darkness cadence, and clearing the bag forces a
        // refill with new glitch choices for the new phase.
        patternCounter = 0;
        patterns.Clear();
        askard.PhaseUp();

        IsLifeDecreased = false;
        EndPhaseChange();
    }

    [ClientRpc]
    public void RpcChangePhaseScreenEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 0f, 0f, 0.5f), 0.8f, EFlashScreenTImeType.SCALED);
        // Uses the same shake strength as the death flash; this shake is not added to
        // shakeCameras.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f, 1f, 1f);
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
    }

    [ClientRpc]
    public void RpcLockCameraPosition(bool value)
    {
        // 카메라 락 오고감
        if (value)
            GameCamera.Instance.targetTracker.LockPosition(transform.position + Vector3.up * 1f);
        else
            GameCamera.Instance.targetTracker.UnlockPosition();
    }

    [ClientRpc]
    public void RpcHpBarPhaseUp()
    {
        // Phase-up is applied only when the current HP bar is the Askard-specific kind.
        if(curHpBar)
        {
            if (curHpBar is UI_AskardBossHPBar castedHpBar)
                castedHpBar.PhaseUp();
        }
    }
    /// <summary>
    /// One instance shared by every wait in the phase-change loop.
    /// </summary>
    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    [ClientRpc]
    public void RpcPlayGlitchEffect(int type)
    {
        GameCamera.Instance.glitch.Play(type);
    }

    [ClientRpc]
    public void RpcChangeBodyDir(Vector2 dir)
    {
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);
    }

    [ClientRpc]
    public void RpcObserverSetMove(bool value)
    {
        GameCamera.Instance.Observer.CanMove = value;
    }

    private void StartFastMove_Faraway(Vector3 targetPos, System.Action endAction = null)
    {
        // The method does nothing off the server, so neither the move nor its end callback runs
        // there.
        if (isServer == false)
            return;

        List<Transform> candidatePoints = new List<Transform>(teleportPoints.ToArray());
        // Sorts by distance with the farthest point first; for example, distances 3, 8 and 5 give
        // the order 8, 5, 3.
        candidatePoints.Sort((a, b) =>
        {
            Vector3 disA = targetPos - a.position;
            Vector3 disB = targetPos - b.position;

            if (disA.magnitude > disB.magnitude)
                return -1;
            else if (disA.magnitude < disB.magnitude)
                return 1;
            else
                return 0;
        });

        askard.StartFastMove(candidatePoints[0].position, endAction);
        savedPrevMovePoint = candidatePoints[0];
    }
    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // Kept so SkipDramaticDie can stop the sequence.
        dramaticDieCoroutine = StartCoroutine(DramaticDyingCoroutine());
    }

    /// <summary>
    /// Keeps DramaticDyingEffectCoroutine looping; it is cleared when the death speeches end or the
    /// death is skipped.
    /// </summary>
    bool onDyingEffect;

    [ClientRpc]
    public void RpcAskardDeadCameraShaking()
    {
        // Each shake is stored so RpcClearShakeCameras can turn it off when the death is skipped.
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f * 2f, 1.4f, 1f));
    }

    [ClientRpc]
    public void RpcAskardDeadEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 0f, 0f, 0.5f), 0.8f, EFlashScreenTImeType.SCALED);
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f, 1f, 1f));
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
    }

    [ClientRpc]
    public void RpcAskardDeadEffect2()
    {
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.one * 0.15f * 0.5f, 0.2f, 1f));
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 0f, 0f, 0.5f), 0.4f, EFlashScreenTImeType.SCALED);
    }
    IEnumerator DramaticDyingCoroutine()
    {
        // Only the server cancels the current action and removes the glitch tentacle.
        if (isServer)
        {
            askard.CancelCurrentAction();
            askard.DestroyGlitchTentacle();
        }

        yield return new WaitForSeconds(0.25f);

        askard.StartDead();

        RpcAskardDeadCameraShaking();

        yield return new WaitForSeconds(1.4f);

        RpcAskardDeadEffect();

        yield return new WaitForSeconds(0.75f);

        onDyingEffect = true;
        // The pulsing effect runs alongside the speeches and stops when the flag is cleared after
        // the last one.
        StartCoroutine(DramaticDyingEffectCoroutine());

        foreach (var speech in deadlySpeechs)
        {
            CreateSpeechBubble(speech.key);
            yield return new WaitForSeconds(0.33f);
            while (IsSpeaking())
                yield return null;
            yield return new WaitForSeconds(0.33f);
        }

        onDyingEffect = false;
        askard.DeadLoopEnd();
        // The barrier is shown, then destroyed one second later, and completion follows 1.5
        // seconds after that.
        DramaticDying_SetBarrier(0);

        yield return new WaitForSeconds(1f);

        DramaticDying_SetBarrier(1);

        yield return new WaitForSeconds(1.5f);

        DramaticDieCompleted();
    }

    IEnumerator DramaticDyingEffectCoroutine()
    {
        // Sends one pulse every 0.75 seconds while the flag stays set.
        while (onDyingEffect)
        {
            RpcAskardDeadEffect2();
            yield return new WaitForSeconds(0.75f);
        }
    }

    /// <summary>
    /// Values other than 0, 1 and 2 do nothing.
    /// </summary>
    public void DramaticDying_SetBarrier(int value)
    {
        // 0 생성 completed
        // 1 파괴
        if (value == 0)
            barrier.ShowBarrier();
        else if (value == 1)
            barrier.DestroyBarrier();
        else if (value == 2)
            barrier.DestroyBarrier(true);
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        // Applies every final step of the dying sequence at once, showing the barrier and then
        // destroying it with the true argument.
        onDyingEffect = false;
        askard.StartDead();
        askard.DeadLoopEnd();
        DramaticDying_SetBarrier(0);
        DramaticDying_SetBarrier(2);
        
        // Clears the shakes on clients through the RPC and also empties the list here.
        RpcClearShakeCameras();
        shakeCameras.Clear();

        DramaticDieCompleted();
        DestroyCurrentSpeechBubble();
        askard.SkipDramaticDieAnimation();
        // Stops the scripted sequence so it does not run its later steps after the skip.
        StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;
    }

    [ClientRpc]
    public void RpcClearShakeCameras()
    {
        foreach (var item in shakeCameras)
        {
            // Entries are checked for null before deactivating.
            if(item != null)
                item.Deactivate();
        }
        shakeCameras.Clear();
    }
}
