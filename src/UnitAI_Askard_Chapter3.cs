/*
 * Drives a boss fight on the server: while an enemy is in sight it picks attacks for the companion
 * Unit_Askard_Chapter3 component, and when the boss dies it runs a scripted death sequence whose
 * flashes, shakes and camera changes reach clients through ClientRpc calls. ActivateDramaticDie
 * must run before attacks, because it stores the environment's teleport points, center point and
 * barrier that later patterns and the death sequence read. Attacks come from a shuffled bag that
 * refills when empty, and a darkness attack takes the bag's turn whenever its own timer is ready.
 * SkipDramaticDie cuts the death coroutine short and applies its end state directly.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnitAI_Askard_Chapter3 : UnitAI_BossBasic
{
    [System.Serializable]
    public class EnterSpeechData
    {
        public List<LocalizedString> speechs = new List<LocalizedString>();
    }

    [Header("Askard")] public List<LocalizedString> firstEnterSpeechs = new List<LocalizedString>();

    public List<LocalizedString> deadlySpeechs = new List<LocalizedString>();

    /// <summary>
    /// Gate between attacks; the next attack is picked only when its Update reports true.
    /// </summary>
    public Timer tentaclePatternDelay = new Timer(2f);

    /// <summary>
    /// Bloody rain and darkness readiness; both advance only through the AddTimer calls in
    /// OnAIUpdate_FoundEnemy.
    /// </summary>
    public Timer bloodyRainPatternTimer = new Timer(14f);

    public Timer darknessPatternTimer = new Timer(19f);

    private BossEnvironment_Askard askardEnvironment;

    private Unit_Askard_Chapter3 askard;

    private List<Transform> teleportPoints;

    private Transform savedPrevMovePoint;

    private Transform centerPoint;

    private int patternCounter;

    private AskardRootRoomBarrier barrier;

    /// <summary>
    /// Bag of pattern ids drawn from the front; it is refilled and shuffled once it is empty.
    /// </summary>
    private List<int> patterns = new List<int>();

    private int curPatternIndex = -1;

    private Coroutine dramaticDieCoroutine;

    /// <summary>
    /// Keeps DramaticDyingEffectCoroutine pulsing; clearing it ends that loop at its next check.
    /// </summary>
    private bool onDyingEffect;

    /// <summary>
    /// Shakes created by the death RPCs on this client, kept so RpcClearShakeCameras can stop them.
    /// </summary>
    private List<ShakeCamera> shakeCameras = new List<ShakeCamera>();

    public override int Life => 0;

    protected override void Awake()
    {
        base.Awake();
        askard = GetComponent<Unit_Askard_Chapter3>();
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);
    }

    /// <summary>
    /// After the base check, a boss now dying dramatically gets a half-transparent white flash on
    /// every client.
    /// </summary>
    protected override void CheckDeadlyDamage(DamageInstance damage)
    {
        base.CheckDeadlyDamage(damage);
        if (IsDramaticDying)
        {
            RpcCreateDieEffect();
        }
    }

    [ClientRpc]
    private void RpcCreateDieEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.5f), 2f);
        UIManager.Instance.GetElement<UI_FlashScreen>().SetWaitTime(0.5f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        // No new attacks or timer progress once life has dropped or the death sequence has begun.
        if (IsLifeDecreased || IsDramaticDying)
        {
            return;
        }

        // Bloody rain and darkness timers pause while the darkness attack itself is running.
        if (askard.CurrentAction != Unit_Askard.EAction.Darkness)
        {
            bloodyRainPatternTimer.AddTimer(Time.deltaTime);
            darknessPatternTimer.AddTimer(Time.deltaTime);
        }

        // Waits until the unit stops moving and its action equals the enum's zero value.
        if (askard.IsMoving || askard.CurrentAction != 0)
        {
            return;
        }

        // In hard mode the gate fills 1.25 times faster, so the 2 second delay passes after about
        // 1.6 seconds.
        float value = 1f;
        if (hardPatternActivated)
        {
            value = 1.25f;
        }

        if (!tentaclePatternDelay.Update(Time.deltaTime * value))
        {
            // Between attacks in hard mode, bloody rain starts from a random side: from the left
            // point with direction 1, or from the right point with direction -1.
            if (hardPatternActivated && (bool)askardEnvironment && bloodyRainPatternTimer.Update(0f))
            {
                if (Random.Range(0, 2) == 0)
                {
                    askard.StartBloodyRain(askardEnvironment.bloodRainLeftsidePoint.position, 1f);
                }
                else
                {
                    askard.StartBloodyRain(askardEnvironment.bloodRainRightsidePoint.position, -1f);
                }
            }
        }
        else
        {
            // A refill holds eight ids: two point tentacles, two line tentacles, one fill or wave
            // (50/50), then homing bullet, laser and stomp, so each eight draws give every attack
            // at least once.
            if (patterns.Count == 0)
            {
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

            // Update(0f) adds no time here, so it only tests what AddTimer has accumulated;
            // darkness (7) takes the turn without using up a bag entry.
            if (darknessPatternTimer.Update(0f))
            {
                curPatternIndex = 7;
            }
            else
            {
                curPatternIndex = patterns[0];
                patterns.RemoveAt(0);
            }

            switch (curPatternIndex)
            {
                case 0:
                    askard.StartTentacle_Point(CurrentTarget.transform);
                    break;
                case 1:
                    // Teleports to the point farthest from the target first; the line tentacle
                    // fires in the arrival callback and aims at whatever CurrentTarget is at that
                    // moment.
                    StartFastMove_Faraway(CurrentTarget.transform.position, delegate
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
                    askard.StartHomingBullet(CurrentTarget.transform, centerPoint.position);
                    break;
                case 5:
                    askard.StartLaser(CurrentTarget.transform);
                    break;
                case 6:
                    askard.StartStomp(CurrentTarget.transform, centerPoint.position);
                    break;
                case 7:
                    askard.StartDarkness(CurrentTarget.transform);
                    break;
            }

            curPatternIndex = -1;
            patternCounter++;
        }
    }

    public override void ActivateDramaticDie(BossEnvironment environment, System.Action beginDramaticDie, System.Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);
        // Only an Askard environment supplies the points and barrier; for any other environment
        // these fields stay unset.
        if (environment is BossEnvironment_Askard bossEnvironment_Askard)
        {
            askardEnvironment = bossEnvironment_Askard;
            // The barrier is created at the environment's point and spawned on the network;
            // DramaticDying_SetBarrier later shows or destroys it.
            barrier = Object.Instantiate(bossEnvironment_Askard.barrierPrefab, bossEnvironment_Askard.barrierCreatePoint.position, Quaternion.identity);
            NetworkServer.Spawn(barrier.gameObject);
            teleportPoints = bossEnvironment_Askard.teleportPoints;
            savedPrevMovePoint = teleportPoints[0];
            centerPoint = bossEnvironment_Askard.teleportCenterPoint;
            askard.SetLaserPoints(bossEnvironment_Askard.cornerPoints.ToArray());
            askard.NetworkdarknessTeleportPoint = bossEnvironment_Askard.darknessPoint.position;
            askard.NetworkcenterPoint = centerPoint.position;
            // One list is reused for both tentacle line sets; ToArray makes a separate array
            // before Clear empties the list for the horizontal set.
            List<Transform> value = new List<Transform>();
            foreach (Transform tentacleLine in bossEnvironment_Askard.tentacleLines)
            {
                value.Add(tentacleLine);
            }

            askard.SetTentacleLine(value.ToArray());
            value.Clear();
            foreach (Transform tentacleLine2 in bossEnvironment_Askard.tentacleLines_H)
            {
                value.Add(tentacleLine2);
            }

            askard.SetTentacleLine(value.ToArray());
            askard.SetTentacleRemainArea(bossEnvironment_Askard.remainArea_lb.position, bossEnvironment_Askard.remainArea_rt.position);
        }
    }

    [ClientRpc]
    public void RpcLockCameraPosition(bool value)
    {
        if (value)
        {
            // Camera is held one unit above the boss's current position until unlocked.
            GameCamera.Instance.targetTracker.LockPosition(base.transform.position + Vector3.up);
        }
        else
        {
            GameCamera.Instance.targetTracker.UnlockPosition();
        }
    }

    [ClientRpc]
    public void RpcHpBarPhaseUp()
    {
        if ((bool)curHpBar && curHpBar is UI_AskardBossHPBar askardHpBar)
        {
            askardHpBar.PhaseUp();
        }
    }

    [ClientRpc]
    public void RpcPlayGlitchEffect(int type)
    {
        GameCamera.Instance.glitch.Play(type);
    }

    [ClientRpc]
    public void RpcChangeBodyDir(Vector2 dir)
    {
        // Only the sign of x is used; Mathf.Sign returns 1 for zero, so a zero x faces the
        // positive side.
        Avatar.TopdownRigidbody.Direction = Mathf.Sign(dir.x);
    }

    [ClientRpc]
    public void RpcObserverSetMove(bool value)
    {
        GameCamera.Instance.Observer.CanMove = value;
    }

    /// <summary>
    /// Waits 2 seconds, aims at the challenger, then says each entry speech; every line waits 0.33
    /// seconds, then until speaking ends, then 0.33 seconds more.
    /// </summary>
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(2f);

        Avatar.Aim(challenger.transform.position);

        Vector3 toChallenger = challenger.transform.position - base.transform.position;

        SaveManager saveManager = SaveManager.Current;

        int metCount = saveManager.GetInt("Askard_Chapter3_met_Count");
        foreach (LocalizedString localizedString in firstEnterSpeechs)
        {
            CreateSpeechBubble(localizedString.key);
            yield return new WaitForSeconds(0.33f);
            while (IsSpeaking())
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.33f);
        }

        yield return new WaitForSeconds(1f);
    }

    private void StartFastMove_Faraway(Vector3 targetPos, System.Action endAction = null)
    {
        // Off the server this does nothing, and endAction is never called.
        if (!base.isServer)
        {
            return;
        }

        // Sorts a copy by descending distance to the target, so the first element is the farthest;
        // distances 3, 8 and 5 sort as 8, 5, 3.
        List<Transform> list = new List<Transform>(teleportPoints.ToArray());
        list.Sort(delegate(Transform a, Transform b)
        {
            Vector3 vector = targetPos - a.position;
            Vector3 vector2 = targetPos - b.position;
            if (vector.magnitude > vector2.magnitude)
            {
                return -1;
            }

            return (vector.magnitude < vector2.magnitude) ? 1 : 0;
        });
        askard.StartFastMove(list[0].position, endAction);
        savedPrevMovePoint = list[0];
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        dramaticDieCoroutine = StartCoroutine(DramaticDyingCoroutine());
    }

    [ClientRpc]
    public void RpcAskardDeadCameraShaking()
    {
        // Continuous shake with amplitude 0.0875 on each axis (0.04375 times 2) and a 1.4
        // argument.
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f * 2f, 1.4f));
    }

    [ClientRpc]
    public void RpcAskardDeadEffect()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 0f, 0f, 0.5f), 0.8f);
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f));
        GameCamera.Instance.radialDistortion.Play(transform.position);
    }

    [ClientRpc]
    public void RpcAskardDeadEffect2()
    {
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.one * 0.075f, 0.2f));
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 0f, 0f, 0.5f), 0.4f);
    }

    /// <summary>
    /// Timeline: 0.25 seconds after cancelling the current action the boss starts dying, the
    /// barrier appears and a shake starts; 1.4 seconds later (0.25 times 4 plus 0.4) a red flash
    /// follows; 0.75 seconds after that, pulses repeat while the death speeches play, then the
    /// barrier is destroyed and completion follows 1.5 seconds later.
    /// </summary>
    private IEnumerator DramaticDyingCoroutine()
    {
        // Only the server cancels the running action; the waits and RPCs below run on every
        // caller.
        if (base.isServer)
        {
            askard.CancelCurrentAction();
        }

        yield return new WaitForSeconds(0.25f);
        askard.StartDead();
        DramaticDying_SetBarrier(0);
        RpcAskardDeadCameraShaking();
        yield return new WaitForSeconds(0.25f * 4f + 0.4f);
        RpcAskardDeadEffect();
        yield return new WaitForSeconds(0.25f * 3f);
        onDyingEffect = true;
        StartCoroutine(DramaticDyingEffectCoroutine());
        foreach (LocalizedString deadlySpeech in deadlySpeechs)
        {
            CreateSpeechBubble(deadlySpeech.key);
            yield return new WaitForSeconds(0.33f);
            while (IsSpeaking())
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.33f);
        }

        onDyingEffect = false;
        DramaticDying_SetBarrier(1);
        yield return new WaitForSeconds(1.5f);
        DramaticDieCompleted();
    }

    /// <summary>
    /// The first pulse fires at once and later ones every 0.75 seconds; after the flag is cleared
    /// one more wait can pass before the loop exits.
    /// </summary>
    private IEnumerator DramaticDyingEffectCoroutine()
    {
        while (onDyingEffect)
        {
            RpcAskardDeadEffect2();
            yield return new WaitForSeconds(0.25f * 3f);
        }
    }

    /// <summary>
    /// Value 0 shows the barrier, 1 destroys it with false and 2 with true; any other value does
    /// nothing.
    /// </summary>
    public void DramaticDying_SetBarrier(int value)
    {
        switch (value)
        {
            case 0:
                barrier.ShowBarrier();
                break;
            case 1:
                barrier.DestroyBarrier(false);
                break;
            case 2:
                barrier.DestroyBarrier(true);
                break;
        }
    }

    /// <summary>
    /// Applies the end state in one step: the barrier is shown and then destroyed with true, client
    /// shakes are stopped before the local list is cleared, and the death coroutine is stopped
    /// after DramaticDieCompleted.
    /// </summary>
    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();
        onDyingEffect = false;
        askard.StartDead();
        DramaticDying_SetBarrier(0);
        DramaticDying_SetBarrier(2);
        RpcClearShakeCameras();
        shakeCameras.Clear();
        DramaticDieCompleted();
        DestroyCurrentSpeechBubble();
        askard.SkipDramaticDieAnimation();
        StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;
    }

    [ClientRpc]
    public void RpcClearShakeCameras()
    {
        // Null entries are skipped; the list is emptied afterwards so later death effects start
        // with an empty list.
        foreach (ShakeCamera shakeCamera in shakeCameras)
        {
            if (shakeCamera != null)
            {
                shakeCamera.Deactivate();
            }
        }

        shakeCameras.Clear();
    }
}
