/*
 * Runs a networked fountain that players use to roll one shared reward. A client's interaction
 * reaches the server through CmdInteract, which moves rewardWaitPhase from 0 to 1. Update then
 * waits on rewardWaitTimer, rolls rewardType, and either grants gold, experience or dice to every
 * player or starts a battle, then tells all clients through RpcReward. Both values are synced, and
 * the animators set up in Start change state from them. Breaking the prop while it is unused drops
 * items, and any break moves the phase to 3, which stops the fountain sound.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Mirror;

/// <summary>
/// 매직 분수대
/// </summary>
public class MagicFountain : NetworkBehaviour
{
    public StudioEventEmitter fountainSound;

    [Header("Reward")]
    public StudioEventEmitter drinkSound;
    public EventReference goldSound;
    public EventReference expSound;
    public EventReference diceSound;
    public EventReference demonSound;
    public CommonEnemySpawner enemySpawner;

    [Header("Components")]    
    public Interactable interactable;
    public Animator2D_Basic animatorGroundWater;   
    public Animator2D_Basic animatorWater;
    public BreakableProp breakableProp;

    /// <summary>
    /// Handlers are attached here and detached in OnDestroy, so the interactable and the prop stop
    /// calling into the fountain once it is destroyed.
    /// </summary>
    private void Awake()
    {
        interactable.CheckInteractable += Check;
        breakableProp.OnBreak += OnBreak;
    }

    private void Start()
    {
        // Ground water leaves IDLE only for the state that matches a rolled type. Type 0 has no
        // transition, so it stays IDLE.
        animatorGroundWater.SetTransition(new List<FSMTransitionMetadata>() {
            new FSMTransitionMetadata("IDLE", "GOLD", new FSMTransitionCriteria( () => { return rewardType == 1; }), false),
            new FSMTransitionMetadata("IDLE", "EXP", new FSMTransitionCriteria( () => { return rewardType == 2; }), false),
            new FSMTransitionMetadata("IDLE", "DICE", new FSMTransitionCriteria( () => { return rewardType == 3; }), false),
            new FSMTransitionMetadata("IDLE", "DEMON", new FSMTransitionCriteria( () => { return rewardType == 4; }), false)
        });

        // The water animator also goes to BROKEN from IDLE or from any reward state once the phase
        // reaches 3, so a break shows whether or not the fountain was used.
        animatorWater.SetTransition(new List<FSMTransitionMetadata>() {
            new FSMTransitionMetadata("IDLE", "GOLD", new FSMTransitionCriteria( () => { return rewardType == 1; }), false),
            new FSMTransitionMetadata("IDLE", "EXP", new FSMTransitionCriteria( () => { return rewardType == 2; }), false),
            new FSMTransitionMetadata("IDLE", "DICE", new FSMTransitionCriteria( () => { return rewardType == 3; }), false),
            new FSMTransitionMetadata("IDLE", "DEMON", new FSMTransitionCriteria( () => { return rewardType == 4; }), false),
            new FSMTransitionMetadata("IDLE", "BROKEN", new FSMTransitionCriteria( () => { return rewardWaitPhase == 3; }), false),
            new FSMTransitionMetadata("GOLD", "BROKEN", new FSMTransitionCriteria( () => { return rewardWaitPhase == 3; }), false),
            new FSMTransitionMetadata("EXP", "BROKEN", new FSMTransitionCriteria( () => { return rewardWaitPhase == 3; }), false),
            new FSMTransitionMetadata("DICE", "BROKEN", new FSMTransitionCriteria( () => { return rewardWaitPhase == 3; }), false),
            new FSMTransitionMetadata("DEMON", "BROKEN", new FSMTransitionCriteria( () => { return rewardWaitPhase == 3; }), false)
        });
    }

    private void OnDestroy()
    {
        interactable.CheckInteractable -= Check;
        breakableProp.OnBreak -= OnBreak;
    }

    public LocalizedString playerInteractText = new LocalizedString("MagicFountain_Interact");

    public int goldAmount = 100;
    public LocalizedString playerRewardGoldText = new LocalizedString("MagicFountain_Reward_Gold");

    public int expAmount = 200;
    public LocalizedString playerRewardExpText = new LocalizedString("MagicFountain_Reward_Exp");

    public int diceAmount = 2;
    public LocalizedString playerRewardDiceText = new LocalizedString("MagicFountain_Reward_Dice");

    public LocalizedString playerRewardDemonText = new LocalizedString("MagicFountain_Reward_Demon");

    public LocalizedString playerRewardNothingText = new LocalizedString("MagicFountain_Reward_Nothing");

    [SyncVar(hook = nameof(OnRewardWaitPhaseChanged))]
    public int rewardWaitPhase;
    /// <summary>
    /// When the value changes, this setter also runs the hook on the machine that sets it.
    /// Assigning the field directly skips the hook there.
    /// </summary>
    public int NetworkrewardWaitPhase { get => rewardWaitPhase; set { int old = rewardWaitPhase; rewardWaitPhase = value; if (old != value) OnRewardWaitPhaseChanged(old, value); } }
    // 0 : use fountain 
    // 1 : reward calculation 
    // 2 : rewarded
    // 3 : broken state

    [SyncVar(hook = nameof(OnRewardTypeChanged))]
    public int rewardType;
    /// <summary>
    /// Same pattern as above. A change made through this property runs OnRewardTypeChanged locally.
    /// </summary>
    public int NetworkrewardType { get => rewardType; set { int old = rewardType; rewardType = value; if (old != value) OnRewardTypeChanged(old, value); } }
    // 1 : gold reward
    // 2 : exp reward
    // 3 : dice reward
    // 4 : demon reward

    public Timer rewardWaitTimer = new Timer(1f);

    /// <summary>
    /// The fountain is interactable only in phase 0, so it refuses use once a roll has started or
    /// it has broken.
    /// </summary>
    private bool Check()
    {
        return rewardWaitPhase == 0;
    }

    private void Update()
    {
        // Only the server advances the timer, and only in phase 1, so the wait begins when
        // CmdInteract sets that phase. Setting phase 2 right away keeps later frames from rolling
        // again.
        if (isServer == true && rewardWaitPhase == 1 && rewardWaitTimer.Update(Time.deltaTime) == true)
        {
            rewardWaitPhase = 2;
            // Random.Range with int bounds excludes the upper bound, so the roll is 0 to 4. A roll
            // of 3 gives every player diceAmount dice, while 0 matches no case and grants nothing.
            // Each outcome has a one-in-five chance.
            NetworkrewardType = Random.Range(0, 5);

            switch (rewardType)
            {
                case 1:
                    foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
                    {
                        playerSpawner.PlayerAvatar.AddMoney(goldAmount);
                    }

                    break;
                case 2:
                    foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
                    {
                        // Experience goes through the LevelController on each spawner object, not
                        // through the avatar.
                        playerSpawner.GetComponent<LevelController>().AddExp(expAmount);
                    }

                    break;
                case 3:
                    foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
                    {
                        playerSpawner.PlayerAvatar.AddDice(diceAmount);
                    }
                    
                    break;
                case 4:
                    // The demon outcome grants nothing and starts the linked spawner's battle
                    // instead.
                    enemySpawner.ServerBattleBegin();

                    break;
                default:
                    break;
            }

            // Clients get the rolled type only to show feedback. The grants above have already
            // been applied on the server.
            RpcReward(rewardType);
        }
    }

    /// <summary>
    /// Respond When Clicked
    /// </summary>
    public void DoInteract(GameObject actor)
    {
        // Only actors with a PlayerAvatar can use the fountain. Any other actor is ignored.
        if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar avatar) == true)
        {
            CmdInteract(avatar);
        }
    }

    /// <summary>
    /// Authority is not required, so any client may call this. The server checks the phase again
    /// because two players can interact before either one sees the change.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdInteract(PlayerAvatar avatar)
    {
        if (rewardWaitPhase != 0)
        {
            return;
        }

        // Phase 1 closes the fountain through Check and lets Update start counting the wait.
        rewardWaitPhase = 1;

        RpcInteract(avatar);
    }

    [ClientRpc]
    void RpcInteract(PlayerAvatar avatar)
    {
        // The log line needs the avatar's name, so it is written only when the avatar is non-null.
        if (avatar != null)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(playerInteractText.ToString(), "PLAYER", avatar.Name), Color.yellow);
        }

        if (drinkSound != null)
        {
            drinkSound.Play();
        }
    }

    [ClientRpc]
    void RpcReward(int reward)
    {
        // Each reward case flashes the screen or shakes the camera, writes one notice to the log
        // and to a system message opened with 3f, and plays its sound only if that event reference
        // is assigned.
        switch (reward)
        {
            case 1:
                // Every flash color has an alpha of 21/255, which makes it a faint tint, and runs
                // with a duration of 1f.
                UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(253f / 255f, 215f / 255f, 45f / 255f, 21f / 255f), 1f);

                {
                    // The localized text gets goldAmount under the GOLD key. The exp and dice
                    // cases pass their own keys and amounts the same way.
                    string notice = Loc.Convert(playerRewardGoldText.ToString(), "GOLD", goldAmount.ToString());

                    GameLogWriter.Instance.WriteLog(notice, Color.green);
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notice, 3f);
                }

                if (goldSound.IsNull == false)
                {
                    RuntimeManager.PlayOneShot(goldSound, transform.position);

                }

                break;
            case 2:
                UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 255f / 255f, 0f, 21f / 255f), 1f);

                {
                    string notice = Loc.Convert(playerRewardExpText.ToString(), "EXP", expAmount.ToString());

                    GameLogWriter.Instance.WriteLog(notice, Color.green);
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notice, 3f);
                }

                if (expSound.IsNull == false)
                {
                    RuntimeManager.PlayOneShot(expSound, transform.position);

                }

                break;
            case 3:
                UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(108f / 255f, 219f / 255f, 229f / 255f, 21f / 255f), 1f);

                {
                    string notice = Loc.Convert(playerRewardDiceText.ToString(), "DICE", diceAmount.ToString());

                    GameLogWriter.Instance.WriteLog(notice, Color.green);
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notice, 3f);
                }

                if (diceSound.IsNull == false)
                {
                    RuntimeManager.PlayOneShot(diceSound, transform.position);

                }

                break;
            case 4:
                // The demon case shakes the camera at the fountain instead of flashing, and its
                // notice carries no amount.
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0.2f, 0f), 0.2f, 1f);

                {
                    string notice = playerRewardDemonText.ToString();

                    GameLogWriter.Instance.WriteLog(notice, Color.red);
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notice, 3f);
                }

                if (demonSound.IsNull == false)
                {
                    RuntimeManager.PlayOneShot(demonSound, transform.position);

                }
                break;
            default:
                // A roll of 0 only writes the nothing text to the log, with no system message or
                // sound.
                GameLogWriter.Instance.WriteLog(playerRewardNothingText.ToString(), Color.yellow);
                break;
        }
    }

    /// <summary>
    /// 보상 연출
    /// </summary>
    private void OnBreak(BreakableProp prop)
    {
        // Items drop only when the fountain breaks before anyone has used it. After use, a break
        // only switches to the broken state.
        if (this.rewardWaitPhase == 0)
        {
            // lastRewardType is 1 here, so the condition below holds and the HP orb branch runs.
            int lastRewardType = 1;

            Debug.Log("OnBreak: " + lastRewardType);

            if (lastRewardType == 1 || lastRewardType == 2 || lastRewardType == 3)        // reward: HP Orb
            {
                foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
                {
                    // Each player gets one orb. It is placed one unit below the fountain plus a
                    // random offset inside a unit circle.
                    GameObject obj = Instantiate(Resources.Load<GameObject>("HPOrb"),
                        transform.position + new Vector3(0f, -1f) + (Vector3)Random.insideUnitCircle, Quaternion.identity);

                    HPOrb orb = obj.GetComponent<HPOrb>();
                    // The orb targets this player's avatar and restores 15. It is thrown with a
                    // random direction scaled by 5.4 and a random value between 6 and 11.
                    orb.target = playerSpawner.PlayerAvatar;
                    orb.amount = 15;
                    orb.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));

                    // Passing the player's spawner object makes that player's connection the owner
                    // of the orb.
                    NetworkServer.Spawn(obj, playerSpawner.gameObject);
                }
            }
            else        // reward: Money
            {
                // This branch drops five Money objects with no owner, thrown with a random
                // direction scaled by 7.
                for (int i = 0; i < 5; i++)
                {
                    GameObject obj = Instantiate(Resources.Load<GameObject>("Money"),
                        transform.position + new Vector3(0f, -1f) + (Vector3)Random.insideUnitCircle, Quaternion.identity);

                    obj.GetComponent<Money>().AddPhysicalForce(Random.insideUnitCircle * 7f, Random.Range(6f, 10f));

                    NetworkServer.Spawn(obj);
                }
            }
        }

        // Setting the phase through the property lets the hook stop the sound on this machine too.
        // The water animator's BROKEN transitions react to the same value.
        NetworkrewardWaitPhase = 3;
    }

    private void OnRewardWaitPhaseChanged(int oldValue, int newValue)
    {
        // Only phase 3 affects the sound. All other phase changes are ignored.
        if (newValue == 3)
        {
            if (fountainSound != null)
            {
                fountainSound.Stop();
            }
        }
    }

    private void OnRewardTypeChanged(int oldValue, int newValue)
    {
        // If a new reward type arrives after the fountain has broken, the sound is stopped again.
        if (rewardWaitPhase == 3)
        {
            if (fountainSound != null)
            {
                fountainSound.Stop();
            }
        }
    }

}
