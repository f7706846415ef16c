/*
 * Picks the boss's attacks on a timer, runs each attack as a coroutine, and scripts its entry and
 * death scenes. OnAIUpdate_FoundEnemy draws an entry from a shuffled bag. The entry either calls
 * an instant king attack or starts a coroutine that records itself in state and pattern. While
 * state is not None no new pattern is drawn, so every coroutine must end by clearing both, and
 * CancelAction is the outside way to abort one. EnterAction and SkipEnterAction share two flags
 * with the cutscene clone pattern, and the death coroutine and SkipDramaticDie share canLastSpeech
 * so the farewell plays once.
 */
using System;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class UnitAI_PantherRogueKing : UnitAI_BossBasic
{
    /// <summary>
    /// Sibling component that carries out every attack, teleport, stealth change and shadow; this
    /// class only decides timing and positions.
    /// </summary>
    private Unit_PantherRogueKing king;
    
    [Header("Stage Speech (Temp)")]
    public LocalizedString tempStageEnter1Speech = new LocalizedString("...");
    public LocalizedString tempStageEnter2Speech = new LocalizedString("...");
    public LocalizedString bye1Speeech = new LocalizedString("...");
    public LocalizedString bye2Speeech = new LocalizedString("...");
    
    /// <summary>
    /// Assigned only in ActivateDramaticDie; the clone patterns and the final rush blink test or
    /// use it.
    /// </summary>
    BossEnvironment_Panther pantherEnvironment;

    /// <summary>
    /// Gates pattern draws; advanced in OnAIUpdate_FoundEnemy by frame time times the pattern
    /// speed.
    /// </summary>
    public Timer majorPatternTimer = new Timer(1f);
    
    /// <summary>
    /// Set once EnterAction has started the cutscene clone pattern, so SkipEnterAction does not
    /// start a second one.
    /// </summary>
    private bool isStartCutscenePattern;
    /// <summary>
    /// Set at the end of EnterAction or by SkipEnterAction; the cutscene clone pattern waits on it
    /// before throwing.
    /// </summary>
    private bool isEndEnterCutScene;

    /// <summary>
    /// None lets the picker draw; each coroutine pattern sets its value when started and clears it,
    /// with pattern, at its end.
    /// </summary>
    private State state;
    private Coroutine pattern;
    
    /// <summary>
    /// Bag of pattern ids drawn without replacement and refilled with eight entries when empty, so
    /// over every eight draws ids 0, 2, 3 and 4 run once and ids 1 and 5 twice.
    /// </summary>
    List<int> patternRoundRobbin = new List<int>();

    protected override void Awake()
    {
        base.Awake();
        
        king = GetComponent<Unit_PantherRogueKing>();
    }
    
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        
        // Checked every tick before the gates below, so while the king reports Fury it swings
        // whenever the target is closer than 4 units.
        if (king.patternState == Unit_PantherRogueKing.EPatternState.Fury)
        {
            if ((CurrentTarget.transform.position - transform.position).magnitude < 4f)
            {
                king.FurySwing();
            }
        }

        // Hard mode advances the timer 1.2 times as fast: a 0.02 s frame adds 0.024 instead of
        // 0.02.
        var patternSpeed = 1f;
        if (king.HardPatternActivated)
        {
            patternSpeed = 1.2f;
        }

        // Any king pattern state other than Idle, or any running coroutine pattern, blocks a
        // draw and also stops the timer from advancing.
        if (king.patternState != Unit_PantherRogueKing.EPatternState.Idle)
        {
            return;
        }

        if (state != State.None)
        {
            return;
        }
        
        if (majorPatternTimer.Update(Time.deltaTime * patternSpeed))
        {
            if (patternRoundRobbin.Count <= 0)
            {
                patternRoundRobbin.Add(0); // 기본
                
                patternRoundRobbin.Add(1);
                patternRoundRobbin.Add(1);
                patternRoundRobbin.Add(2);
                patternRoundRobbin.Add(3);
                patternRoundRobbin.Add(4);
                
                patternRoundRobbin.Add(5);
                patternRoundRobbin.Add(5);
            }
            
            // Random index into the remaining bag; the drawn entry is removed after dispatch, so
            // with [0,1,1,2] and index 2 a 1 runs and [0,1,2] is left.
            var roundRobbinIndex = UnityEngine.Random.Range(0, patternRoundRobbin.Count);
                
            switch (patternRoundRobbin[roundRobbinIndex])
            {
                // Takes id 0 and any unlisted id. Only this case and id 1 preset the timer's
                // Ratio, to 0.5 and 0.45; the other draws leave the timer as Update left it.
                default:
                    state = State.BasicAttack;
                    pattern = StartCoroutine(BasicAttackPatternCoroutine());
                    
                    majorPatternTimer.Ratio = 0.5f;
                    break;
                case 2:
                    state = State.Rush;
                    pattern = StartCoroutine(RushPatternCoroutine());
                    break;
                case 3:
                    state = State.CloneRandomDagger;
                    pattern = StartCoroutine(CloneRandomDaggerPatternCoroutine());
                    break;
                case 4:
                    state = State.CloneDagger;
                    pattern = StartCoroutine(CloneDaggerPatternCoroutine());
                    break;
                // In hard mode this becomes a coroutine pattern with a shadow. Otherwise the
                // king's own spread runs at once and state stays None, so the next draw comes on
                // the next timer.
                case 5:
                    if (hardPatternActivated)
                    {
                        state = State.CloneDaggerSpread;
                        pattern = StartCoroutine(CloneDaggerSpreadPatternCoroutine());
                    }
                    else
                    {
                        king.DaggerSpread();
                    }
                    break;
                // Instant attack with no coroutine, so the picker is not blocked.
                case 1:
                    king.SlowShuriken();
                    majorPatternTimer.Ratio = 0.45f;
                    break;
            }
            
            patternRoundRobbin.RemoveAt(roundRobbinIndex);
        }
    }

    /// <summary>
    /// Aborts the running pattern. Coroutines clear state only at their end, so resetting it here
    /// is what lets the picker draw again. Stealth is dropped because most patterns keep the king
    /// hidden partway through.
    /// </summary>
    public override void CancelAction()
    {
        base.CancelAction();
        
        king.SetStealth(false);

        if (pattern != null)
        {
            StopCoroutine(pattern);
            pattern = null;
        }
        
        state = State.None;
    }

    /// <summary>
    /// Runs on pantherEnvironment; nulled when skipped or once the coroutine has called DieTruly.
    /// </summary>
    Coroutine dramaticDieCoroutine;

    /// <summary>
    /// Caches the panther environment and hides the boss's shadow and body renderer for the death
    /// sequence.
    /// </summary>
    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        pantherEnvironment = environment.GetComponent<BossEnvironment_Panther>();
        
        if (TopdownActor.Shadow)
        {
            TopdownActor.Shadow.gameObject.SetActive(false);
        }

        if (TopdownActor.bodyRenderer)
        {
            TopdownActor.bodyRenderer.enabled = false;
        }
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
        
        // Phase is Initialized at the deadly hit; both death paths later set it to 2.
        king.NetworktrueDiePhase = (int)Unit_QBoss.ETrueDiePhase.Initialized;
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        
        // Hosted on the environment instead of this component, so its lifetime is tied to the
        // environment's object and it can still show the farewell after DieTruly.
        dramaticDieCoroutine = pantherEnvironment.StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();
        
        if (dramaticDieCoroutine != null)
        {
            pantherEnvironment.StopCoroutine(dramaticDieCoroutine);
        }

        dramaticDieCoroutine = null;
        king.NetworktrueDiePhase = 2;
        // Clears whatever speech is showing before the farewell.
        DestroyCurrentSpeechBubble();
	                                        
        // canLastSpeech makes the farewell, and the halving of TopdownActor.size.y before it,
        // happen once, whichever of this method and the coroutine gets there first.
        if (canLastSpeech)
        {
            TopdownActor.size.y *= 0.5f;
            CreateSpeechBubble(bye2Speeech.key, false, 2.5f);
            canLastSpeech = false;
        }
        
        DramaticDieCompleted();
        DieTruly();
    }

    /// <summary>
    /// Shared by SkipDramaticDie and DramaticDieCoroutine; cleared by whichever one shows
    /// bye2Speeech.
    /// </summary>
    bool canLastSpeech = true;
    
    /// <summary>
    /// Timeline: a 1 s pause, the first speech, a wait until it ends plus 0.5 s, the true death,
    /// then the farewell 1.5 s later.
    /// </summary>
    IEnumerator DramaticDieCoroutine()
    {
        yield return new WaitForSeconds(1f);
        
        CreateSpeechBubble(bye1Speeech.key, false, 2.5f);
        
        // Waits 0.33 s before polling IsSpeaking, then polls once per frame until the speech is
        // over.
        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);

        king.NetworktrueDiePhase = 2;
        
        DramaticDieCompleted();
        DieTruly();

        // Cleared before the farewell wait, so a skip after this point cannot stop the coroutine
        // and depends on canLastSpeech to avoid a second farewell.
        dramaticDieCoroutine = null;
        
        yield return new WaitForSeconds(1.5f);
        
        if (canLastSpeech)
        {
            TopdownActor.size.y *= 0.5f;
            CreateSpeechBubble(bye2Speeech.key, false, 2.5f);
            canLastSpeech = false;
        }
    }

    /// <summary>
    /// Entry cutscene, about 3.75 s before the first speech. The boss shows itself and one player
    /// turns to it. The boss speaks, starts the cutscene clone pattern, speaks again, hides and
    /// hands the camera back.
    /// </summary>
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(2f);
        king.SetStealth(false);
        
        yield return new WaitForSeconds(0.75f);

        // Only the first connection that has an identity is aimed and given the emoji; the loop
        // breaks after it.
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn.identity)
            {
                var avatar = conn.identity.GetComponent<PlayerAvatar>();
                avatar.ForceAimToPosition(transform.position);
                avatar.CreateEmoji(UnitAvatar.EEmoji.Surprise);
                break;
            }
        }
        
        yield return new WaitForSeconds(1f);

        CreateSpeechBubble(tempStageEnter1Speech.key, false, 2.5f);
        
        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking())
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(1f);

        // The clones appear now but hold their throw until isEndEnterCutScene is set.
        state = State.CloneDagger;
        pattern = StartCoroutine(CloneDaggerPatternCoroutine(true));

        isStartCutscenePattern = true;
        
        yield return new WaitForSeconds(0.5f);

        CreateSpeechBubble(tempStageEnter2Speech.key, false, 2.5f);
        
        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking())
        {
            yield return null;
        }

        king.SetStealth(true);
        
        yield return new WaitForSeconds(0.5f);
        
        GameCamera.Instance.targetTracker.ResetTempTarget();
        // Releases the waiting clone pattern, which throws 2.4 s later.
        isEndEnterCutScene = true;
    }
    
    /// <summary>
    /// Ends the entry at once: starts the cutscene clone pattern unless EnterAction already did,
    /// hides the king, and releases the pattern's wait.
    /// </summary>
    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);

        if (isStartCutscenePattern == false)
        {
            state = State.CloneDagger;
            pattern = StartCoroutine(CloneDaggerPatternCoroutine(true));
        }

        king.SetStealth(true);
        isEndEnterCutScene = true;
    }

    /// <summary>
    /// Two blink-and-dash rounds of 1.42 s each, then a 1 s pause and a final blink to a rest
    /// point, so state stays Rush for about 4.1 s.
    /// </summary>
    IEnumerator RushPatternCoroutine()
    {
        king.SetStealth(true);

        var prevTargetPos = CurrentTarget.transform.position;

        for (var count1 = 0; count1 < 2; count1++)
        {
            yield return new WaitForSeconds(0.4f);

            bool blinkPosFound;
            Vector2 blinkPos1;

            blinkPosFound = false;
            // Retries within one frame until a point is free. Each try picks a random direction
            // from the target at 4 to 6 units, clamped to the boss zone less 3 units on each side.
            // With the environment at x 0 and bossZoneLeftSide at −10, x is kept at −7 or more.
            do
            {
                if (CurrentTarget != null)
                {
                    prevTargetPos = CurrentTarget.transform.position;
                }
                
                blinkPos1 = (Vector2) prevTargetPos + UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(4f, 6f);
                
                if (Environment)
                {
                    blinkPos1.x = Mathf.Clamp(
                        blinkPos1.x, 
                        Environment.transform.position.x + Environment.bossZoneLeftSide + 3f,
                        Environment.transform.position.x + Environment.bossZoneRightSide - 3f
                        );
                    
                    blinkPos1.y = Mathf.Clamp(
                        blinkPos1.y, 
                        Environment.transform.position.y + Environment.bossZoneBottomSide + 3f,
                        Environment.transform.position.y + Environment.bossZoneTopSide - 3f
                    );
                }
                
                if (!Physics2D.OverlapPoint(blinkPos1, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }

            } while (!blinkPosFound);

            king.ReqSetPosition(blinkPos1, true);
            
            yield return new WaitForSeconds(0.1f);
            king.SetStealth(false);

            yield return new WaitForSeconds(0.1f);

            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            
            // Aims at the target's latest position, then dashes along the line from the boss's new
            // spot toward it.
            king.ForceAimToPosition(prevTargetPos);
            
            var rushDir = (Vector2) (prevTargetPos - transform.position);
            king.Fury(rushDir.normalized);
            
            Debug.Log("돌진");
            yield return new WaitForSeconds(0.72f);
            // Hidden again before ResetAttackDash, so each round ends out of sight.
            king.SetStealth(true);
            yield return new WaitForSeconds(0.1f);
            king.ResetAttackDash();
        }
        
        yield return new WaitForSeconds(1f);

        Vector2 blinkPos;
        Debug.Log(pantherEnvironment);

        // With the panther environment, the rest point is uniform in a rushSize box around its
        // position plus rushOffset; a rushSize of (10, 4) gives ±5 in x and ±2 in y.
        if (pantherEnvironment)
        {
            blinkPos = new Vector2(
                pantherEnvironment.transform.position.x + pantherEnvironment.rushOffset.x + UnityEngine.Random.Range(-pantherEnvironment.rushSize.x * 0.5f, pantherEnvironment.rushSize.x * 0.5f),
                pantherEnvironment.transform.position.y + pantherEnvironment.rushOffset.y + UnityEngine.Random.Range(-pantherEnvironment.rushSize.y * 0.5f, pantherEnvironment.rushSize.y * 0.5f)
            );
        }
        else
        {
            bool blinkPosFound;
        
            blinkPosFound = false;
            do
            {
                if (CurrentTarget != null)
                {
                    prevTargetPos = CurrentTarget.transform.position;
                }
                
                blinkPos = (Vector2) prevTargetPos + UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(4f, 6f);

                if (Environment)
                {
                    blinkPos.x = Mathf.Clamp(
                        blinkPos.x, 
                        Environment.transform.position.x + Environment.bossZoneLeftSide + 3f,
                        Environment.transform.position.x + Environment.bossZoneRightSide - 3f
                    );
                    
                    blinkPos.y = Mathf.Clamp(
                        blinkPos.y, 
                        Environment.transform.position.y + Environment.bossZoneBottomSide + 3f,
                        Environment.transform.position.y + Environment.bossZoneTopSide - 3f
                    );
                }
                
                // A zero-length CircleCast of radius 1.5 tests a whole circle for blockers,
                // stricter than the OverlapPoint test used in the rounds.
                if (!Physics2D.CircleCast(blinkPos, 1.5f, new Vector2(), 0f, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }

            } while (!blinkPosFound);
        }
        
        king.ReqSetPosition(blinkPos, true);
            
        yield return new WaitForSeconds(0.1f);
        king.SetStealth(false);

        yield return new WaitForSeconds(0.2f);
        
        state = State.None;
        pattern = null;
    }
    
    /// <summary>
    /// Two shadows throw daggers at the target. The cutscene version uses fixed spots, leaves the
    /// opening stealth to EnterAction and waits for isEndEnterCutScene.
    /// </summary>
    IEnumerator CloneDaggerPatternCoroutine(bool isCutscene = false)
    {
        if (isCutscene == false)
        {
            king.SetStealth(true);
        }

        if (pantherEnvironment)
        {
            PantherRogueKingShadow shadow1;
            PantherRogueKingShadow shadow2;
            
            if (isCutscene == false)
            {
                // Normalizing insideUnitCircle places each shadow on the rim of the clone-area
                // circle, not inside it.
                var blinkPos1 = (Vector2) pantherEnvironment.transform.position +
                               pantherEnvironment.cloneShurikenCloneAreaOffset +
                               UnityEngine.Random.insideUnitCircle.normalized *
                               pantherEnvironment.cloneShurikenCloneAreaRadius;
            
        
                shadow1= king.CreateShadow(blinkPos1);
                
                var blinkPos2 = (Vector2) pantherEnvironment.transform.position +
                               pantherEnvironment.cloneShurikenCloneAreaOffset +
                               UnityEngine.Random.insideUnitCircle.normalized *
                               pantherEnvironment.cloneShurikenCloneAreaRadius;
            
                shadow2 = king.CreateShadow(blinkPos2);
            }
            else
            {
                // Fixed layout from angles 40 and 200 passed to BratavexUtility.GetVector2FromAngle,
                // the second at 40% of the radius.
                var blinkPos1 = (Vector2) pantherEnvironment.transform.position +
                                pantherEnvironment.cloneShurikenCloneAreaOffset +
                               BratavexUtility.GetVector2FromAngle(40) *
                               pantherEnvironment.cloneShurikenCloneAreaRadius;
            
        
                shadow1= king.CreateShadow(blinkPos1);
                
                var blinkPos2 = (Vector2) pantherEnvironment.transform.position +
                                pantherEnvironment.cloneShurikenCloneAreaOffset +
                               BratavexUtility.GetVector2FromAngle(200) *
                               pantherEnvironment.cloneShurikenCloneAreaRadius * 0.4f;
            
                shadow2 = king.CreateShadow(blinkPos2);
            }

            if (isCutscene)
            {
                while (isEndEnterCutScene == false)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(2.4f);
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
            
            Debug.Log("발사");
            
            // Both throw at CurrentTarget as it is at this moment, not at a cached position.
            shadow1.ThrowDagger(this.Avatar, CurrentTarget);
            shadow2.ThrowDagger(this.Avatar, CurrentTarget);

            yield return new WaitForSeconds(2f);
            
            king.DestroyShadow(shadow1);
            king.DestroyShadow(shadow2);
        }
        
        yield return new WaitForSeconds(1f);
        
        // Runs in both modes, so after the cutscene the king becomes visible when this pattern
        // ends.
        king.SetStealth(false);

        state = State.None;
        pattern = null;
    }

    /// <summary>
    /// Five daggers at 0.6 s intervals, in the order king, shadow 1, shadow 2, shadow 1, king, each
    /// aimed at the target's latest position; the king stays visible. Takes about 1.4 + 2.4 + 1.5 +
    /// 1 = 6.3 s.
    /// </summary>
    IEnumerator CloneRandomDaggerPatternCoroutine()
    {
        if (pantherEnvironment)
        {

            var prevTargetPos = CurrentTarget.transform.position;
            
            var blinkPos1 = (Vector2) pantherEnvironment.transform.position +
                            pantherEnvironment.cloneShurikenCloneAreaOffset +
                            UnityEngine.Random.insideUnitCircle.normalized *
                            pantherEnvironment.cloneShurikenCloneAreaRadius;
        
            var shadow1= king.CreateShadow(blinkPos1);
                
            var blinkPos2 = (Vector2) pantherEnvironment.transform.position +
                           pantherEnvironment.cloneShurikenCloneAreaOffset +
                           UnityEngine.Random.insideUnitCircle.normalized *
                           pantherEnvironment.cloneShurikenCloneAreaRadius;
            
            var shadow2 = king.CreateShadow(blinkPos2);
            
            yield return new WaitForSeconds(1.4f);

            // If the target is gone, the last known position is reused.
            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            king.RandomDagger(prevTargetPos);

            yield return new WaitForSeconds(0.6f);

            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            shadow1.RandomDagger(this.Avatar, prevTargetPos);
            
            yield return new WaitForSeconds(0.6f);
            
            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            shadow2.RandomDagger(this.Avatar, prevTargetPos);
            
            yield return new WaitForSeconds(0.6f);
            
            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            shadow1.RandomDagger(this.Avatar, prevTargetPos);
            
            yield return new WaitForSeconds(0.6f);
            
            if (CurrentTarget != null)
            {
                prevTargetPos = CurrentTarget.transform.position;
            }
            king.RandomDagger(prevTargetPos);

            yield return new WaitForSeconds(1.5f);
            
            king.DestroyShadow(shadow1);
            king.DestroyShadow(shadow2);
        }

        yield return new WaitForSeconds(1f);
        
        state = State.None;
        pattern = null;
    }
    
    /// <summary>
    /// One shadow: the king spreads at once and the shadow spreads 0.5 s later.
    /// </summary>
    IEnumerator CloneDaggerSpreadPatternCoroutine()
    {
        var blinkPos1 = (Vector2) pantherEnvironment.transform.position +
                        pantherEnvironment.cloneShurikenCloneAreaOffset +
                        UnityEngine.Random.insideUnitCircle.normalized *
                        pantherEnvironment.cloneShurikenCloneAreaRadius;
            
        
        var shadow1= king.CreateShadow(blinkPos1);

        king.DaggerSpread();
        yield return new WaitForSeconds(0.5f);
        
        shadow1.DaggerSpread(this.Avatar);
        
        // Cleared before the shadow's 1.5 s lifetime ends, so the picker may draw again meanwhile.
        // CancelAction can no longer stop this coroutine, and it still destroys the shadow.
        state = State.None;
        pattern = null;
        
        yield return new WaitForSeconds(1.5f);
            
        king.DestroyShadow(shadow1);
    }

    /// <summary>
    /// Hides for 1.2 s, blinks to exactly 3 units from the target, then reappears and attacks. With
    /// no target the blink is skipped and the king attacks from where it stands.
    /// </summary>
    IEnumerator BasicAttackPatternCoroutine()
    {
        king.SetStealth(true);

        yield return new WaitForSeconds(1.2f);
        
        if (CurrentTarget)
        {
            var prevTargetPos = CurrentTarget.transform.position;

            bool blinkPosFound;
            Vector2 blinkPos1;

            blinkPosFound = false;
            do
            {
                if (CurrentTarget != null)
                {
                    prevTargetPos = CurrentTarget.transform.position;
                }
                
                // Fixed 3-unit distance, clamped to the zone like the rush points.
                blinkPos1 = (Vector2) prevTargetPos + UnityEngine.Random.insideUnitCircle.normalized * 3f;

                if (Environment)
                {
                    blinkPos1.x = Mathf.Clamp(
                        blinkPos1.x, 
                        Environment.transform.position.x + Environment.bossZoneLeftSide + 3f,
                        Environment.transform.position.x + Environment.bossZoneRightSide - 3f
                    );
                    
                    blinkPos1.y = Mathf.Clamp(
                        blinkPos1.y, 
                        Environment.transform.position.y + Environment.bossZoneBottomSide + 3f,
                        Environment.transform.position.y + Environment.bossZoneTopSide - 3f
                    );
                }
                
                if (!Physics2D.CircleCast(blinkPos1, 1.5f, new Vector2(), 0f, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }

                // Yields a frame after each try, so a crowded area spreads the search over frames
                // and the target position is re-read each time.
                yield return null;
            } while (!blinkPosFound);
            
            king.ReqSetPosition(blinkPos1, true);
            
            yield return new WaitForSeconds(0.1f);
        }
        
        king.SetStealth(false);
        yield return new WaitForSeconds(0.1f);

        if (CurrentTarget != null)
        {
            king.ForceAimToPosition(CurrentTarget.transform.position);
        }

        king.BasicAttack();
        yield return new WaitForSeconds(1f);
        
        state = State.None;
        pattern = null;
    }

    /// <summary>
    /// Records which coroutine pattern is running; the picker only draws at None.
    /// </summary>
    public enum State
    {
        None = 0,
        Rush = 1,
        CloneDagger = 2,
        CloneDaggerSpread = 3,
        CloneRush = 4,
        CloneRandomDagger = 5,
        BasicAttack = 6,
    }
}
